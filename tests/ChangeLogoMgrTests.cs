using System.IO;
using Xunit;

namespace fblib.Tests
{
    /// <summary>
    /// The Face-Wizard steps as ProgressBarFrame and WarnMsgFrame take them, through the
    /// ChangeLogo.exe stand-in beside fblib.
    /// </summary>
    public class ChangeLogoMgrTests
    {
        static readonly string TempBin = Path.Combine(Board.Folder, "FlashBiosTemp.bin");
        static readonly string LogoBase = Path.Combine(Board.Folder, "TempBiosLogo");

        static string Picture(string name, int size)
        {
            byte[] bytes = Board.Bytes(size, seed: 4);
            bytes[0] = (byte)'B';
            bytes[1] = (byte)'M';
            string path = Path.Combine(Board.Folder, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        [Fact]
        public void UploadWritesTheLogoIntoTheFlashedBios()
        {
            Board.Setup();
            string picture = Picture("logo.bmp", 3000);
            var fm = new FlashMgr();
            var clm = new ChangeLogoMgr();
            File.Delete(LogoBase + ".bmp");

            Assert.Equal(0, fm.SaveBios(3, TempBin));
            Assert.Equal(0, clm.SaveLogo(TempBin, picture, TempBin));
            Assert.Equal(0, fm.FlashBios(2, TempBin));

            Assert.Equal(0, fm.SaveBios(3, TempBin));
            Assert.Equal(0, clm.ExtractLogo(TempBin, LogoBase));
            Assert.Equal(File.ReadAllBytes(picture), File.ReadAllBytes(LogoBase + ".bmp"));
        }

        [Fact]
        public void BackupOfABiosWithoutLogoFailsAndWritesNothing()
        {
            Board.Setup();
            var fm = new FlashMgr();
            Assert.Equal(0, fm.SaveBios(3, TempBin));
            foreach (string old in Directory.GetFiles(Board.Folder, "TempBiosLogo.*"))
                File.Delete(old);

            Assert.NotEqual(0, new ChangeLogoMgr().ExtractLogo(TempBin, LogoBase));
            Assert.Empty(Directory.GetFiles(Board.Folder, "TempBiosLogo.*"));
        }

        [Fact]
        public void APictureTooLargeIsAnInvalidLogo()
        {
            Board.Setup();
            string output = Path.Combine(Board.Folder, "with-logo.bin");
            File.Delete(output);

            int result = new ChangeLogoMgr().SaveLogo(Board.Chip, Picture("large.bmp", 80 * 1024), output);

            Assert.Equal((int)ChangeLogoMgr.ChangeLogoInternalErr.I_CL_ERR_INVALID_LOGO, result);
            Assert.False(File.Exists(output));
        }
    }
}
