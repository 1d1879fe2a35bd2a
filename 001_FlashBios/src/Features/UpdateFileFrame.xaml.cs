/*
 * Lets the user choose a BIOS image file to flash and set a keep-password option, then sends the
 * host Frame to the next wizard page. A path passed to the constructor fills the text box and
 * enables Next. With no path, the file picker opens on load, and Browse can open it again. The
 * flash special case is read once from the CommonFlash singleton. It decides whether Next leads to
 * WarnMsgFrame or FaceWizardFrame. Either page receives the mode, picture path, BIOS path, host
 * Frame and keep-password flag. InitialWindowFrame must be called before Next is clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MultiLanguage = Norrano.MultiLanguage;
using picker;
using System.Collections.Generic;

using fblib;

namespace FlashBios.Features
{
    /// <summary>
    /// UpdateFileFrame.xaml 的互動邏輯
    /// </summary>
    public partial class UpdateFileFrame : UserControl
    {
        private const string STR_MESSAGEBOX_TITLE = "@BIOS";

        private string m_szPicPath;
        private string m_szBiosPath;

        /// <summary>
        /// Set only by InitialWindowFrame; Next navigates through it and passes it on to the next
        /// page.
        /// </summary>
        private Frame m_frameSettingArea;    //由上層傳入的Frame反查

        /// <summary>
        /// Starts as true. The checkbox handlers and InitialKeepPassword keep it updated, and Next
        /// forwards it to the following page.
        /// </summary>
        private bool m_bKeepPasswordFlag;


        #region == Public ==

        /// <summary>
        /// Copied from CommonFlash.Instance in the constructor; later changes in the singleton are
        /// not seen by this page.
        /// </summary>
        private SpecialCaseValue SpecialCaseMethod { get; set; }

        #endregion


        private FrameIndex m_MainIndex = FrameIndex.Unknown;

        public UpdateFileFrame(FrameIndex mainIndex, string szPicPath, string szBiosPath)
        {
            this.InitializeComponent();

            m_MainIndex = mainIndex;

            m_szPicPath = szPicPath;
            m_szBiosPath = szBiosPath;

            m_bKeepPasswordFlag = true;

            this.Loaded += new RoutedEventHandler(UpdateFileFrame_Loaded);
            this.Unloaded += new RoutedEventHandler(UpdateFileFrame_Unloaded);

            if (mainIndex == FrameIndex.UpdatefromFile)
            {
                // 進入頁面時BackButton設為Disable
                _btnBackSetting.IsEnabled = false;

                // An empty path leaves Next disabled, and UpdateFileFrame_Loaded will open the
                // picker. A preset path is shown and can be used at once.
                if (string.IsNullOrEmpty(szBiosPath))
                {
                    _btnNextSetting.IsEnabled = false;
                }
                else
                {
                    _txtboxPathSetting.Text = szBiosPath;
                    _btnNextSetting.IsEnabled = true;
                }

            }

            // Makes the checkbox match the default flag; a caller may call InitialKeepPassword
            // again afterwards to override it.
            InitialKeepPassword(m_bKeepPasswordFlag);

            SpecialCaseMethod = SpecialCaseValue.SC_UNKNOWN;

            CommonFlash commonFlash = CommonFlash.Instance;

            SpecialCaseMethod = commonFlash.SpecialCaseValMethod;
        }

        public void InitialWindowFrame(Frame areaFrame)
        {
            m_frameSettingArea = areaFrame;
        }

        public void InitialKeepPassword(bool bkeepPwFlag)
        {
            _chkBoxKeepPassword.IsChecked = bkeepPwFlag;

            m_bKeepPasswordFlag = bkeepPwFlag;
        }

        ~UpdateFileFrame()
        {
        }

        private void UpdateFileFrame_Loaded(object sender, EventArgs e)
        {
            // The picker opens automatically only in UpdatefromFile mode when no BIOS path was
            // supplied.
            if (m_MainIndex == FrameIndex.UpdatefromFile && string.IsNullOrEmpty(m_szBiosPath))
            {
                DisplayOpenFileDialog();
            }
        }

        private void UpdateFileFrame_Unloaded(object sender, EventArgs e)
        {
        }

        protected void chkBox_OnChecked(object sender, RoutedEventArgs e)
        {
            m_bKeepPasswordFlag = true;
        }

        protected void chkBox_OnUnchecked(object sender, RoutedEventArgs e)
        {
            m_bKeepPasswordFlag = false;
        }

        private void btnBrowserButton_Click(object sender, RoutedEventArgs e)
        {
            DisplayOpenFileDialog();
        }

        private void txtboxPath_TextChanged(object sender, RoutedEventArgs e)
        {
            // Once the text is non-empty, Next is enabled and the keep-password checkbox is
            // hidden. This handler does nothing when the text becomes empty.
            if (!string.IsNullOrEmpty(_txtboxPathSetting.Text))
            {
                _btnNextSetting.IsEnabled = true;
                _chkBoxKeepPassword.Visibility = Visibility.Hidden;
            }
        }

        private void btnNextButton_Click(object sender, RoutedEventArgs e)
        {
            // The three capsule variants go to WarnMsgFrame; every other value, SC_UNKNOWN
            // included, goes to FaceWizardFrame.
            if ((SpecialCaseMethod == SpecialCaseValue.SC_CAPSULE_BIOS) || (SpecialCaseMethod == SpecialCaseValue.SC_CAPSULE_BIOS_REALTIME_FLASH) || (SpecialCaseMethod == SpecialCaseValue.SC_CAPSULE_BIOS_AMD32M))
            {
                // m_szBiosPath is passed rather than the text box, so only the constructor path or
                // a path chosen in the picker reaches the next page.
                WarnMsgFrame nextFrame = new WarnMsgFrame(m_MainIndex, true, m_szPicPath, m_szBiosPath);
                nextFrame.InitialWindowFrame(m_frameSettingArea);
                nextFrame.InitialKeepPassword(m_bKeepPasswordFlag);
                m_frameSettingArea.NavigationService.Navigate(nextFrame);
            }
            else
            {
                FaceWizardFrame nextFrame = new FaceWizardFrame(m_MainIndex, m_szPicPath, m_szBiosPath);
                nextFrame.InitialWindowFrame(m_frameSettingArea);
                nextFrame.InitialKeepPassword(m_bKeepPasswordFlag);
                m_frameSettingArea.NavigationService.Navigate(nextFrame);
            }
        }

        private void btnBackButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void DisplayOpenFileDialog()
        {
            filePicker filePicker = new filePicker();

            // The picker starts on the user's desktop and allows a single selection.
            string startPath =
                Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            filePicker.SelectMode = SelectionMode.Single;
            filePicker.DefaultPath = startPath;
            filePicker.FileFilter = "*.*|*.bin|*.rom|*.dat";

            try
            {
                // Only an explicit false counts as cancel; a null result goes on to read the
                // selection.
                if (filePicker.ShowDialog() == false)
                {
                    return;
                }

                List<string> fileList = filePicker.GetSelectedItems();
                // An empty selection leaves the text box and the stored path unchanged; only the
                // first item is used.
                if (fileList.Count > 0)
                {
                    _txtboxPathSetting.Text = fileList[0];
                    // Setting the text box raises TextChanged, which enables Next. The stored copy
                    // is the value Next forwards.
                    m_szBiosPath = _txtboxPathSetting.Text;
                }
            }
             catch (Exception exc)
            {
                string szWarningTitle = string.Empty;

                // The title falls back to the literal "Warning" when the localized lookup returns
                // nothing.
                RetrieveText4MultiLanguage(MultiLanguage.MessageType.Message, "Warning", out szWarningTitle);

                if (string.IsNullOrEmpty(szWarningTitle))
                {
                    szWarningTitle = @"Warning";
                }

                Norrano.MetroControls.MetroMessageBox.Show(
                    exc.Message,
                    szWarningTitle,
                    MessageBoxButton.OK,
                    MessageBoxImage.Exclamation);
            }
        }

        #region ... RetrieveText4MultiLanguage
        /// <summary>
        /// Same lookup as in the other frames: blank names and any lookup exception yield an empty
        /// string.
        /// </summary>
        private void RetrieveText4MultiLanguage(MultiLanguage.MessageType messageType, string textNodeName, out string pDisplayText)
        {
            const string DATA_PROVIDER_KEY = "languageXmlDataProvider";
            const string DATA_PROVIDER_FILE = "FlashBios.xml";

            if (string.IsNullOrEmpty(textNodeName) || string.IsNullOrWhiteSpace(textNodeName))
            {
                pDisplayText = string.Empty;
                return;
            }
            else
            {
                pDisplayText = string.Empty;
            }

            try
            {
                MultiLanguage.MultiLanguageResource multiLanguageResource = new MultiLanguage.MultiLanguageResource(this, DATA_PROVIDER_KEY, DATA_PROVIDER_FILE);
                multiLanguageResource.GetString(messageType, textNodeName, out pDisplayText);
            }
            catch
            {
                pDisplayText = string.Empty;
                return;
            }
        }
        #endregion

        #region ... Is9SeriesMotherBoard
        /// <summary>
        /// Creates a new FlashMgr on each call and returns its 9-series board check.
        /// </summary>
        private bool Is9SeriesMotherBoard()
        {
            FlashMgr flashMgr = new FlashMgr();

            return flashMgr.GetIs9SeriesMotherBoard();
        }
        #endregion

    }
}
