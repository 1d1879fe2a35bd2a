using System.IO;
using Xunit;

namespace fblib.Tests
{
    public class FlashMgrTests
    {
        [Fact]
        public void BiosInformationGivesTheBoardAndItsFlashChip()
        {
            Board.Setup(vendor: 3, size: 256 * 1024);
            var fm = new FlashMgr();

            fm.GetBiosInfo(out string model, out string part, out string vendor);
            fm.GetFlashInfo(out string chip, out string size);

            Assert.Equal(new[] { Board.Model, Board.PartNumber, "AMI UEFI BIOS" }, new[] { model, part, vendor });
            Assert.Equal(new[] { Board.ChipName, "2M bits" }, new[] { chip, size });
            Assert.False(fm.GetIs9SeriesMotherBoard());

            Board.Setup(lpc: 0x8CC48086);
            Assert.True(fm.GetIs9SeriesMotherBoard());
            Board.Setup(lpc: 0x8C448086);
            Assert.False(fm.GetIs9SeriesMotherBoard());
        }

        [Fact]
        public void AnotherVendorAndAnUnlistedSizeAreNamedAsSuch()
        {
            Board.Setup(vendor: 1, size: 1000);
            var fm = new FlashMgr();

            fm.GetBiosInfo(out _, out _, out string vendor);
            fm.GetFlashInfo(out _, out string size);

            Assert.Equal("AWARD BIOS", vendor);
            Assert.Equal("Unknown", size);
        }

        [Fact]
        public void SaveToFileWritesTheChipAndRefusesAnUnwritablePath()
        {
            byte[] chip = Board.Setup();
            string path = Path.Combine(Board.Folder, "saved.bin");
            var fm = new FlashMgr();

            Assert.Equal(0, fm.SaveBios(3, path));
            Assert.Equal(chip, File.ReadAllBytes(path));
            Assert.NotEqual(0, fm.SaveBios(3, Path.Combine(Board.Folder, "missing", "saved.bin")));
        }

        [Fact]
        public void UpdateFromFileWritesTheImageAndEndsTheProgress()
        {
            Board.Setup();
            byte[] image = Board.Bytes(256 * 1024, seed: 2);
            string path = Path.Combine(Board.Folder, "update.bin");
            File.WriteAllBytes(path, image);
            var fm = new FlashMgr();

            Assert.Equal(0, fm.FlashBios(2, path));
            int action = -1, progress = -1, flag = -1;
            fm.GetProgressStatus(ref action, ref progress, ref flag);

            Assert.Equal(image, File.ReadAllBytes(Board.Chip));
            Assert.Equal(new[] { 0, 100, 0 }, new[] { action, progress, flag });
        }

        [Fact]
        public void AnImageOfAnotherSizeIsRefusedAndTheChipKeepsItsBytes()
        {
            byte[] chip = Board.Setup();
            string path = Path.Combine(Board.Folder, "short.bin");
            File.WriteAllBytes(path, Board.Bytes(128 * 1024, seed: 3));
            var fm = new FlashMgr();

            Assert.NotEqual(0, fm.FlashBios(2, path));
            Assert.NotEqual(0, fm.FlashBios(2, Path.Combine(Board.Folder, "absent.bin")));
            Assert.Equal(chip, File.ReadAllBytes(Board.Chip));
        }
    }
}
