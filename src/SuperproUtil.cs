namespace SuperProInterface
{
    /// <summary>
    /// Each public method opens its own driver session, finds the first key with the given
    /// developer id, then reads or writes. Any status other than SP_SUCCESS throws a
    /// SuperproException, so the only false result is the range rejection in WriteCells.
    /// </summary>
    public class SuperproUtil
    {
        /// <summary>
        /// This is the number of user cells that WriteCells checks its range against. The read
        /// methods do not use it.
        /// </summary>
        public const ushort SUPERPRO_CELLS = 64;

        /// <summary>
        /// Each message ends in a newline, so the status description from GetKeyErrStatusDescr,
        /// which is appended directly, starts on its own line.
        /// </summary>
        public const string MSG_ERROR_INIT = "Errore nell'inizializzazione del driver della chiave di protezione \n";
        public const string MSG_ERROR_FIND = "Chiave di protezione non installata (001).\n";
        public const string MSG_ERROR_READ = "Chiave di protezione non installata (001).\n";
        public const string MSG_ERROR_WRITE = "Chiave di protezione non installata (001).\n";

        /// <summary>
        /// Reads data and stores it in a buffer.
        /// </summary>
        /// <param name="developerId">Your developer identifier. Each developer specifies a
        /// unique Developer ID to each key they create.</param>
        /// <param name="address">Address of the USB/LPT memory cell.</param>
        /// <param name="data">Contains the Protect Key User Data. optional 32 user programmable bits,
        /// 16 bits stored in flash memory. If CHROHM is supported, then 64 bits.</param>
        /// <returns></returns>
        public static bool ReadCell(ushort developerId, ushort address, ref ushort data)
        {
            ushort status;

            Superpro cpro = new Superpro();

            // The driver steps run in a fixed order, and each status is checked before the next
            // call. A failure throws before any cell is read or written.
            status = cpro.RNBOsproFormatPacket(Superpro.SPRO_APIPACKET_SIZE);

            if (status != Superpro.SP_SUCCESS)
            {
                // ReadCell also appends the name of the failing call after a line break, giving
                // text such as "...\r\nRNBOsproFormatPacket".
                throw new SuperproException(MSG_ERROR_INIT + GetKeyErrStatusDescr(status)
                                            + "\r\nRNBOsproFormatPacket");
            }

            status = cpro.RNBOsproInitialize();

            if (status != Superpro.SP_SUCCESS)
            {
                throw new SuperproException(MSG_ERROR_INIT + GetKeyErrStatusDescr(status)
                                            + "\r\nRNBOsproInitialize");
            }

            // "no-net" is passed to the driver as the contact server setting for this session.
            status = cpro.RNBOsproSetContactServer("no-net");

            if (status != Superpro.SP_SUCCESS)
            {
                throw new SuperproException(MSG_ERROR_INIT + GetKeyErrStatusDescr(status)
                                            + "\r\nRNBOsproSetContactServer");
            }

            // REQUIRED to authorize the use of this license
            status = cpro.RNBOsproCheckTerminalService(0);
            
            if (status != Superpro.SP_SUCCESS)
            {
                throw new SuperproException(MSG_ERROR_INIT + GetKeyErrStatusDescr(status)
                                            + "\r\nRNBOsproCheckTerminalService");
            }

            // Only the first key found for developerId is used. Other attached keys with the same
            // id are not visited.
            status = cpro.RNBOsproFindFirstUnit(developerId);

            if (status != Superpro.SP_SUCCESS)
            {
                throw new SuperproException(MSG_ERROR_FIND + GetKeyErrStatusDescr(status)
                                            + "\r\nRNBOsproFindFirstUnit");
            }
            
            status = cpro.RNBOsproRead(address, ref data);

            if (status != Superpro.SP_SUCCESS)
            {
                throw new SuperproException(MSG_ERROR_READ + GetKeyErrStatusDescr(status)
                                            + "\r\nRNBOsproRead");
            }

            // The statuses of release and cleanup are not checked, so a failure in either still
            // returns true.
            ushort limit = 0;
            ushort lastToday = 0;

            cpro.RNBOsproReleaseLicense(limit, ref lastToday);
            cpro.RNBOsproCleanup();

            return true;
        }

        /// <summary>
        /// Legge in modo sequenziale la cella di memoria a partire da un indirizzo e per un numero di celle
        /// ricevuto e memorizza i dati in un buffer.
        /// </summary>
        /// <param name="developerId">Your developer identifier. Each developer specifies a
        /// unique Developer ID to each key they create.</param>
        /// <param name="address">Indirizzo di partenza della lettura.</param>
        /// <param name="Count">Numero di celle da leggere (min 1).</param>
        /// <param name="data">Dati letti contenuti in un array</param>
        /// <returns></returns>
        public static bool ReadCells(ushort developerId, ushort address, ushort Count, ref ushort[] data)
        {
            ushort status;

            Superpro cpro = new Superpro();
            // The caller's array is replaced before any driver call, so even when a later step
            // throws, the ref already holds a new zeroed array of Count elements. A Count of 0
            // gives an empty array and no reads.
            data = new ushort[Count];

            status = cpro.RNBOsproFormatPacket(Superpro.SPRO_APIPACKET_SIZE);

            if (status != Superpro.SP_SUCCESS)
            {
                throw new SuperproException(MSG_ERROR_INIT + GetKeyErrStatusDescr(status));
            }

            status = cpro.RNBOsproInitialize();

            if (status != Superpro.SP_SUCCESS)
            {
                throw new SuperproException(MSG_ERROR_INIT + GetKeyErrStatusDescr(status));
            }

            status = cpro.RNBOsproSetContactServer("no-net");

            if (status != Superpro.SP_SUCCESS)
            {
                throw new SuperproException(MSG_ERROR_INIT + GetKeyErrStatusDescr(status));
            }

            // REQUIRED to authorize the use of this license
            status = cpro.RNBOsproCheckTerminalService(0);
            
            if (status != Superpro.SP_SUCCESS)
            {
                throw new SuperproException(MSG_ERROR_INIT + GetKeyErrStatusDescr(status)
                                            + "\r\nRNBOsproCheckTerminalService");
            }

            status = cpro.RNBOsproFindFirstUnit(developerId);

            if (status != Superpro.SP_SUCCESS)
            {
                throw new SuperproException(MSG_ERROR_FIND + GetKeyErrStatusDescr(status));
            }

            // Cells are read one at a time. A failure part way through throws, leaving the earlier
            // elements filled and the rest zero.
            for (int i = 0; i < Count; i++)
            {
                // The cast keeps the address in 16 bits, so address 65535 with i equal to 1 reads
                // cell 0.
                status = cpro.RNBOsproRead((ushort)(address + i), ref data[i]);

                if (status != Superpro.SP_SUCCESS)
                {
                    throw new SuperproException(MSG_ERROR_READ + GetKeyErrStatusDescr(status));
                }
            }

            ushort limit = 0;
            ushort lastToday = 0;

            cpro.RNBOsproReleaseLicense(limit, ref lastToday);
            cpro.RNBOsproCleanup();

            return true;
        }

        /// <summary>
        /// Writes data for a specified cell of memory.
        /// </summary>
        /// <param name="developerId">Your developer identifier. Each developer specifies a
        /// unique Developer ID to each key they create.</param>
        /// <param name="writePassword">The Write Password is used, along with another value created in your Protect Key(R)
        /// software for use with the Write capability, to control Protect Key's write access.</param>
        /// <param name="address">Address of the USB/LPT memory cell.</param>
        /// <param name="data">Contains the Protect Key User Data.</param>
        /// <returns></returns>
        public static bool WriteCell(ushort developerId, ushort writePassword, ushort address, ushort data)
        {
            ushort cpStatus;
            // ack receives the acknowledgement from RNBOsproWrite and is never read afterwards.
            byte ack = 0; // not used

            Superpro cpro = new Superpro();
            cpStatus = cpro.RNBOsproFormatPacket(Superpro.SPRO_APIPACKET_SIZE);

            if (cpStatus != Superpro.SP_SUCCESS)
            {
                throw new SuperproException(MSG_ERROR_INIT + GetKeyErrStatusDescr(cpStatus));
            }

            cpStatus = cpro.RNBOsproInitialize();

            if (cpStatus != Superpro.SP_SUCCESS)
            {
                throw new SuperproException(MSG_ERROR_INIT + GetKeyErrStatusDescr(cpStatus));
            }

            cpStatus = cpro.RNBOsproSetContactServer("no-net");

            if (cpStatus != Superpro.SP_SUCCESS)
            {
                throw new SuperproException(MSG_ERROR_INIT + GetKeyErrStatusDescr(cpStatus));
            }

            // REQUIRED to authorize the use of this license
            cpStatus = cpro.RNBOsproCheckTerminalService(0);
            
            if (cpStatus != Superpro.SP_SUCCESS)
            {
                throw new SuperproException(MSG_ERROR_INIT + GetKeyErrStatusDescr(cpStatus)
                                            + "\r\nRNBOsproCheckTerminalService");
            }

            cpStatus = cpro.RNBOsproFindFirstUnit(developerId);

            if (cpStatus != Superpro.SP_SUCCESS)
            {
                throw new SuperproException(MSG_ERROR_FIND + GetKeyErrStatusDescr(cpStatus));
            }

            // data is a by-value parameter, so whatever RNBOsproWrite does with the ref argument
            // does not reach the caller.
            cpStatus = cpro.RNBOsproWrite(writePassword, address, ref data, ref ack);

            if (cpStatus != Superpro.SP_SUCCESS)
            {
                throw new SuperproException(MSG_ERROR_WRITE + GetKeyErrStatusDescr(cpStatus));
            }

            return true;
        }

        /// <summary>
        /// Scrive in modo sequenziale la cella di memoria a partire da un indirizzo per
        /// un numero di celle pari alla dimensino dell'array dati ricevuto e memorizza i
        /// dati in un buffer.
        /// </summary>
        /// <param name="developerId">Your developer identifier. Each developer specifies a
        /// unique Developer ID to each key they create.</param>
        /// <param name="writePassword">The Write Password is used, along with another value created in your Protect Key(R)
        /// software for use with the Write capability, to control Protect Key's write access.</param>
        /// <param name="address">Indirizzo di partenza della lettura.</param>
        /// <param name="data">Contains the Protect Key User Data.</param>
        /// <returns></returns>
        public static bool WriteCells(ushort developerId, ushort writePassword, ushort address, ushort[] data)
        {
            ushort cpStatus;
            byte ack = 0; // not used

            Superpro cpro = new Superpro();

            // This check runs in int arithmetic before the driver is touched, so it cannot wrap.
            // Address 60 with 4 values gives 64 and writes cells 60 to 63; address 60 with 5
            // values gives 65 and returns false without writing. A null data array throws here.
            if (address + data.Length > SUPERPRO_CELLS)
                return false;

            cpStatus = cpro.RNBOsproFormatPacket(Superpro.SPRO_APIPACKET_SIZE);

            if (cpStatus != Superpro.SP_SUCCESS)
            {
                throw new SuperproException(MSG_ERROR_INIT + GetKeyErrStatusDescr(cpStatus));
            }

            cpStatus = cpro.RNBOsproInitialize();

            if (cpStatus != Superpro.SP_SUCCESS)
            {
                throw new SuperproException(MSG_ERROR_INIT + GetKeyErrStatusDescr(cpStatus));
            }

            cpStatus = cpro.RNBOsproSetContactServer("no-net");

            if (cpStatus != Superpro.SP_SUCCESS)
            {
                throw new SuperproException(MSG_ERROR_INIT + GetKeyErrStatusDescr(cpStatus));
            }

            // REQUIRED to authorize the use of this license
            cpStatus = cpro.RNBOsproCheckTerminalService(0);
            
            if (cpStatus != Superpro.SP_SUCCESS)
            {
                throw new SuperproException(MSG_ERROR_INIT + GetKeyErrStatusDescr(cpStatus)
                                            + "\r\nRNBOsproCheckTerminalService");
            }
            
            cpStatus = cpro.RNBOsproFindFirstUnit(developerId);

            if (cpStatus != Superpro.SP_SUCCESS)
            {
                throw new SuperproException(MSG_ERROR_FIND + GetKeyErrStatusDescr(cpStatus));
            }
            
            // The range check bounds indirizzo to at most 63 at each write, so the increment never
            // wraps past 65535.
            ushort indirizzo = address;
            // An empty array with address at most 64 still initialises the driver and finds the
            // key, then writes nothing and returns true. If a write fails, the cells written
            // before it keep their new values.
            for (ushort i = 0; i < data.Length; i++)
            {
                // Copying to a local keeps the ref passed to RNBOsproWrite from touching the
                // caller's array element.
                ushort dato = data[i];
                
                cpStatus = cpro.RNBOsproWrite(writePassword, indirizzo, ref dato, ref ack);

                if (cpStatus != Superpro.SP_SUCCESS)
                {
                    throw new SuperproException(MSG_ERROR_WRITE + GetKeyErrStatusDescr(cpStatus));
                }

                indirizzo++;
            }

            return true;
        }

        /// <summary>
        /// Maps a driver status to an Italian description. It takes an int, so any ushort status
        /// passes unchanged. Codes without a case, such as 14, yield "Errore sconosciuto numero
        /// 14".
        /// </summary>
        public static string GetKeyErrStatusDescr(int spStatus)
        {
            string ret;

            switch (spStatus)
            {
                case 1:
                    ret = "Codice della funzione non valido";
                    break;

                case 2:
                    ret = "Pacchetto non valido";
                    break;

                case 3:
                    ret = "Unita' non trovata";
                    break;

                case 4:
                    ret = "Accesso negato";
                    break;

                case 5:
                    ret = "Indirizzo di memoria non valido";
                    break;

                case 6:
                    ret = "Codice di accesso non valido";
                    break;

                case 7:
                    ret= "Porta occupata";
                    break;

                case 8:
                    ret= "Non pronto per scrivere";
                    break;

                case 9:
                    ret= "Nessuna porta trovata";
                    break;

                case 10:
                    ret= "Gia' zero";
                    break;

                case 11:
                    ret= "Errore di apertura del driver";
                    break;

                case 12:
                    ret= "Driver non installato";
                    break;

                case 13:
                    ret= "Errore di I/O";
                    break;

                case 15:
                    ret= "Pacchetto troppo piccolo";
                    break;

                case 16:
                    ret= "Parametro non valido";
                    break;

                case 17:
                    ret= "Errore di accesso alla memoria";
                    break;

                case 18:
                    ret= "Versione non supportata";
                    break;

                case 19:
                    ret= "OS non supportato";
                    break;

                case 20:
                    ret= "Query troppo lunga";
                    break;

                case 21:
                    ret= "Comando non valido";
                    break;

                case 29:
                    ret= "Errore di allineamento di memoria";
                    break;

                case 30:
                    ret= "Driver occupato";
                    break;

                case 31:
                    ret= "Allocazione della porta fallita";
                    break;

                case 32:
                    ret= "Rilascio della memoria fallita";
                    break;

                case 39:
                    ret= "Timeout dell'acquisizione della porta";
                    break;

                case 42:
                    ret= "Segnale non supportato";
                    break;

                case 44:
                    ret= "Macchina sconosciuta";
                    break;

                case 45:
                    ret= "Errore SYS API";
                    break;

                case 46:
                    ret= "Unita' occupata";
                    break;

                case 47:
                    ret= "Tipo di porta non valido";
                    break;

                case 48:
                    ret= "Tipo Mach non valido";
                    break;

                case 49:
                    ret = "IRQ MASK non valido";
                    break;

                case 50:
                    ret = "Metodo non valido";
                    break;

                case 51:
                    ret = "Etichetta della porta non valida";
                    break;

                case 52:
                    ret = "Configurazione della porta non valida";
                    break;

                case 53:
                    ret = "Tipo OS non valido";										
                    break;
                
					case 54:
					   ret = "Numero porta non valida";
					   break;
					
					case 56:
						 ret = "Sentinelle del router non valide";
						 break;
					case 57:
						 ret = "Inizializzazione non eseguita";
						 break;

					case 58:
                        ret = "Tipo driver non supportato";
                        break;

					case 59:
                        ret = "Comunicazione col driver fallita";
                        break;
                // The number is appended so that an unmapped code can still be identified from the
                // message text.
                default:
                    ret = "Errore sconosciuto numero ";
                    ret += spStatus;                  
                    break;
            }

            return ret;
        }
    }
}
