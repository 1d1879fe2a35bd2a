/*
 * Runs the external ChangeLogo.exe from the application's base directory, either to put a picture
 * into a BIOS ROM image or to extract the logo from a ROM image into a picture file. Each public
 * method hands off to a private one. That method builds a quoted command line, starts the tool,
 * blocks until it exits and returns the exit code unchanged, so callers compare the result against
 * ChangeLogoInternalErr.
 */
using System;
using System.Diagnostics;
using Interop.belrizo;

namespace fblib
{
    public class ChangeLogoMgr
    {
        /// <summary>
        /// The tool name is appended straight to the base directory path with no separator added,
        /// so the tool must sit in the same folder as the running executable.
        /// </summary>
        const string FB_CHANGE_LOGO_EXE = "ChangeLogo.exe";

        /// <summary>
        /// ChangeLogo.exe exit codes; 1 to 17 are errors, each with its ChangeLogoError text.
        /// </summary>
        public enum ChangeLogoInternalErr
        {
            /// <summary>
            /// SaveLogo and ExtractLogo return the tool's raw exit code, so 0 means the tool
            /// reported success and any other value is one of the codes listed here.
            /// </summary>
            I_CL_ERR_NONE = 0,
            I_CL_ERR_NO_CHANGE = 1,
            I_CL_ERR_INVALID_PFAT = 3,
            I_CL_ERR_INVALID_LOGO = 4,
            I_CL_ERR_README_FILE = 10,
            I_CL_ERR_INSTL_FILE = 11,
            I_CL_ERR_CFG_FILE = 12,
            I_CL_ERR_CTD_FILE = 13,
            /// <summary>
            /// Upper bound, one past the highest error code 17.
            /// </summary>
            I_CL_ERR_MAX = 18,
        }

        public ChangeLogoMgr()
        {
        }

        ~ChangeLogoMgr()
        { 
        }

        /// <summary>
        /// The ROM image is passed with /i, the output image path with /o and the picture with /r,
        /// plus the /f switch.
        /// </summary>
        public int SaveLogo(string szRomFilePath, string picFilePath, string szTempFilePath)
        {
            return SaveLogoToBiosFile(szRomFilePath, picFilePath, szTempFilePath);
        }

        public int ExtractLogo(string szRomFilePath, string picFilePath)
        {
            return ExtractLogoToFile(szRomFilePath, picFilePath);
        }

        private int SaveLogoToBiosFile(string szRomFilePath, string picFilePath, string szTempFilePath)
        { 
            string szFullPath = String.Empty;
            string szParameter = String.Empty;
            string currPath = String.Empty;
            int iErrCode = 0;

            GetCurrentPath(out currPath);

            szFullPath = currPath + FB_CHANGE_LOGO_EXE;

            // For example, rom.bin, logo.bmp and out.bin give: /i "rom.bin" /o "out.bin" /r
            // "logo.bmp" /f. The quotes keep paths with spaces as single arguments.
            szParameter = "/i \"" + szRomFilePath + "\" /o \"" + szTempFilePath + "\" /r \"" + picFilePath + "\" /f";

            ProcessStartInfo startinfo = new ProcessStartInfo();
            startinfo.Arguments = szParameter;
            startinfo.FileName = szFullPath;
            startinfo.WindowStyle = ProcessWindowStyle.Hidden;
            startinfo.CreateNoWindow = false;

            using (Process proc = Process.Start(startinfo))
            {
                // Blocks the calling thread with no timeout until the tool ends, because ExitCode
                // can only be read after the process has exited.
                proc.WaitForExit();
                iErrCode = proc.ExitCode;
            }

            return iErrCode;
        }

        private int ExtractLogoToFile(string szRomFilePath, string picFilePath)
        {
            string szFullPath = String.Empty;
            string szParameter = String.Empty;
            string currPath = String.Empty;
            int iErrCode = 0;

            GetCurrentPath(out currPath);

            szFullPath = currPath + FB_CHANGE_LOGO_EXE;

            // For example, rom.bin and logo.bmp give: /i "rom.bin" /e "logo.bmp". The /e switch is
            // used instead of the /o, /r and /f switches used when saving.
            szParameter = "/i \"" + szRomFilePath + "\" /e \"" + picFilePath + "\"";

            ProcessStartInfo startinfo = new ProcessStartInfo();
            startinfo.Arguments = szParameter;
            startinfo.FileName = szFullPath;
            startinfo.WindowStyle = ProcessWindowStyle.Hidden;
            startinfo.CreateNoWindow = false;

            using (Process proc = Process.Start(startinfo))
            {
                proc.WaitForExit();
                iErrCode = proc.ExitCode;
            }

            return iErrCode;
        }

        private void GetCurrentPath(out string currPath)
        {
            currPath = System.AppDomain.CurrentDomain.BaseDirectory;  // 获取当前可执行文件所在路径
        }

        private void DisplayChangeLogoError(int dwErrCode)
        { 
            string szDisplay = String.Empty;

            switch (dwErrCode)
            {
                case 1:
                    break;
                case 2:
                    break;
                case 3:
                    break;
                case 4:
                    break;
                case 5:
                    break;
                case 6:
                    break;
                case 7:
                    break;
                case 8:
                    break;
                case 9:
                    break;
                case 10:
                    break;
                case 11:
                    break;
                case 12:
                    break;
                case 13:
                    break;
                case 14:
                    break;
                case 15:
                    break;
                case 16:
                    break;
                case 17:
                    break;
            }
        }
    }
}
