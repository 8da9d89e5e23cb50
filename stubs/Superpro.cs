// Stand-in for the protection key's driver and the key itself: the maker's driver class and the
// device are not on these machines. One instance is one driver session; the key, when attached,
// keeps its 64 cells from one session to the next. No key is attached unless a test attaches one.
namespace SuperProInterface
{
    public class Superpro
    {
        public const ushort SP_SUCCESS = 0;
        public const int SPRO_APIPACKET_SIZE = 1024;

        // The status numbers that SuperproUtil.GetKeyErrStatusDescr describes.
        private const ushort INVALID_PACKET = 2;
        private const ushort UNIT_NOT_FOUND = 3;
        private const ushort ACCESS_DENIED = 4;
        private const ushort INVALID_ADDRESS = 5;
        private const ushort PACKET_TOO_SMALL = 15;
        private const ushort NOT_INITIALIZED = 57;

        private const int CELLS = 64;

        private static ushort keyDeveloperId;
        private static ushort keyWritePassword;
        private static ushort[] keyCells;

        private bool formatted;
        private bool initialized;
        private ushort[] unit;

        /// <summary>
        /// For the tests alone: plugs in a blank key with the given ids.
        /// </summary>
        public static void AttachKey(ushort developerId, ushort writePassword)
        {
            keyDeveloperId = developerId;
            keyWritePassword = writePassword;
            keyCells = new ushort[CELLS];
        }

        /// <summary>
        /// For the tests alone: unplugs the key.
        /// </summary>
        public static void DetachKey()
        {
            keyCells = null;
        }

        public ushort RNBOsproFormatPacket(int size)
        {
            if (size < SPRO_APIPACKET_SIZE)
                return PACKET_TOO_SMALL;

            formatted = true;
            return SP_SUCCESS;
        }

        public ushort RNBOsproInitialize()
        {
            if (!formatted)
                return INVALID_PACKET;

            initialized = true;
            return SP_SUCCESS;
        }

        public ushort RNBOsproSetContactServer(string server)
        {
            return initialized ? SP_SUCCESS : NOT_INITIALIZED;
        }

        public ushort RNBOsproCheckTerminalService(ushort flag)
        {
            return initialized ? SP_SUCCESS : NOT_INITIALIZED;
        }

        public ushort RNBOsproFindFirstUnit(ushort developerId)
        {
            if (!initialized)
                return NOT_INITIALIZED;

            if (keyCells == null || keyDeveloperId != developerId)
                return UNIT_NOT_FOUND;

            unit = keyCells;
            return SP_SUCCESS;
        }

        public ushort RNBOsproRead(ushort address, ref ushort data)
        {
            ushort status = CheckCell(address);

            if (status == SP_SUCCESS)
                data = unit[address];

            return status;
        }

        public ushort RNBOsproWrite(ushort writePassword, ushort address, ref ushort data, ref byte ack)
        {
            ushort status = CheckCell(address);

            if (status == SP_SUCCESS && writePassword != keyWritePassword)
                status = ACCESS_DENIED;

            if (status == SP_SUCCESS)
                unit[address] = data;

            return status;
        }

        // A cell is reachable once the session is initialised, a key is found and the address
        // is one of its cells.
        private ushort CheckCell(ushort address)
        {
            if (!initialized)
                return NOT_INITIALIZED;

            if (unit == null)
                return UNIT_NOT_FOUND;

            return address < CELLS ? SP_SUCCESS : INVALID_ADDRESS;
        }

        public ushort RNBOsproReleaseLicense(ushort limit, ref ushort lastToday)
        {
            return initialized ? SP_SUCCESS : NOT_INITIALIZED;
        }

        public ushort RNBOsproCleanup()
        {
            if (!initialized)
                return NOT_INITIALIZED;

            formatted = initialized = false;
            unit = null;
            return SP_SUCCESS;
        }
    }
}
