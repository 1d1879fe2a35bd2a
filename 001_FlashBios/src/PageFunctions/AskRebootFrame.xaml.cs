/*
 * Page that ends the program from either button: Next invokes the WMI Win32Shutdown method on the
 * operating system, and Back kills the current process.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Management;
using System.Diagnostics;

namespace FlashBios.PageFunctions
{
    /// <summary>
    /// Interaction logic for AskRebootFrame.xaml
    /// </summary>
    public partial class AskRebootFrame : PageFunction<string>
    {
        public AskRebootFrame()
        {
            InitializeComponent();
        }

        ~AskRebootFrame()
        {
        }

        /// <summary>
        /// Fetches the Win32Shutdown parameter object from the Win32_OperatingSystem class and sets
        /// Flags to 2 and Reserved to 0. It then invokes the method on each returned instance, with
        /// privileges enabled on the connection scope.
        /// </summary>
        private void btnNextButton_Click(object sender, RoutedEventArgs e)
        {
            ManagementClass OSClass = new ManagementClass("Win32_OperatingSystem");
            OSClass.Get();
            OSClass.Scope.Options.EnablePrivileges = true;

            ManagementBaseObject OSParams = OSClass.GetMethodParameters("Win32Shutdown");

            OSParams["Flags"] = "2";

            OSParams["Reserved"] = "0";

            foreach (ManagementObject ManObj in OSClass.GetInstances())
            {
                ManObj.InvokeMethod("Win32Shutdown", OSParams, null);
            }
        }

        private void btnBackButton_Click(object sender, RoutedEventArgs e)
        {
            Process _thisProc; 
            _thisProc = Process.GetCurrentProcess(); 
            // Kill ends the process at once, so SingleInstance.Cleanup in App.Main does not run.
            _thisProc.Kill();
        }
    }
}
