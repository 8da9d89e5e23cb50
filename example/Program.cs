using System;
using SuperProInterface;

// Reads <count> cells of the key with <developerId>, from <address>, and prints them.
class Program
{
    static int Main(string[] args)
    {
        ushort address = ushort.Parse(args[1]);
        ushort[] data = null;

        try
        {
            SuperproUtil.ReadCells(ushort.Parse(args[0]), address, ushort.Parse(args[2]), ref data);
        }
        catch (SuperproException ex)
        {
            Console.WriteLine(ex.Message);
            return 1;
        }

        for (int i = 0; i < data.Length; i++)
        {
            Console.WriteLine((address + i) + ": " + data[i]);
        }

        return 0;
    }
}
