/*
 * Starts the WPF application after moving the working directory to the executable's folder. The
 * application runs only if SingleInstance reports this process as the first instance under the
 * Unique key; otherwise Main returns and the process exits.
 */
using System.Windows;
using Microsoft.Shell;
using System;
using System.IO;
using System.Collections.Generic;

namespace FlashBios
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, ISingleInstanceApp
    {
        private const string Unique = "NORRANO_@BIOS_FlashBios";

        [STAThread]
        public static void Main()
        {
            string strPath = string.Empty;
            string strConfigFilePath = string.Empty;

            string strCurrentDir = Directory.GetCurrentDirectory();

            strPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            strPath = Path.GetDirectoryName(strPath);
            // Later relative lookups resolve against the executable's folder, such as the language
            // file path that is built from the current directory.
            Directory.SetCurrentDirectory(strPath);

            if (SingleInstance<App>.InitializeAsFirstInstance(Unique))
            {
                var application = new App();
                application.InitializeComponent();
                application.Run();
                SingleInstance<App>.Cleanup();
            }
        }

        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            return true;
        }
    }
}
