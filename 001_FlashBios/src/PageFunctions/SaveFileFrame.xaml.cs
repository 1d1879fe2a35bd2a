/*
 * Page where the user chooses a destination file and then continues to ProgressBarFrame, which
 * gets the mode index and whatever path is in the text box. When built with the MSBMF_ASK_REBOOT
 * index, Back and Next start disabled, the path box is cleared, and the save dialog opens as soon
 * as the page loads. Next is switched on by text appearing in the path box, either from the dialog
 * or from typing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using fblib;
using ctrllib;

namespace FlashBios.PageFunctions
{
    public partial class SaveFileFrame : System.Windows.Controls.Page
    {
        /// <summary>
        /// Used as the dialog title.
        /// </summary>
        const string
            STR_MESSAGEBOX_TITLE = "@BIOS";

        private string m_szPicPath;
        private string m_szBiosPath;
        /// <summary>
        /// Compared with MessageBoxMode values here and passed on unchanged to ProgressBarFrame.
        /// </summary>
        private int m_iMainIndex;

        public SaveFileFrame(int iMainIndex, string szPicPath, string szBiosPath)
        {
            InitializeComponent();

            m_iMainIndex = iMainIndex;

            m_szPicPath = szPicPath;
            m_szBiosPath = szBiosPath;

            //Events Binding
            this.Loaded += new System.Windows.RoutedEventHandler(SaveFileFrame_Loaded);
            this.Unloaded += new System.Windows.RoutedEventHandler(SaveFileFrame_Unloaded);

            // Runs after InitializeComponent, because the named controls only exist once the XAML
            // is loaded.
            if ((int)MessageBoxMode.MSBMF_ASK_REBOOT == iMainIndex)
            {
                _btnBackSetting.IsEnabled = false;

                _btnNextSetting.IsEnabled = false;

                _txtboxPathSetting.Text = "";
            }
        }

        ~SaveFileFrame()
        {
        }

        private void SaveFileFrame_Loaded(object sender, EventArgs e)
        {
            // The dialog waits for Loaded because Window.GetWindow needs the page to be inside a
            // window to find an owner.
            if ((int)MessageBoxMode.MSBMF_ASK_REBOOT == m_iMainIndex)
            {
                DisplayCustomSaveFileDialog();
            }
        }

        private void SaveFileFrame_Unloaded(object sender, EventArgs e)
        {
        }

        private void btnBrowserButton_Click(object sender, RoutedEventArgs e)
        {
            DisplayCustomSaveFileDialog();
        }

        private void txtboxPath_TextChanged(object sender, RoutedEventArgs e)
        {
            // Next is enabled once the box has text but is not disabled again if the text is later
            // cleared.
            if (!String.IsNullOrEmpty(_txtboxPathSetting.Text))
            {
                _btnNextSetting.IsEnabled = true;
            }
        }

        private void btnNextButton_Click(object sender, RoutedEventArgs e)
        {
            // The text box content is used as typed, whether or not it came from the dialog.
            ProgressBarFrame CurrentProgressBarFrame = new ProgressBarFrame(m_iMainIndex, _txtboxPathSetting.Text);
            NavigationService.Navigate(CurrentProgressBarFrame);
        }

        private void btnBackButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void DisplayCustomSaveFileDialog()
        {
            try
            {
                Window wMainWindow = Window.GetWindow(this);
                CustomSaveFileDialog CustomSaveFileDialog = new CustomSaveFileDialog(wMainWindow);

                CustomSaveFileDialog.Title = STR_MESSAGEBOX_TITLE;
                CustomSaveFileDialog.FileName = "bios";
                CustomSaveFileDialog.DefaultExt = ".bin";
                CustomSaveFileDialog.Filter = "*.bin|*.rom |*.dat|*.*";

                Boolean? Result = CustomSaveFileDialog.ShowDialog();
                // Only an explicit false cancels; a null result falls through and copies FileName
                // into the box.
                if (Result == false)
                {
                    return;
                }

                _txtboxPathSetting.Text = CustomSaveFileDialog.FileName;
            }
            catch (Exception ex)
            {
                // Errors from the dialog are shown in a message box and the page stays as it was.
                CustomMessageBox.Show(ex.Message);
            }

            return;
        }
    }
}
