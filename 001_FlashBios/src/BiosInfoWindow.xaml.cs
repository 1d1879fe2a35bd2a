/*
 * A WPF user control that, once loaded, reads firmware details through fblib.FlashMgr and shows
 * them in its text boxes. The Loaded handler creates the manager and calls UpdateBiosInfo, and
 * calls UpdateFlashInfo only when that returns true. A vendor mismatch shows a localized error,
 * and an exception from either query shows the exception's message. Every failure path then ends
 * the whole process through CloseBiosWindow.
 */
using System;
using System.Text;
using System.ServiceProcess;
using System.Runtime.Remoting;
using System.Windows;
using System.Windows.Controls;

namespace FlashBios
{
    /// <summary>
    /// Interaction logic for BiosInfoWindow.xaml
    /// </summary>
    public partial class BiosInfoWindow : UserControl
    {
        /// <summary>
        /// Created in the Loaded handler, not the constructor, so both Update methods depend on
        /// Loaded having run first.
        /// </summary>
        private fblib.FlashMgr m_FlashMgr;
        
        public BiosInfoWindow()
        {
            InitializeComponent();
            
            try
            {
                this.Loaded += new RoutedEventHandler(BiosInfoWindow_Loaded);
                this.Unloaded += new RoutedEventHandler(BiosInfoWindow_Unloaded);           
            }
            catch (Exception) { }

        }

        ~BiosInfoWindow() { } 


        private void BiosInfoWindow_Loaded(object sender, EventArgs e)
        {
            bool operateResult = true;

            // Initial system information

            m_FlashMgr = new fblib.FlashMgr();
            
            // A false result here means only the vendor check failed, because the exception path
            // inside UpdateBiosInfo ends the process itself.
            operateResult = UpdateBiosInfo();
            if (operateResult == false)
            {
                string operateMessage = string.Empty;
                string operateCaption = string.Empty;
                MultiLanguageResource MultiString = new MultiLanguageResource(this);
                
                // The caption and body are looked up by key in the Errors group of the localized
                // resources for this control.
                MultiString.GetString(MessageType.Errors, "Error", out operateCaption);
                MultiString.GetString(MessageType.Errors, "ErrOnlySupportUefi", out operateMessage);
                ctrllib.CustomMessageBox.Show(operateCaption, operateMessage, ctrllib.CustomMessageBoxButton.OK);
                
                CloseBiosWindow();
                return;
            }
            UpdateFlashInfo();
        }


        private void BiosInfoWindow_Unloaded(object sender, EventArgs e)
        {
        }


        private bool UpdateBiosInfo()
        {
            string biosVer = string.Empty;
            string biosPartNumber = string.Empty;
            string biosVendor = string.Empty;
            
            try
            {
                m_FlashMgr.GetBiosInfo(out biosVer, out biosPartNumber, out biosVendor);
            }
            catch (Exception ex)
            {
                ctrllib.CustomMessageBox.Show(ex.Message);

                CloseBiosWindow();
                return true;
            }

            // The comparison is an exact, case-sensitive match, so any other vendor text, even
            // "ami uefi bios", returns false before the text boxes are filled.
            if(biosVendor.CompareTo("AMI UEFI BIOS") != 0)
            {              
                return false;
            }

            _txtBiosVersion.Text = biosVer;
            _txtBiosVendor.Text = biosVendor;
            
            return true;
        }


        private void UpdateFlashInfo()
        {
            string chipVendor = string.Empty;
            string memSize = string.Empty;

            try
            {
                m_FlashMgr.GetFlashInfo(out chipVendor, out memSize);
            }
            catch (Exception ex)
            {
                ctrllib.CustomMessageBox.Show(ex.Message);

                CloseBiosWindow();
                return;
            }
            
            _txtFlashMemType.Text = chipVendor;
            _txtFlashMemSize.Text = memSize;           
        }

        private void CloseBiosWindow()
        {
            // This kills the whole application process, not just this control, so no later code in
            // the calling method runs.
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }
           
    }
}
