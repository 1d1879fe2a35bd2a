/*
 * Page where the user picks the image file to flash, then moves on with the picture path and the
 * chosen file path. With the UPDATE_FILE_PAGE index, Back is disabled; a file path passed in is
 * shown and Next is enabled at once, while an empty one keeps Next disabled and opens the file
 * dialog when the page loads. On Next, FlashMgr is asked whether the board is 9-series, and the
 * result picks between WarnMsgFrame and FaceWizardFrame.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using fblib;
using ctrllib;

namespace FlashBios.PageFunctions
{
    public partial class UpdateFileFrame : System.Windows.Controls.Page
    {
        const string
            STR_MESSAGEBOX_TITLE = "@BIOS";

        /// <summary>
        /// Not changed here; it is handed to whichever page comes next.
        /// </summary>
        private string m_szPicPath;
        private string m_szBiosPath;
        private int m_iMainIndex;

        public UpdateFileFrame(int iMainIndex, string szPicPath, string szBiosPath)
        {
            InitializeComponent();

            m_iMainIndex = iMainIndex;

            m_szPicPath = szPicPath;
            m_szBiosPath = szBiosPath;

            //Events Binding
            this.Loaded += new System.Windows.RoutedEventHandler(UpdateFileFrame_Loaded);
            this.Unloaded += new System.Windows.RoutedEventHandler(UpdateFileFrame_Unloaded);

            // Setup only happens for this page index; other indexes leave the controls in their
            // XAML state.
            if ((int)FB_PAGE_TAG.UPDATE_FILE_PAGE == iMainIndex)
            {
                _btnBackSetting.IsEnabled = false;

                // A path given in advance skips the dialog: it fills the box and enables Next.
                if (String.IsNullOrEmpty(szBiosPath))
                {
                    _btnNextSetting.IsEnabled = false;
                }
                else
                {
                    _txtboxPathSetting.Text = szBiosPath;
                    _btnNextSetting.IsEnabled = true;
                }
            }
        }

        ~UpdateFileFrame()
        {
        }

        private void UpdateFileFrame_Loaded(object sender, EventArgs e)
        {
            // Both checks are needed: the dialog opens automatically only on this page index and
            // only when no file was supplied.
            if ( ((int)FB_PAGE_TAG.UPDATE_FILE_PAGE == m_iMainIndex) && (String.IsNullOrEmpty(m_szBiosPath)) )
            {
                DisplayOpenFileDialog();
            }
        }

        private void UpdateFileFrame_Unloaded(object sender, EventArgs e)
        {
        }

        private void btnBrowserButton_Click(object sender, RoutedEventArgs e)
        {
            // DisplayOpenFileDialog already catches its own errors, so this outer handler only
            // sees errors raised outside it.
            try
            {
                DisplayOpenFileDialog();
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show(ex.Message);
            }
        }

        private void txtboxPath_TextChanged(object sender, RoutedEventArgs e)
        {
            // Any non-empty text enables Next; the path is not checked for existence here.
            if(!String.IsNullOrEmpty(_txtboxPathSetting.Text))
            {
                _btnNextSetting.IsEnabled = true;
            }
        }

        private void btnNextButton_Click(object sender, RoutedEventArgs e)
        {
            // Boards of the 9 series go to the warning page first. Others go straight to
            // FaceWizardFrame. Both get the path from the text box.
            if (!Is9SeriesMotherBoard())
            {
                FaceWizardFrame FaceFrame = new FaceWizardFrame(m_iMainIndex, m_szPicPath, _txtboxPathSetting.Text);
                NavigationService.Navigate(FaceFrame);
            }
            else
            {
                    WarnMsgFrame WarnFrame = new WarnMsgFrame(m_iMainIndex, true, m_szPicPath, _txtboxPathSetting.Text);
                    NavigationService.Navigate(WarnFrame);
            
            }

            return;
        }

        private void btnBackButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void DisplayOpenFileDialog()
        {
            try
            {
                Window wMainWindow = Window.GetWindow(this);
                CustomOpenFileDialog CustomOpenFileDialog = new CustomOpenFileDialog(wMainWindow);

                CustomOpenFileDialog.Title = STR_MESSAGEBOX_TITLE;
                CustomOpenFileDialog.FileName = "bios";
                CustomOpenFileDialog.Filter = "*.*|*.bin|*.rom|*.dat";

                Boolean? Result = CustomOpenFileDialog.ShowDialog();
                // A null dialog result is not treated as cancel and still copies FileName into the
                // box.
                if (Result == false)
                {
                    return;
                }

                _txtboxPathSetting.Text = CustomOpenFileDialog.FileName;
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show(ex.Message);
            }

            return;
        }

        /// <summary>
        /// A new FlashMgr is made on each call, so the board check runs fresh every time Next is
        /// pressed.
        /// </summary>
        private bool Is9SeriesMotherBoard()
        {
            FlashMgr
                    objFlashMgr = new FlashMgr();

            return objFlashMgr.GetIs9SeriesMotherBoard();
        }
    }
}
