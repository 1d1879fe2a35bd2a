/*
 * Unpacks a bundled Intel ME update archive next to the executable, runs its MeUpd.bat, and
 * reports success as a bool. ExtractZip must run first, because ExecuteFlashBatch expects the
 * batch file inside the extracted IntelMeFlash folder under the program's base directory.
 */
using System;
using System.IO.Compression;
using System.Diagnostics;
using System.IO;

namespace FlashBios
{
    class IntelMeFlash
    {
        const string ME_ZIP      = "IntelMeFlash.zip";
        const string ME_UPD_BAT  = "MeUpd.bat";
        const string FLASH_FOLDER = "IntelMeFlash";

        public IntelMeFlash()
        {
        }

        ~IntelMeFlash()
        {
        }

        public bool ExtractZip()
        {
            bool result = false;

            try
            {
                // Kept in the program's own folder, not the user's shared temp folder, so no other
                // process can swap the archive or the batch file before it runs.
                String base_path = AppDomain.CurrentDomain.BaseDirectory;
                String zip_path = System.IO.Path.Combine(base_path, ME_ZIP);
                String flash_dir = System.IO.Path.Combine(base_path, FLASH_FOLDER);

                /* Remove flash_dir. */
                if (System.IO.Directory.Exists(flash_dir))
                {
                    // The old folder is deleted recursively because ExtractToDirectory fails on
                    // files that already exist.
                    System.IO.Directory.Delete(flash_dir, true);
                }

                /* Extract zip to base_path. */
                ZipFile.ExtractToDirectory(zip_path, base_path);

                result = true;
            }
            catch (Exception)
            {
            }

            // Any exception, such as a missing archive or locked files, leaves the result false.
            return result;
        }

        public bool ExecuteFlash()
        {
            bool result = false;
           
            // Only exit code 0 counts as success.
            if (0 == ExecuteFlashBatch()) { result = true; }

            return result;
        }

        int ExecuteFlashBatch()
        {
            string commandFileName = string.Empty;
            string commandParameters = string.Empty;
            string output = string.Empty;
            int ret = 0;

            commandFileName = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FLASH_FOLDER, ME_UPD_BAT);
            commandParameters = "";

            ProcessStartInfo info = new ProcessStartInfo();
            info.Arguments = commandParameters;
            info.FileName = commandFileName;
            info.WindowStyle = ProcessWindowStyle.Normal;
            // The console window stays visible, so the user sees the batch's output.
            info.CreateNoWindow = false;

            // Blocks the calling thread until the batch exits; an exception from Process.Start,
            // such as a missing batch file, is not caught here and reaches the caller.
            using (Process proc = Process.Start(info))
            {
                proc.WaitForExit();
                ret = proc.ExitCode;
            }

            return ret;
        }
    }
}
