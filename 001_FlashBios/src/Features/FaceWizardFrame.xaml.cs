/*
 * Lets the user pick a picture file, either to put into a BIOS image before flashing or, in the
 * face-wizard mode, to upload or back up, and then moves to the next wizard page. The constructor
 * sets which check boxes show from the FrameIndex mode and from whether the board reports dual
 * BIOS. The path text box is the shared state: pickers write it, its change handler previews the
 * image and copies it into m_szPicPath, and DecideOnNextButtonStatus reads it to enable Next.
 * InitialWindowFrame must be called before Next or Back, because both navigate through the stored
 * frame, and Next hands the path, BIOS path and flags to WarnMsgFrame or ProgressBarFrame.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Collections.Generic;
using Microsoft.Win32;
using Norrano.MetroControls;
using fblib;
using picker;

namespace FlashBios.Features
{
    public partial class FaceWizardFrame : UserControl
    {
        /// <summary>
        /// Starting value for message box titles; every use passes it to GetWarningString, which
        /// always replaces it with the localized text or the literal "Warning".
        /// </summary>
        const string STR_MESSAGEBOX_TITLE = "@BIOS";
        /// <summary>
        /// Name of the output file for the logo check, joined directly onto the application base
        /// directory with no separator added.
        /// </summary>
        const string FB_FLASH_BIOS_TEMP_BIN = "FlashBiosTemp.bin";

        /// <summary>
        /// Picture path handed to the next page; it is copied from the text box only when the text
        /// is non-empty, so Next and Back clear it themselves when no picture applies.
        /// </summary>
        private string m_szPicPath;
        private string m_szBiosPath;
        /// <summary>
        /// Mode chosen by the caller; it decides the check box layout, the preview rule, the Next
        /// enable rule and where Next and Back go.
        /// </summary>
        private FrameIndex m_MainIndex;
        /// <summary>
        /// Defaults to true until InitialKeepPassword overrides it, and is only passed on to
        /// WarnMsgFrame and UpdateFileFrame.
        /// </summary>
        private bool m_bKeepPasswordFlag;
        /// <summary>
        /// Set only by the backup BIOS check box handlers and passed to WarnMsgFrame on Next.
        /// </summary>
        private bool m_bUpdateBkBiosFlag;


        /// <summary>
        /// Host frame that Next and Back navigate through; it stays null until InitialWindowFrame
        /// is called.
        /// </summary>
        private Frame m_frameSettingArea = null;

        public FaceWizardFrame(FrameIndex mainIndex, string szPicPath, string szBiosPath)
        {
            InitializeComponent();

            this.m_MainIndex = mainIndex;
            this.m_szPicPath = szPicPath;
            this.m_szBiosPath = szBiosPath;
            m_bKeepPasswordFlag = true;
            m_bUpdateBkBiosFlag = false;

            Loaded += FaceWizardFrame_Loaded;
            Unloaded += FaceWizardFrame_Unloaded;

            // Boards whose part number is on the special-case list are treated as single BIOS,
            // which hides the backup BIOS option below.
            FlashMgr fmInstance = new FlashMgr();
            bool bIsDualBIOS = fmInstance.GetIsDualBIOSFlag();

            if (bIsDualBIOS == true && CheckIsDualBIOSSpecialCase() == true)
            {
                bIsDualBIOS = false;
            }

            // Face-wizard mode: Back is disabled, upload is preselected, and the use-picture box
            // is checked but hidden, so the picture is always used and Next depends only on the
            // path text.
            if (mainIndex == FrameIndex.FaceWizard)
            {
                this._btnBackSetting.IsEnabled = false;
                this._chkBoxUseFw.IsChecked = true;
                this._chkBoxUseFw.Visibility = Visibility.Hidden;
                this._chkUpdateBkBios.Visibility = Visibility.Hidden;
                this._chkUploadImage.IsChecked = true;
                this._chkBackupImage.Visibility = Visibility.Visible;
                this._chkUploadImage.Visibility = Visibility.Visible;
            }
            else if (mainIndex == FrameIndex.UpdatefromFile || mainIndex == FrameIndex.UpdatefromServer)
            {
                this._btnBackSetting.IsEnabled = true;
                this._chkBoxUseFw.Visibility = Visibility.Visible;
                if (bIsDualBIOS == true)
                {
                    // Reads the cached value from the shared CommonFlash; only SC_MELOCK hides the
                    // backup option, and any other value, SC_UNKNOWN included, shows it.
                    SpecialCaseValue SCUpdMethod = SpecialCaseValue.SC_UNKNOWN;
                    GetSpecialCaseInfo(out SCUpdMethod);
                    if (SCUpdMethod == SpecialCaseValue.SC_MELOCK)
                    {
                        this._chkUpdateBkBios.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        this._chkUpdateBkBios.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    this._chkUpdateBkBios.Visibility = Visibility.Hidden;
                }

                // Upload and backup only apply to the face wizard, so they are cleared and hidden
                // here, which keeps Next and the preview rule out of their face-wizard branches.
                this._chkUploadImage.IsChecked = false;
                this._chkBackupImage.IsChecked = false;
                this._chkBackupImage.Visibility = Visibility.Hidden;
                this._chkUploadImage.Visibility = Visibility.Hidden;
            }

            // With no starting picture, update modes begin with the picture unchecked, so Next is
            // enabled at once and the BIOS can be flashed without a logo.
            if (String.IsNullOrEmpty(szPicPath) == true)
            {
                if (mainIndex == FrameIndex.UpdatefromFile || mainIndex == FrameIndex.UpdatefromServer)
                {
                    this._chkBoxUseFw.IsChecked = false;
                    this._imageSetting.Source = null;
                }
            }
            else
            {
                this._txtboxPathSetting.Text = szPicPath;
                this._chkBoxUseFw.IsChecked = true;
            }
            // Evaluated last so it sees the final check box and text box state.
            DecideOnNextButtonStatus();
        }

        /// <summary>
        /// Must be called before Next or Back is pressed.
        /// </summary>
        public void InitialWindowFrame(Frame areaFrame)
        {
            m_frameSettingArea = areaFrame;
        }

        public void InitialKeepPassword(bool bkeepPwFlag)
        {
            m_bKeepPasswordFlag = bkeepPwFlag;
        }

        ~FaceWizardFrame()
        {
        }

        private void FaceWizardFrame_Loaded(object sender, EventArgs e)
        {
        }

        private void FaceWizardFrame_Unloaded(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// In face-wizard backup mode a folder is chosen as the save target; otherwise an existing
        /// picture is chosen, and in update modes it is then tested against the BIOS file.
        /// </summary>
        private void btnBrowserButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_MainIndex == FrameIndex.FaceWizard && this._chkBackupImage.IsChecked == true)
                {
                    DisplayCustomSavePicFileDialog();
                }
                else
                {
                    DisplayCustomPicFileDialog();
                    if (m_MainIndex != FrameIndex.FaceWizard)
                    {
                        // Runs after the picker returns and reads the text box, so when the picker
                        // is cancelled it tests whatever path was already there.
                        CheckPicWithChangeLogoTool();
                    }
                }
            }
            catch (Exception ex)
            {
                string szMessageBoxTitle = STR_MESSAGEBOX_TITLE;
                GetWarningString(out szMessageBoxTitle);

                MetroMessageBox.Show(ex.Message,
                                     szMessageBoxTitle,
                                     MessageBoxButton.OK,
                                     MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Only paths to existing pictures are previewed: face-wizard upload, or an update mode
        /// with the picture checked. A backup path is a destination, so it gets no preview.
        /// </summary>
        private void txtboxPath_TextChanged(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(this._txtboxPathSetting.Text) == false)
            {
                if ((m_MainIndex == FrameIndex.FaceWizard && this._chkUploadImage.IsChecked == true && this._chkBackupImage.IsChecked == false) ||
                    ((m_MainIndex == FrameIndex.UpdatefromFile || m_MainIndex == FrameIndex.UpdatefromServer) && this._chkBoxUseFw.IsChecked == true))
                {
                    DisplaySourceImage();
                }
                this.m_szPicPath = this._txtboxPathSetting.Text;
            }
            DecideOnNextButtonStatus();
        }

        /// <summary>
        /// Unchecking the picture discards any stored path, so the next page receives an empty
        /// path.
        /// </summary>
        private void btnNextButton_Click(object sender, RoutedEventArgs e)
        {
            if (this._chkBoxUseFw.IsChecked == false)
            {
                this.m_szPicPath = "";
            }

            // Update modes go to the warning page, whose second argument is true when no picture
            // will be written into the BIOS.
            if (m_MainIndex == FrameIndex.UpdatefromFile || m_MainIndex == FrameIndex.UpdatefromServer)
            {
                if (String.IsNullOrEmpty(this.m_szPicPath))
                {
                    WarnMsgFrame msgFrameMenu = new WarnMsgFrame(this.m_MainIndex, true, this.m_szPicPath, this.m_szBiosPath);
                    msgFrameMenu.InitialWindowFrame(this.m_frameSettingArea);
                    msgFrameMenu.InitialKeepPassword(m_bKeepPasswordFlag);
                    msgFrameMenu.InitialUpdateBkBios(m_bUpdateBkBiosFlag);
                    this.m_frameSettingArea.NavigationService.Navigate(msgFrameMenu);
                    return;
                }
                else
                {
                    WarnMsgFrame msgFrameMenu = new WarnMsgFrame(this.m_MainIndex, false, this.m_szPicPath, this.m_szBiosPath);
                    msgFrameMenu.InitialWindowFrame(this.m_frameSettingArea);
                    msgFrameMenu.InitialKeepPassword(m_bKeepPasswordFlag);
                    msgFrameMenu.InitialUpdateBkBios(m_bUpdateBkBiosFlag);
                    this.m_frameSettingArea.NavigationService.Navigate(msgFrameMenu);
                }
            }
            else if (m_MainIndex == FrameIndex.FaceWizard && this._chkUploadImage.IsChecked == true)
            {
                ProgressBarFrame progbarFrameMenu = new ProgressBarFrame(FrameIndex.SaveFile, false, this._txtboxPathSetting.Text);
                progbarFrameMenu.InitialWindowFrame(this.m_frameSettingArea);
                this.m_frameSettingArea.NavigationService.Navigate(progbarFrameMenu);
            }
            else
            {
                // Remaining case, face-wizard backup: the current mode is passed with the chosen
                // destination path.
                ProgressBarFrame progbarFrameMenu = new ProgressBarFrame(m_MainIndex, true, this.m_szPicPath);
                progbarFrameMenu.InitialWindowFrame(this.m_frameSettingArea);
                this.m_frameSettingArea.NavigationService.Navigate(progbarFrameMenu);
            }
        }

        /// <summary>
        /// Only update modes go back; in face-wizard mode the button is disabled and this does
        /// nothing.
        /// </summary>
        private void btnBackButton_Click(object sender, RoutedEventArgs e)
        {
            if (this._chkBoxUseFw.IsChecked == false)
            {
                this.m_szPicPath = "";
            }
            else
            {

                // TextChanged never copies an empty text, so a cleared box would otherwise leave a
                // stale path in m_szPicPath.
                if (String.IsNullOrEmpty(this._txtboxPathSetting.Text))
                {
                    this.m_szPicPath = "";
                }
            }

            if (m_MainIndex != FrameIndex.FaceWizard)
            {
                if (m_MainIndex == FrameIndex.UpdatefromFile)
                {
                    UpdateFileFrame UpdateFileFrameMenu = new UpdateFileFrame(m_MainIndex, this.m_szPicPath, this.m_szBiosPath);
                    UpdateFileFrameMenu.InitialWindowFrame(m_frameSettingArea);
                    UpdateFileFrameMenu.InitialKeepPassword(m_bKeepPasswordFlag);
                    m_frameSettingArea.NavigationService.Navigate(UpdateFileFrameMenu);
                    return;
                }
                else if (m_MainIndex == FrameIndex.UpdatefromServer)
                {
                    // The server page gets an empty BIOS path and no keep-password setting.
                    UpdateServerFrame UpdateServerFrameMenu = new UpdateServerFrame(m_MainIndex, this.m_szPicPath, "");
                    UpdateServerFrameMenu.InitialWindowFrame(m_frameSettingArea);
                    m_frameSettingArea.NavigationService.Navigate(UpdateServerFrameMenu);
                    return;
                }
            }
        }

        /// <summary>
        /// Clearing and restoring the text raises the text box change notification again with the
        /// same path, so the preview and m_szPicPath are refreshed when the picture is checked
        /// again.
        /// </summary>
        protected void chkBox_OnChecked(object sender, RoutedEventArgs e)
        {
            this._txtboxPathSetting.Visibility = Visibility.Visible;
            this._btnBrowse.Visibility = Visibility.Visible;

            string szPicPath = this._txtboxPathSetting.Text;
            if (String.IsNullOrEmpty(szPicPath) == false)
            {
                this._txtboxPathSetting.Text = "";
                this._txtboxPathSetting.Text = szPicPath;
            }
            DecideOnNextButtonStatus();
        }

        /// <summary>
        /// Hides the path controls and preview; the Next state is recomputed because update modes
        /// allow Next without a picture.
        /// </summary>
        protected void chkBox_OnUnchecked(object sender, RoutedEventArgs e)
        {
            this._txtboxPathSetting.Visibility = Visibility.Hidden;
            this._btnBrowse.Visibility = Visibility.Hidden;
            this._imageSetting.Source = null;
            DecideOnNextButtonStatus();
        }

        /// <summary>
        /// Upload and backup exclude each other; the text is cleared because an upload path names a
        /// source, while a backup path names a destination.
        /// </summary>
        protected void chkBox_UploadImageOnChecked(object sender, RoutedEventArgs e)
        {
            if (this._chkUploadImage.IsChecked == true && this._chkBackupImage.IsChecked == true)
            {
                this._chkBackupImage.IsChecked = false;
                this._txtboxPathSetting.Text = "";
            }
        }

        /// <summary>
        /// Re-checks upload if both boxes would be off, so one of the pair stays selected.
        /// </summary>
        protected void chkBox_UploadImageOnUnchecked(object sender, RoutedEventArgs e)
        {
            if (this._chkUploadImage.IsChecked == false && this._chkBackupImage.IsChecked == false)
            {
                this._chkUploadImage.IsChecked = true;
            }
        }

        /// <summary>
        /// Also drops the preview, since a backup path is only a save target.
        /// </summary>
        protected void chkBox_BackupImageOnChecked(object sender, RoutedEventArgs e)
        {
            if (this._chkUploadImage.IsChecked == true && this._chkBackupImage.IsChecked == true)
            {
                this._chkUploadImage.IsChecked = false;
                this._imageSetting.Source = null;
                this._txtboxPathSetting.Text = "";
            }
        }

        /// <summary>
        /// Re-checks backup if both boxes would be off.
        /// </summary>
        protected void chkBox_BackupImageOnUnchecked(object sender, RoutedEventArgs e)
        {
            if (this._chkUploadImage.IsChecked == false && this._chkBackupImage.IsChecked == false)
            {
                this._chkBackupImage.IsChecked = true;
            }
        }

        protected void chkBox_UpdateBkBiosOnChecked(object sender, RoutedEventArgs e)
        {
            if (this._chkUpdateBkBios.IsChecked == true)
            {
                m_bUpdateBkBiosFlag = true;
            }
        }

        protected void chkBox_UpdateBkBiosOnUnchecked(object sender, RoutedEventArgs e)
        {
            if (this._chkUpdateBkBios.IsChecked == false)
            {
                m_bUpdateBkBiosFlag = false;
            }
        }

        /// <summary>
        /// Writes the chosen save path into the text box only when the dialog returns true; a
        /// cancel leaves the text unchanged.
        /// </summary>
        private void DisplaySaveFileDialog()
        {
            SaveFileDialog dlg = new SaveFileDialog();

            dlg.Title = "Save Current to file";
            dlg.DefaultExt = "bin";
            dlg.Filter = "BIOS file (*.bin)|*.bin|" +
                         "BIOS file (*.rom)|*.rom|" +
                         "Data file (*.dat)|*.dat|" +
                         "All Files (*.*)|*.*||";
            dlg.CheckPathExists = true;

            if (dlg.ShowDialog() == true)
            {
                this._txtboxPathSetting.Text = dlg.FileName;
            }
        }

        /// <summary>
        /// Same pattern as the save dialog, but for choosing an existing BIOS file.
        /// </summary>
        private void DisplayOpenFileDialog()
        {
            OpenFileDialog dlg = new OpenFileDialog();

            dlg.Title = "Select a Bios file";
            dlg.DefaultExt = "bin";
            dlg.Filter = "BIOS file (*.bin)|*.bin|" +
                         "BIOS file (*.rom)|*.rom|" +
                         "Data file (*.dat)|*.dat|" +
                         "All Files (*.*)|*.*||";
            dlg.CheckPathExists = true;

            if (dlg.ShowDialog() == true)
            {
                this._txtboxPathSetting.Text = dlg.FileName;
            }
        }

        /// <summary>
        /// Single-selection picker starting on the desktop; the first selected item becomes the
        /// path, and a cancel or empty selection leaves the text unchanged.
        /// </summary>
        private void DisplayCustomPicFileDialog()
        {
            filePicker fPicker = new filePicker();
            List<string> nameItems = null;
            String home = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            fPicker.SelectMode = System.Windows.Controls.SelectionMode.Single;
            fPicker.DefaultPath = home;
            fPicker.FileFilter = "*.*|*.jpg|*.bmp|*.gif";

            try
            {
                if (((Window)fPicker).ShowDialog() == false)
                {
                    return;
                }

                nameItems = fPicker.GetSelectedItems();
                if (nameItems.Count > 0)
                {
                    this._txtboxPathSetting.Text = nameItems[0];
                }
            }
            catch (Exception ex)
            {
                string szMessageBoxTitle = STR_MESSAGEBOX_TITLE;
                GetWarningString(out szMessageBoxTitle);

                MetroMessageBox.Show(ex.Message,
                                     szMessageBoxTitle,
                                     MessageBoxButton.OK,
                                     MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// The picture is always named Picture.jpg inside the chosen folder; an empty folder
        /// selection leaves the text unchanged.
        /// </summary>
        private void DisplayCustomSavePicFileDialog()
        {
            pathPicker picPathPicker = new pathPicker();

            try
            {
                if (((Window)picPathPicker).ShowDialog() == false)
                {
                    return;
                }

                if (picPathPicker.SelectFolder.Length > 0)
                {
                    this._txtboxPathSetting.Text = Path.Combine(picPathPicker.SelectFolder, "Picture.jpg");
                }
            }
            catch (Exception ex)
            {
                string szMessageBoxTitle = STR_MESSAGEBOX_TITLE;
                GetWarningString(out szMessageBoxTitle);

                MetroMessageBox.Show(ex.Message,
                                     szMessageBoxTitle,
                                     MessageBoxButton.OK,
                                     MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Blank names skip the lookup, and any failure while loading or reading the language
        /// resource yields an empty string, so every caller must supply its own fallback.
        /// </summary>
        private void RetrieveText4MultiLanguage(Norrano.MultiLanguage.MessageType messageType, string textNodeName, out string pDisplayText)
        {
            if (String.IsNullOrEmpty(textNodeName) == true || String.IsNullOrWhiteSpace(textNodeName) == true)
            {
                pDisplayText = string.Empty;
                return;
            }

            pDisplayText = string.Empty;

            try
            {
                // The resource is built on each call from the "languageXmlDataProvider" resource
                // of this control and FlashBios.xml.
                Norrano.MultiLanguage.MultiLanguageResource multiResource = new Norrano.MultiLanguage.MultiLanguageResource((System.Windows.FrameworkElement)this, "languageXmlDataProvider", "FlashBios.xml");
                multiResource.GetString(messageType, textNodeName, out pDisplayText);
            }
            catch
            {
                pDisplayText = string.Empty;
            }
        }

        /// <summary>
        /// Falls back to the literal "Warning" when no localized text is found.
        /// </summary>
        private void GetWarningString(out string szWarningTitle)
        {
            RetrieveText4MultiLanguage(Norrano.MultiLanguage.MessageType.Message, "Warning", out szWarningTitle);
            if (string.IsNullOrEmpty(szWarningTitle))
            {
                szWarningTitle = "Warning";
            }
        }

        /// <summary>
        /// Returns true when the board part number equals one of the seven listed values; the
        /// constructor then treats the board as single BIOS.
        /// </summary>
        private bool CheckIsDualBIOSSpecialCase()
        {
            bool bRet = false;
            string szBiosPartNumber = string.Empty;

            GetBiosPartNumber(out szBiosPartNumber);

            if (szBiosPartNumber.CompareTo("8A2BAG0B") == 0 ||
                szBiosPartNumber.CompareTo("8A2BAG0C") == 0 ||
                szBiosPartNumber.CompareTo("8A2BAG0D") == 0 ||
                szBiosPartNumber.CompareTo("8ACMLI01") == 0 ||
                szBiosPartNumber.CompareTo("8ACMLI02") == 0 ||
                szBiosPartNumber.CompareTo("8ACMLI03") == 0 ||
                szBiosPartNumber.CompareTo("8ACMLI04") == 0)
            {
                bRet = true;
            }

            return bRet;
        }

        /// <summary>
        /// Only the part number from GetBiosInfo is kept; the version and date are discarded.
        /// </summary>
        private void GetBiosPartNumber(out string szBiosPartNumber)
        {
            FlashMgr fmInstance = new FlashMgr();
            string szBiosVersion = string.Empty;
            string szBiosPN = string.Empty;
            string szBiosDate = string.Empty;

            fmInstance.GetBiosInfo(out szBiosVersion, out szBiosPN, out szBiosDate);

            szBiosPartNumber = szBiosPN;
        }

        /// <summary>
        /// Widens the byte method code to uint; when the call returns false, the output stays 0,
        /// and the aux length and ok byte are discarded.
        /// </summary>
        private bool GetSpecialCaseInfoEx(out uint updmethod)
        {
            FlashMgr dllInterface = new FlashMgr();
            byte bok = 0;
            uint dwauxLen = 0;
            byte updMethod = 0;
            updmethod = 0;

            bool bcom = dllInterface.GetSpecialCaseInfo(out updMethod, out dwauxLen, out bok);
            if (bcom == true)
            {
                updmethod = (uint)updMethod;
            }

            return bcom;
        }

        /// <summary>
        /// Reads the value cached on the CommonFlash singleton instead of querying the flash
        /// library, and returns false only when it is SC_UNKNOWN.
        /// </summary>
        private bool GetSpecialCaseInfo(out SpecialCaseValue updmethod)
        {
            bool bOK = false;
            CommonFlash flashMgr = CommonFlash.Instance;

            updmethod = SpecialCaseValue.SC_UNKNOWN;
            updmethod = flashMgr.SpecialCaseValMethod;

            if (updmethod != SpecialCaseValue.SC_UNKNOWN)
            {
                bOK = true;
            }

            return bOK;
        }

        /// <summary>
        /// Next is enabled by any non-empty path; with an empty path it is enabled only in update
        /// modes with the picture unchecked. For example, UpdatefromFile with the box unchecked
        /// gives enabled, and FaceWizard with an empty path gives disabled.
        /// </summary>
        private void DecideOnNextButtonStatus()
        {
            if (string.IsNullOrEmpty(this._txtboxPathSetting.Text) == false)
            {
                this._btnNextSetting.IsEnabled = true;
            }
            else
            {
                if ((m_MainIndex == FrameIndex.UpdatefromServer || m_MainIndex == FrameIndex.UpdatefromFile) && this._chkBoxUseFw.IsChecked == false)
                {
                    this._btnNextSetting.IsEnabled = true;
                }
                else
                {
                    this._btnNextSetting.IsEnabled = false;
                }
            }
        }

        private void GetCurrentPath(out string currPath)
        {
            string szCurrPath = string.Empty;

            szCurrPath = AppDomain.CurrentDomain.BaseDirectory;

            currPath = szCurrPath;
        }

        /// <summary>
        /// Codes 1 to 17 map to localized keys: 3, 4 and 10 to 13 share "ChangeLogoError/Err15",
        /// and others use their own number, so 5 gives "ChangeLogoError/Err5". Zero, 18 and above,
        /// or a missing text give the fixed fallback.
        /// </summary>
        private void GetChangeLogoErrorCode(byte dwErrCode, out string status)
        {
            string errMsgType = string.Empty;
            string resText = string.Empty;

            if (dwErrCode >= 1 && dwErrCode < 18)
            {
                if (dwErrCode == 3 || dwErrCode == 4 || dwErrCode == 10 || dwErrCode == 11 || dwErrCode == 12 || dwErrCode == 13)
                {
                    errMsgType = "ChangeLogoError/Err15";
                }
                else
                {
                    errMsgType = "ChangeLogoError/Err" + dwErrCode.ToString();
                }

                RetrieveText4MultiLanguage(Norrano.MultiLanguage.MessageType.Message, errMsgType, out resText);
            }
            if (string.IsNullOrEmpty(resText))
            {
                resText = "Unknow ...";
            }

            status = resText;
        }

        /// <summary>
        /// Calls SaveLogo with the BIOS file, the chosen picture and a temporary output file. On a
        /// nonzero code it shows the error, clears the path and preview, deletes the temporary file
        /// and updates Next. On success the temporary file is kept.
        /// </summary>
        private void CheckPicWithChangeLogoTool()
        {
            byte dwErrCode = 0;
            string szCurrPath = string.Empty;
            string szFilePath = string.Empty;
            string szMessageBoxTitle = string.Empty;

            GetCurrentPath(out szCurrPath);
            szFilePath = szCurrPath + FB_FLASH_BIOS_TEMP_BIN;
            ChangeLogoMgr clmInstance = new ChangeLogoMgr();
            // The cast keeps only the low eight bits of the result, so 0x105 would become 5.
            dwErrCode = (byte)clmInstance.SaveLogo(m_szBiosPath, this._txtboxPathSetting.Text, szFilePath);
            if (dwErrCode != 0)
            {
                string msgStatus = string.Empty;

                // The title has no fallback here, so it may be empty when the lookup fails.
                RetrieveText4MultiLanguage(Norrano.MultiLanguage.MessageType.Message, "Error", out szMessageBoxTitle);
                GetChangeLogoErrorCode(dwErrCode, out msgStatus);
                MetroMessageBox.Show(msgStatus, szMessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                this._txtboxPathSetting.Text = "";
                this._imageSetting.Source = null;

                if (File.Exists(szFilePath) == true)
                {
                    File.Delete(szFilePath);
                }
                DecideOnNextButtonStatus();
            }
        }

        /// <summary>
        /// OnLoad reads the whole file during EndInit, so load errors are caught here and the file
        /// is not kept open; relative paths are accepted.
        /// </summary>
        private void DisplaySourceImage()
        {
            try
            {
                System.Windows.Media.Imaging.BitmapImage bi3 = new System.Windows.Media.Imaging.BitmapImage();

                bi3.BeginInit();
                bi3.UriSource = new Uri(this._txtboxPathSetting.Text, UriKind.RelativeOrAbsolute);

                bi3.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bi3.EndInit();
                this._imageSetting.Source = bi3;
            }
            catch (Exception ex)
            {
                // Clearing the text raises TextChanged with an empty value, which only recomputes
                // Next and leaves m_szPicPath unchanged.
                this._txtboxPathSetting.Text = "";

                string szMessageBoxTitle = STR_MESSAGEBOX_TITLE;
                GetWarningString(out szMessageBoxTitle);

                MetroMessageBox.Show(ex.Message,
                                     szMessageBoxTitle,
                                     MessageBoxButton.OK,
                                     MessageBoxImage.Warning);
            }
        }
    }
}
