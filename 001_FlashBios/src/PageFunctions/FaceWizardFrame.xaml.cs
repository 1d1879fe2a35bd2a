/*
 * Page of a navigation wizard that lets the user pick a logo picture, preview it and move on, with
 * its behavior chosen by the page tag passed in. On the server update page it offers either
 * uploading a picture or saving a backup, and Next goes to ProgressBarFrame. On the file and
 * no-record pages the picture is optional, is checked by ChangeLogoMgr.SaveLogo against the BIOS
 * file, and Next goes to WarnMsgFrame. The path text box is the shared state: dialogs and checkbox
 * handlers write or clear it, its change handler copies it into m_szPicPath and refreshes the
 * preview, and DecideOnNextButtonStatus recomputes Next after each change.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Interop;

using Microsoft.Win32;

using fblib;
using ctrllib;

namespace FlashBios.PageFunctions
{
    public partial class FaceWizardFrame : PageFunction<string>
    {
        private const string STR_MESSAGEBOX_TITLE = "@BIOS";
        /// <summary>
        /// File name of the output that CheckPicWithChangeLogoTool asks SaveLogo to write into the
        /// application's base directory; it is deleted again when SaveLogo reports an error.
        /// </summary>
        private const string FB_FLASH_BIOS_TEMP_BIN = "FlashBiosTemp.bin";

        /// <summary>
        /// Picture path handed to the next or previous page. It is copied from the text box only
        /// while the box is non-empty, and cleared on Next or Back when the picture option is off.
        /// </summary>
        private string m_szPicPath;
        private string m_szBiosPath; 
        /// <summary>
        /// Page tag the wizard was opened with; it chooses the checkbox layout, the dialog used,
        /// whether the picture is validated, and where Next and Back navigate.
        /// </summary>
        private int m_iMainIndex;

        public FaceWizardFrame(int iMainIndex, string szPicPath, string szBiosPath)
        {
            InitializeComponent();

            m_iMainIndex = iMainIndex;
            m_szPicPath = szPicPath;
            m_szBiosPath = szBiosPath;

            this.Loaded += new RoutedEventHandler(FaceWizardFrame_Loaded);
            this.Unloaded += new RoutedEventHandler(FaceWizardFrame_Unloaded);

            // On the server page a picture is always used, so the use-picture checkbox is forced
            // on and hidden and Back is disabled; upload is the preselected action.
            if (iMainIndex == ((int)FB_PAGE_TAG.UPDATE_SERVER_PAGE))
            {
                _btnBackSetting.IsEnabled = false;

                _chkBoxUseFw.IsChecked = true;
                _chkBoxUseFw.Visibility = Visibility.Hidden;

                _chkUploadImage.IsChecked = true;
                _chkBackupImage.Visibility = Visibility.Visible;
                _chkUploadImage.Visibility = Visibility.Visible;
            }
            else if ((iMainIndex == ((int)FB_PAGE_TAG.UPDATE_FILE_PAGE)) || (iMainIndex == ((int)FB_PAGE_TAG.UPDATE_SERVER_NO_RECORD_PAGE)))
            {
                // On the file and no-record pages the picture is optional and the upload/backup
                // choice does not apply, so both of those boxes are cleared and hidden.
                _btnBackSetting.IsEnabled = true;
                _chkBoxUseFw.Visibility = Visibility.Visible;

                _chkUploadImage.IsChecked = false;
                _chkBackupImage.IsChecked = false;
                _chkBackupImage.Visibility = Visibility.Hidden;
                _chkUploadImage.Visibility = Visibility.Hidden;
            }

            if (string.IsNullOrEmpty(szPicPath))
            {
                // With no picture passed in, these pages start with the picture option off and no
                // preview; the server page keeps the checkbox forced on from above.
                if ((iMainIndex == ((int)FB_PAGE_TAG.UPDATE_FILE_PAGE)) || (iMainIndex == ((int)FB_PAGE_TAG.UPDATE_SERVER_NO_RECORD_PAGE)))
                {
                    _chkBoxUseFw.IsChecked = false;
                    _imageSetting.Source = null;
                }
            }
            else
            {            
                // A path passed back from another page is restored in the text box, and the
                // picture option is turned back on.
                _txtboxPathSetting.Text = szPicPath;

                _chkBoxUseFw.IsChecked = true;
            }

            // Next is evaluated once here because its enabled state depends on both the path and
            // the checkboxes set above.
            DecideOnNextButtonStatus();
        }

        ~FaceWizardFrame()
        {
        }

        void FaceWizardFrame_Loaded(object sender, EventArgs e)
        {
        }

        void FaceWizardFrame_Unloaded(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Opens a save dialog when the server page is in backup mode and an open dialog otherwise.
        /// On the other pages it then validates the picture with the logo tool, using whatever the
        /// text box holds once the dialog closes.
        /// </summary>
        private void btnBrowserButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_iMainIndex == ((int)FB_PAGE_TAG.UPDATE_SERVER_PAGE))
                {
                    if ((bool)_chkBackupImage.IsChecked)
                    {
                        DisplayCustomSavePicFileDialog();
                    }
                    else
                    {
                        DisplayCustomPicFileDialog();
                    }
                }
                else
                {
                    DisplayCustomPicFileDialog();
                }

                if (m_iMainIndex != ((int)FB_PAGE_TAG.UPDATE_SERVER_PAGE))
                {
                    CheckPicWithChangeLogoTool();
                }
            }
            catch (Exception exception)
            {
                CustomMessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Shows a preview only when the current mode reads an input picture: upload without backup
        /// on the server page, or the picture option on the other pages.
        /// </summary>
        private void txtboxPath_TextChanged(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(_txtboxPathSetting.Text))
            {
                if (m_iMainIndex == ((int)FB_PAGE_TAG.UPDATE_SERVER_PAGE) && ((bool)_chkUploadImage.IsChecked) && !((bool)_chkBackupImage.IsChecked))
                {
                    DisplaySourceImage();
                }
                else if (((m_iMainIndex == ((int)FB_PAGE_TAG.UPDATE_FILE_PAGE)) || (m_iMainIndex == ((int)FB_PAGE_TAG.UPDATE_SERVER_NO_RECORD_PAGE))) && ((bool)_chkBoxUseFw.IsChecked))
                {
                    DisplaySourceImage();
                }

                // An empty text leaves m_szPicPath at its previous value; Back clears it
                // separately when the text is empty.
                m_szPicPath = _txtboxPathSetting.Text;
            }

            DecideOnNextButtonStatus();
        }

        private void btnNextButton_Click(object sender, RoutedEventArgs e)
        {
            // With the picture option off, the wizard continues without a picture, so the path is
            // dropped before the target page is chosen.
            if ((bool)!_chkBoxUseFw.IsChecked)
            {
                m_szPicPath = "";
            }

            if ((m_iMainIndex == ((int)FB_PAGE_TAG.UPDATE_FILE_PAGE)) || (m_iMainIndex == ((int)FB_PAGE_TAG.UPDATE_SERVER_NO_RECORD_PAGE)))
            {
                // On the file and no-record pages the warning page receives a flag that is true
                // exactly when no picture was chosen.
                if (string.IsNullOrEmpty(m_szPicPath))
                {
                    WarnMsgFrame JumpPage = new WarnMsgFrame(m_iMainIndex, true, m_szPicPath, m_szBiosPath);
                    this.NavigationService.Navigate(JumpPage);
                }
                else
                {
                    WarnMsgFrame JumpPage = new WarnMsgFrame(m_iMainIndex, false, m_szPicPath, m_szBiosPath);
                    this.NavigationService.Navigate(JumpPage);
                }
            }
            else if ((m_iMainIndex == ((int)FB_PAGE_TAG.UPDATE_SERVER_PAGE)) && ((bool)_chkUploadImage.IsChecked))
            {
                // The upload case passes the UPDATE_SERVER_SAVE_LOGO tag and takes the path
                // straight from the text box rather than from m_szPicPath.
                ProgressBarFrame JumpPage = new ProgressBarFrame(((int)FB_PAGE_TAG.UPDATE_SERVER_SAVE_LOGO), false, _txtboxPathSetting.Text);
                this.NavigationService.Navigate(JumpPage);
            }
            else
            {
                // The remaining case, which includes the server page in backup mode, keeps the
                // current page tag and passes m_szPicPath.
                ProgressBarFrame JumpPage = new ProgressBarFrame(m_iMainIndex, true, m_szPicPath);
                this.NavigationService.Navigate(JumpPage);
            }
        }

        /// <summary>
        /// Returns to the page this wizard came from and passes the picture path back so that page
        /// can restore it. The server page has no target here, which matches its disabled Back
        /// button, and the no-record page passes an empty BIOS path.
        /// </summary>
        private void btnBackButton_Click(object sender, RoutedEventArgs e)
        {
            if ((!((bool)_chkBoxUseFw.IsChecked)) || (string.IsNullOrEmpty(_txtboxPathSetting.Text)))
            {
                m_szPicPath = "";
            }

            if (m_iMainIndex == ((int)FB_PAGE_TAG.UPDATE_SERVER_PAGE))
            {
                return;
            }
            else if (m_iMainIndex == ((int)FB_PAGE_TAG.UPDATE_FILE_PAGE))
            {
                UpdateFileFrame JumpPage = new UpdateFileFrame(m_iMainIndex, m_szPicPath, m_szBiosPath);
                this.NavigationService.Navigate(JumpPage);
            }
            else if (m_iMainIndex == ((int)FB_PAGE_TAG.UPDATE_SERVER_NO_RECORD_PAGE))
            {
                UpdateServerFrame JumpPage = new UpdateServerFrame(m_iMainIndex, m_szPicPath, "");
                this.NavigationService.Navigate(JumpPage);
            }
        }

        /// <summary>
        /// Shows the path controls when the picture option is turned on.
        /// </summary>
        protected void chkBox_OnChecked(object sender, RoutedEventArgs e)
        {
            _txtboxPathSetting.Visibility = Visibility.Visible;
            _btnBrowse.Visibility = Visibility.Visible;

            string tempPath = _txtboxPathSetting.Text;

            if (!string.IsNullOrEmpty(tempPath))
            {
                // Setting the text to empty and then back raises TextChanged twice, so change
                // handling runs even though the final value is unchanged.
                _txtboxPathSetting.Text = "";
                _txtboxPathSetting.Text = tempPath;
            }

            DecideOnNextButtonStatus();
        }

        /// <summary>
        /// Hides the path controls and the preview but keeps the typed path, so turning the option
        /// back on restores it.
        /// </summary>
        protected void chkBox_OnUnchecked(object sender, RoutedEventArgs e)
        {
            _txtboxPathSetting.Visibility = Visibility.Hidden;
            _btnBrowse.Visibility = Visibility.Hidden;
            _imageSetting.Source = null;

            DecideOnNextButtonStatus();
        }

        /// <summary>
        /// Upload and backup act as a pair: checking one unchecks the other and clears the path.
        /// Checking upload clears only the text, while checking backup also drops the preview.
        /// </summary>
        protected void chkBox_UploadImageOnChecked(object sender, RoutedEventArgs e)
        {
            if (true == (bool)_chkUploadImage.IsChecked)
            {
                if (true == (bool)_chkBackupImage.IsChecked)
                {
                    _chkBackupImage.IsChecked = false;
                    _txtboxPathSetting.Text = "";
                }
            }
        }

        /// <summary>
        /// If unchecking leaves both boxes of the pair off, the box is checked again, so one of
        /// upload and backup always stays selected. For example, with upload checked and backup
        /// unchecked, a click on upload unchecks it, this handler sees both false, and upload is
        /// rechecked.
        /// </summary>
        protected void chkBox_UploadImageOnUnchecked(object sender, RoutedEventArgs e)
        {
            if (false == (bool)_chkUploadImage.IsChecked)
            {
                if (false == (bool)_chkBackupImage.IsChecked)
                {
                    _chkUploadImage.IsChecked = true;
                }
            }
        }

        protected void chkBox_BackupImageOnChecked(object sender, RoutedEventArgs e)
        {
            if (true == (bool)_chkUploadImage.IsChecked)
            {
                if (true == (bool)_chkBackupImage.IsChecked)
                {
                    _chkUploadImage.IsChecked = false;
                    _imageSetting.Source = null;
                    _txtboxPathSetting.Text = "";
                }
            }
        }

        protected void chkBox_BackupImageOnUnchecked(object sender, RoutedEventArgs e)
        {
            if (false == (bool)_chkUploadImage.IsChecked)
            {
                if (false == (bool)_chkBackupImage.IsChecked)
                {
                    _chkBackupImage.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Standard save dialog for BIOS image files; only an OK result writes the chosen name into
        /// the text box.
        /// </summary>
        private void DisplaySaveFileDialog()
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Title = "Save Current to file";
            dialog.DefaultExt = "bin";
            dialog.Filter = "BIOS file (*.bin)|*.bin|" +
                "BIOS file (*.rom)|*.rom|" +
                "Data file (*.dat)|*.dat|" +
                "All Files (*.*)|*.*||";
            dialog.CheckPathExists = true;

            Nullable<bool> result = dialog.ShowDialog();
            if (result == true)
            {
                _txtboxPathSetting.Text = dialog.FileName;
            }
        }

        /// <summary>
        /// Open-dialog counterpart of the method above, with the same filter.
        /// </summary>
        private void DisplayOpenFileDialog()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Title = "Select a Bios file";
            dialog.DefaultExt = "bin";
            dialog.Filter = "BIOS file (*.bin)|*.bin|" +
                "BIOS file (*.rom)|*.rom|" +
                "Data file (*.dat)|*.dat|" +
                "All Files (*.*)|*.*||";
            dialog.CheckPathExists = true;

            Nullable<bool> result = dialog.ShowDialog();
            if (result == true)
            {
                _txtboxPathSetting.Text = dialog.FileName;
            }
        }

        /// <summary>
        /// Opens the ctrllib open dialog, owned by the page's window. A false result leaves the
        /// text box unchanged; otherwise the chosen name is written to the box, which raises
        /// TextChanged. Exceptions are shown in a message box.
        /// </summary>
        private void DisplayCustomPicFileDialog()
        {
            try
            {
                Window dialogOwner = Window.GetWindow(this);
                CustomOpenFileDialog dialog = new CustomOpenFileDialog(dialogOwner);

                dialog.Title = STR_MESSAGEBOX_TITLE;
                dialog.FileName = "Picture";
                dialog.DefaultExt = ".bmp";
                dialog.Filter = "*.jpg;*.bmp;*.gif";

                bool? result = dialog.ShowDialog();
                if (result == false)
                {
                    return;
                }

                _txtboxPathSetting.Text = dialog.FileName;
            }
            catch (Exception exception)
            {
                CustomMessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Same flow with the ctrllib save dialog; it is used for the backup target on the server
        /// page.
        /// </summary>
        private void DisplayCustomSavePicFileDialog()
        {
            try
            {
                Window dialogOwner = Window.GetWindow(this);
                CustomSaveFileDialog dialog = new CustomSaveFileDialog(dialogOwner);

                dialog.Title = STR_MESSAGEBOX_TITLE;
                dialog.FileName = "Picture";
                dialog.DefaultExt = ".jpg";
                dialog.Filter = "*.jpg|*.bmp";

                bool? result = dialog.ShowDialog();
                if (result == false)
                {
                    return;
                }

                _txtboxPathSetting.Text = dialog.FileName;
            }
            catch (Exception exception)
            {
                CustomMessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Next is enabled when a path is present, or on the file and no-record pages when the
        /// picture option is off, meaning the wizard continues without a picture. On the server
        /// page an empty path always disables it.
        /// </summary>
        private void DecideOnNextButtonStatus()
        {
            if ((!string.IsNullOrEmpty(_txtboxPathSetting.Text)) ||
                ((((m_iMainIndex == ((int)FB_PAGE_TAG.UPDATE_FILE_PAGE)) || (m_iMainIndex == ((int)FB_PAGE_TAG.UPDATE_SERVER_NO_RECORD_PAGE))) &&
                        !((bool)_chkBoxUseFw.IsChecked))))
            {
                _btnNextSetting.IsEnabled = true;
            }
            else
            {
                _btnNextSetting.IsEnabled = false;
            }
        }

        /// <summary>
        /// The application's base directory, used as the folder for the temporary output file.
        /// </summary>
        private void GetCurrentPath(out string currPath)
        {
            currPath = System.AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// Turns a logo tool error byte into localized text. Codes from I_CL_ERR_NO_CHANGE up to,
        /// but not including, I_CL_ERR_MAX become the key "ChangeLogoError/Err&lt;code&gt;" under
        /// the error type node, and the six codes listed below share the Err15 key. For example, a
        /// code of 7 outside that group looks up "ChangeLogoError/Err7". A failed lookup returns
        /// the key itself, so "Unknow ..." appears only for codes outside the range.
        /// </summary>
        private void GetChangeLogoErrorCode(byte dwErrCode, out string status)
        {
            string statusCode = string.Empty;
            string displayText = string.Empty;

            // The resource is looked up from this page, so FindResource searches the page and its
            // ancestors for the provider key.
            MultiLanguageResource multiLanguageResource = new MultiLanguageResource(this);
            if ((dwErrCode >= ((byte)ChangeLogoMgr.ChangeLogoInternalErr.I_CL_ERR_NO_CHANGE)) && (dwErrCode < ((byte)ChangeLogoMgr.ChangeLogoInternalErr.I_CL_ERR_MAX)))
            {
                if (((dwErrCode == ((byte)ChangeLogoMgr.ChangeLogoInternalErr.I_CL_ERR_INVALID_PFAT)) || (dwErrCode == ((byte)ChangeLogoMgr.ChangeLogoInternalErr.I_CL_ERR_INVALID_LOGO))) ||
                    ((dwErrCode == ((byte)ChangeLogoMgr.ChangeLogoInternalErr.I_CL_ERR_README_FILE)) || (dwErrCode == ((byte)ChangeLogoMgr.ChangeLogoInternalErr.I_CL_ERR_INSTL_FILE)) ||
                    (dwErrCode == ((byte)ChangeLogoMgr.ChangeLogoInternalErr.I_CL_ERR_CFG_FILE)) || (dwErrCode == ((byte)ChangeLogoMgr.ChangeLogoInternalErr.I_CL_ERR_CTD_FILE))))
                {
                    statusCode = "ChangeLogoError/Err15";
                }
                else
                {
                    statusCode = "ChangeLogoError/Err" + dwErrCode.ToString();
                }

                multiLanguageResource.GetString(MessageType.Errors, statusCode, out displayText);
            }

            if (String.IsNullOrEmpty(displayText))
            {
                displayText = "Unknow ...";
            }

            status = displayText;
        }

        /// <summary>
        /// Runs ChangeLogoMgr.SaveLogo with the BIOS path, the selected picture and the temporary
        /// output path, and treats any result other than I_CL_ERR_NONE as a rejected picture. On
        /// rejection it shows a localized error with a Retry button, clears the path and preview,
        /// deletes the temporary file and re-evaluates Next. On success the temporary file is left
        /// in place.
        /// </summary>
        private void CheckPicWithChangeLogoTool()
        {
            byte dwErrCode = 0;
            string szErrorMsg = string.Empty;

            string szCurrentPath = string.Empty;
            string szTempFilePath = string.Empty;

            GetCurrentPath(out szCurrentPath);

            // Plain concatenation, so the base directory must end with a separator, as
            // AppDomain.BaseDirectory normally does.
            szTempFilePath = szCurrentPath + FB_FLASH_BIOS_TEMP_BIN;

            ChangeLogoMgr pChangeLogoMgr = new ChangeLogoMgr();
            dwErrCode = (byte)pChangeLogoMgr.SaveLogo(m_szBiosPath, _txtboxPathSetting.Text, szTempFilePath);

            if (dwErrCode != ((byte)ChangeLogoMgr.ChangeLogoInternalErr.I_CL_ERR_NONE))
            {
                string msgBoxTitle = string.Empty;
                MultiLanguageResource multiLanguageResource = new MultiLanguageResource(this);
                multiLanguageResource.GetString(MessageType.Errors, "Error", out msgBoxTitle);

                GetChangeLogoErrorCode(dwErrCode, out szErrorMsg);
                CustomMessageBox.Show(msgBoxTitle, szErrorMsg, CustomMessageBoxButton.Retry);

                // Clearing the path means the user has to pick a picture again before Next is
                // enabled on the server-style check.
                _txtboxPathSetting.Text = "";
                _imageSetting.Source = null;

                if (File.Exists(szTempFilePath))
                {
                    File.Delete(szTempFilePath);
                }

                DecideOnNextButtonStatus();
            }
        }

        /// <summary>
        /// Loads the file named in the text box as a bitmap preview. BitmapCacheOption.OnLoad reads
        /// the whole image during EndInit, so a bad or missing file fails inside this try and the
        /// file is not held open afterwards. On failure the path is cleared and the exception
        /// message is shown.
        /// </summary>
        private void DisplaySourceImage()
        {
            try
            {
                BitmapImage imageSource = new BitmapImage();
                imageSource.BeginInit();
                imageSource.UriSource = new System.Uri(_txtboxPathSetting.Text, UriKind.RelativeOrAbsolute);
                imageSource.CacheOption = BitmapCacheOption.OnLoad;
                imageSource.EndInit();
                _imageSetting.Source = imageSource;
            }
            catch (Exception exception)
            {
                _txtboxPathSetting.Text = "";
                CustomMessageBox.Show(exception.Message);
            }
        }
    }
}
