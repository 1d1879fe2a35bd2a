using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace fblib.Tests
{
    /// <summary>
    /// Sets up the FBIOS stand-in's board: its settings file and flash chip file beside fblib.
    /// </summary>
    static class Board
    {
        public const string Model = "Test Board A";
        public const string PartNumber = "TB123456";
        public const string ChipName = "W25Q16";

        public static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string Chip = Path.Combine(Folder, "chip.bin");

        public static byte[] Setup(int vendor = 3, int size = 256 * 1024, int seed = 1, uint lpc = 0xFFFFFFFF)
        {
            byte[] bytes = Bytes(size, seed);
            File.WriteAllBytes(Chip, bytes);
            File.WriteAllText(Path.Combine(Folder, "FBIOS.cfg"),
                $"chip={Chip}\nmodel={Model}\npart={PartNumber}\nvendor={vendor}\nflash={ChipName}\n");
            // The ycc stand-in's PCI configuration space: the LPC bridge's vendor and device ID.
            File.WriteAllText(Path.Combine(Folder, "ycc.cfg"), $"8000F800 {lpc:X8}\n");
            return bytes;
        }

        public static byte[] Bytes(int size, int seed)
        {
            var bytes = new byte[size];
            new Random(seed).NextBytes(bytes);
            return bytes;
        }
    }
}
