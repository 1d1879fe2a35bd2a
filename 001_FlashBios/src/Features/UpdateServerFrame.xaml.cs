/*
 * Drives a two-screen step for updating the BIOS from a server: the first screen lists servers
 * fetched through ServerInfo, and the second lists BIOS entries for the chosen server that match
 * the machine's part number. bIsFirstTime tracks which screen is shown. Next and Back switch
 * between screens, reload the list box and call DecideDisplaySecondScreenText to toggle labels and
 * rebind the subtitle. On the second screen, Next compares the installed and server versions,
 * downloads the chosen BIOS, points m_szBiosPath at the downloaded file and navigates
 * m_frameSettingArea to the next wizard frame, so InitialWindowFrame must be called before that.
 * User-facing strings come from the language XML, with English fallbacks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Controls.Primitives;
using fblib;
using picker;
using System.Data;
using FlashBios.Common;
using Norrano.MetroControls;
using Norrano.MultiLanguage;
using Norrano.Services;

namespace FlashBios.Features
{
    /// <summary>
    /// Interaction logic for UpdateServerFrame
    /// </summary>
    public partial class UpdateServerFrame : UserControl
    {
        /// <summary>
        /// Static, so the part number and model name read by GetCurrentBiosInfo are cached once and
        /// shared by every instance of this frame.
        /// </summary>
        private static string m_szPartNumber = string.Empty;
        private static string m_szModelName = string.Empty;

        private string m_szPicPath;
        private string m_szBiosPath;
        /// <summary>
        /// Version text returned by GetModelInfoEx; SameVersion compares it with the installed
        /// version before downloading.
        /// </summary>
        private string m_szWebVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Created by LoadListBoxServerData; LoadListBoxModelData and the Next handler use the same
        /// instance, so the server list must be loaded first.
        /// </summary>
        private ServerInfo m_ServerInfo;
        /// <summary>
        /// Follows the keep-password check box and is passed on to the next frame.
        /// </summary>
        private bool m_bKeepPasswordFlag;

        /// <summary>
        /// Read from the CommonFlash singleton at construction. It decides whether the ME flash
        /// flag is set and which frame follows the download.
        /// </summary>
        private SpecialCaseValue SpecialCaseMethod
        { 
            get; 
            set; 
        }

        private Frame m_frameSettingArea;

        private FrameIndex m_MainIndex = FrameIndex.Unknown;
        /// <summary>
        /// True while the server list is shown and false once the model list is shown; Next, Back,
        /// selection handling and the subtitle all branch on it.
        /// </summary>
        private bool bIsFirstTime = true; 

        /// <summary>
        /// Warning texts and titles for each model entry, keyed by the list index as a string.
        /// GetModelInfoEx fills them and ShowInternetWarnDialog reads them.
        /// </summary>
        private Dictionary<string, string> m_daWarnInfo = new Dictionary<string, string>();
        private Dictionary<string, string> m_daWarnInfoTitle = new Dictionary<string, string>();

        public UpdateServerFrame(FrameIndex mainIndex, string szPicPath, string szBiosPath)
        {
            InitializeComponent();

            m_MainIndex = mainIndex;
            m_szPicPath = szPicPath;
            m_szBiosPath = szBiosPath;
            // Default is true
            m_bKeepPasswordFlag = true;

            // Only server-update mode sets up the lists; other modes only read the special case
            // below.
            if (mainIndex == FrameIndex.UpdatefromServer)
            {
                // With no BIOS path or no selection, the frame starts on the server screen and
                // fills its list when the control loads. Otherwise it goes straight to the model
                // screen.
                if (string.IsNullOrEmpty(szBiosPath) || _listboxSelect.SelectedIndex == -1) // BIOS File may not existed in Path
                {
                    this.Loaded += new RoutedEventHandler(Window_Loaded);
                    this.Unloaded += new RoutedEventHandler(Window_Unloaded);
                    _btnBackSetting.IsEnabled = false;
                    _btnNextSetting.IsEnabled = false;
                    bIsFirstTime = true;
                }
                else
                {
                    List<string>  modelInfo;
                    string szModel = string.Empty;

                    LoadListBoxModelData(out modelInfo, out szModel);
                    _txtModelName.Text = szModel;
                    _listboxSelect.ItemsSource = modelInfo;

                    _btnBackSetting.IsEnabled = true;
                    _btnNextSetting.IsEnabled = false;
                    bIsFirstTime = false;
                }
                DecideDisplaySecondScreenText();
            }

            SpecialCaseMethod = SpecialCaseValue.SC_UNKNOWN;

            CommonFlash lowLevelFlash = CommonFlash.Instance;
            SpecialCaseMethod = lowLevelFlash.SpecialCaseValMethod;
        }

        public void InitialWindowFrame(Frame areaFrame)
        {
            m_frameSettingArea = areaFrame;
        }

        /// <summary>
        /// Fills the server list each time the control is loaded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _listboxSelect.ItemsSource = LoadListBoxServerData();
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            _listboxSelect.DataContext = null;
        }

        /// <summary>
        /// Queries the server list over FTP into a fresh ServerInfo. On a null list or a result
        /// below -1, it warns the user, disables both buttons and returns null, which leaves the
        /// list box with no items. Otherwise it returns the server names as an ArrayList for
        /// binding.
        /// </summary>
        private ArrayList LoadListBoxServerData()
        {
            if (_listboxSelect.ItemsSource != null)
            {
                _listboxSelect.DataContext = null;
            }

            List<string> servers = new List<string>();
            int result = 0;

            ArrayList serverList = new ArrayList();

            m_ServerInfo = new ServerInfo();
            m_ServerInfo.GetServerInfoFromFtp(ref servers, ref result);
            // A result of -1 or above counts as success here.
            if (servers == null || result < -1)
            {
                string szWarningTitle = string.Empty;
                string szFileNotFound = string.Empty;
                GetFileNotFoundString(out szWarningTitle, out szFileNotFound);
                MetroMessageBox.Show(szFileNotFound, szWarningTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                _btnBackSetting.IsEnabled = false;
                _btnNextSetting.IsEnabled = false;
                serverList = null;
                return serverList;
            }

            serverList.AddRange(servers);
            return serverList;
        }

        /// <summary>
        /// Connects to the server selected in the list box, then asks it for entries matching the
        /// current part number. The selection index must still refer to the server list, so callers
        /// run this before replacing ItemsSource. With no selection, it outputs an empty list and
        /// empty model text; on any failure, null and empty. On success it saves the version text
        /// in m_szWebVersion.
        /// </summary>
        private void LoadListBoxModelData(out List<string> modelVerInfo, out string szModel)
        {
            List<string> models = new List<string>();
            string text = string.Empty;
            string szPartNumber = string.Empty;
            string szCurrPartNumber = string.Empty;
            string szWarningInfo = string.Empty;

            if (_listboxSelect.ItemsSource != null)
            {
                _listboxSelect.DataContext = null;
            }

            if (_listboxSelect.SelectedIndex == -1)
            {
                modelVerInfo = models;
                szModel = text;
                return;
            }

            try
            {
                bool bResult = m_ServerInfo.ConnectServerFromFtp(_listboxSelect.SelectedIndex);
                // A failed connection sets the outputs and stops before the model lookup.
                if (!bResult)
                {
                    modelVerInfo = null;
                    szModel = string.Empty;
                    return;
                }
            }
            catch (Exception ex)
            {
                modelVerInfo = null;
                szModel = string.Empty;
                string szWarning = string.Empty;
                RetrieveText4MultiLanguage(MessageType.Warning, "Warning", out szWarning);
                if (string.IsNullOrEmpty(szWarning)) szWarning = "Warning";
                MetroMessageBox.Show(ex.Message, szWarning, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            GetCurrentBiosInfo(out szPartNumber, out szCurrPartNumber);
            // Also refills both per-entry warning dictionaries and returns the server version in
            // szWarningInfo.
            m_ServerInfo.GetModelInfoEx(szPartNumber, ref text, ref models, ref m_daWarnInfo, ref m_daWarnInfoTitle, ref szWarningInfo);
            // An empty model text counts as no match even when entries exist.
            if (models == null || string.IsNullOrEmpty(text))
            {
                string szWarningTitle = string.Empty;
                string szFileNotFound = string.Empty;
                GetFileNotFoundString(out szWarningTitle, out szFileNotFound);
                MetroMessageBox.Show(szFileNotFound, szWarningTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                // Back stays enabled so the user can return to the server list.
                _btnBackSetting.IsEnabled = true;
                _btnNextSetting.IsEnabled = false;
                modelVerInfo = null;
                szModel = string.Empty;
                return;
            }
            modelVerInfo = models;
            szModel = text;
            m_szWebVersion = szWarningInfo;
        }

        protected void chkBox_OnChecked(object sender, RoutedEventArgs e)
        {
            m_bKeepPasswordFlag = true;
        }

        protected void chkBox_OnUnchecked(object sender, RoutedEventArgs e)
        {
            m_bKeepPasswordFlag = false;
        }

        /// <summary>
        /// On the server screen, Next loads the model list and switches to the model screen. On the
        /// model screen, it compares versions, downloads the selected BIOS and moves on; there the
        /// selection index identifies the BIOS to download.
        /// </summary>
        private void btnNextButton_Click(object sender, RoutedEventArgs e)
        {
            if (bIsFirstTime)
            {
                List<string> modelVerInfo = new List<string>();
                string szModel = string.Empty;

                LoadListBoxModelData(out modelVerInfo, out szModel);
                _txtModelName.Text = szModel;
                _listboxSelect.ItemsSource = modelVerInfo;

                _btnBackSetting.IsEnabled = true;
                _btnNextSetting.IsEnabled = false;
                bIsFirstTime = false;
            }
            else
            {
                string szPartNumber = string.Empty;
                string szCurrModelName = string.Empty;
                string szInstalled_Ver = string.Empty;
                string szWarningTitle = string.Empty;
                string szSameVersion = string.Empty;

                GetCurrentBiosInfo(out szPartNumber, out szCurrModelName);

                // These four special cases need the ME flash flag set before the download.
                if (SpecialCaseMethod == SpecialCaseValue.SC_MELOCK ||
                    SpecialCaseMethod == SpecialCaseValue.SC_CAPSULE_BIOS ||
                    SpecialCaseMethod == SpecialCaseValue.SC_CAPSULE_BIOS_REALTIME_FLASH ||
                    SpecialCaseMethod == SpecialCaseValue.SC_CAPSULE_BIOS_AMD32M)
                {
                    m_ServerInfo.SetDownloadMeFlashFlag(true);
                }

                // The version is the last word of the model name. If both identifiers are empty it
                // stays empty, and SameVersion then treats the versions as the same.
                if (!string.IsNullOrEmpty(szPartNumber) || !string.IsNullOrEmpty(szCurrModelName))
                {
                    szInstalled_Ver = GetCurrentBiosVersion(szCurrModelName);
                }
                // Equal versions, or either version unknown, prompt the user about reflashing; any
                // answer but OK exits the application.
                if (SameVersion(szInstalled_Ver, m_szWebVersion))
                {
                    GetTheSameBiosVersionString(out szWarningTitle, out szSameVersion);
                    if (MetroMessageBox.Show(szSameVersion, szWarningTitle, MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
                    {
                        // Exit is queued on the dispatcher, so this handler returns first and
                        // skips the download below.
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            System.Environment.Exit(0);
                        }));
                        return;
                    }
                }

                m_ServerInfo.DownloadBiosFromInternet(szPartNumber, _listboxSelect.SelectedIndex);
                // Must run before the next frame is built, because that frame receives
                // m_szBiosPath.
                SetInternetBIOSFilePath(szPartNumber, _listboxSelect.SelectedIndex);

                // The three capsule variants go to WarnMsgFrame. Every other case, SC_MELOCK
                // included, goes to FaceWizardFrame.
                if (SpecialCaseMethod != SpecialCaseValue.SC_CAPSULE_BIOS &&
                    SpecialCaseMethod != SpecialCaseValue.SC_CAPSULE_BIOS_REALTIME_FLASH &&
                    SpecialCaseMethod != SpecialCaseValue.SC_CAPSULE_BIOS_AMD32M)
                {
                    FaceWizardFrame faceFrame = new FaceWizardFrame(m_MainIndex, m_szPicPath, m_szBiosPath);
                    faceFrame.InitialWindowFrame(m_frameSettingArea);
                    faceFrame.InitialKeepPassword(m_bKeepPasswordFlag);
                    m_frameSettingArea.NavigationService.Navigate(faceFrame);
                }
                else
                {
                    WarnMsgFrame warnFrame = new WarnMsgFrame(m_MainIndex, true, m_szPicPath, m_szBiosPath);
                    warnFrame.InitialWindowFrame(m_frameSettingArea);
                    warnFrame.InitialKeepPassword(m_bKeepPasswordFlag);
                    m_frameSettingArea.NavigationService.Navigate(warnFrame);
                }
            }
            DecideDisplaySecondScreenText();
        }

        /// <summary>
        /// Back from the model screen reloads the server list through a new ServerInfo and hides
        /// the keep-password check box. On the server screen it only refreshes the subtitle.
        /// </summary>
        private void btnBackButton_Click(object sender, RoutedEventArgs e)
        {
            if (!bIsFirstTime)
            {
                _listboxSelect.ItemsSource = LoadListBoxServerData();

                _btnBackSetting.IsEnabled = false;
                _btnNextSetting.IsEnabled = false;
                bIsFirstTime = true;

                _chkBoxKeepPassword.Visibility = Visibility.Hidden;
            }
            DecideDisplaySecondScreenText();
        }

        /// <summary>
        /// Next is enabled only while something is selected. On the model screen, a selection also
        /// shows the keep-password box and that entry's warning.
        /// </summary>
        private void listboxSelectChanged(object sender, RoutedEventArgs e)
        {
            if (_listboxSelect.SelectedIndex < 0)
            {
                _btnNextSetting.IsEnabled = false;
                return;
            }

            _btnNextSetting.IsEnabled = true;
            if (!bIsFirstTime)
            {
                _chkBoxKeepPassword.Visibility = Visibility.Visible;
                ShowInternetWarnDialog(_listboxSelect.SelectedIndex);
            }
        }

        private void AskFlashCurrentBios()
        {
            MetroMessageBox.Show("The same bios version. Are you want to flash?", "INFO", MessageBoxButton.YesNo, MessageBoxImage.Question);
        }

        /// <summary>
        /// Returns the last space-separated word. For example, "Board X 1.05" gives "1.05"; an
        /// empty or blank name gives an empty string.
        /// </summary>
        private string GetCurrentBiosVersion(string modelname)
        {
            string szBiosVer = string.Empty;
            string[] strArray = modelname.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (strArray.Length == 0)
            {
                return szBiosVer;
            }
            szBiosVer = strArray[strArray.Length - 1];
            return szBiosVer;
        }

        /// <summary>
        /// Returns true when either version is empty, and otherwise when CompareTo reports them
        /// equal, e.g. "1.05" and "1.05".
        /// </summary>
        private bool SameVersion(string Installed_Ver, string Web_Ver)
        {
            bool bSameVer = false;

            if (string.IsNullOrEmpty(Installed_Ver) || string.IsNullOrEmpty(Web_Ver))
            {
                bSameVer = true;
                return bSameVer;
            }

            if (Installed_Ver.CompareTo(Web_Ver) == 0)
            {
                bSameVer = true;
            }
            return bSameVer;
        }

        /// <summary>
        /// Passes out the CommonFlash special case and returns true when it is anything but
        /// SC_UNKNOWN.
        /// </summary>
        private bool GetSpecialCaseInfo(out SpecialCaseValue updmethod)
        {
            bool bRet = false;

            CommonFlash lowLevelFlash = CommonFlash.Instance;
            updmethod = SpecialCaseValue.SC_UNKNOWN;

            updmethod = lowLevelFlash.SpecialCaseValMethod;
            if (updmethod != SpecialCaseValue.SC_UNKNOWN)
            {
                bRet = true;
            }
            return bRet;
        }

        /// <summary>
        /// Queries FlashMgr only when the static cache lacks either value, then stores both
        /// results. The extension string is discarded.
        /// </summary>
        private void GetCurrentBiosInfo(out string szBiosPartNumber, out string szCurrModelName)
        {
            if (!string.IsNullOrEmpty(m_szPartNumber) && !string.IsNullOrEmpty(m_szModelName))
            {
                szBiosPartNumber = m_szPartNumber;
                szCurrModelName = m_szModelName;
                return;
            }

            string szPartNumber = string.Empty;
            string curModelName = string.Empty;
            string szBiosExtensionString = string.Empty;

            FlashMgr mgr = new FlashMgr();
            mgr.GetBiosInfo(out curModelName, out szPartNumber, out szBiosExtensionString);
            szBiosPartNumber = szPartNumber;
            szCurrModelName = curModelName;

            m_szPartNumber = szPartNumber;
            m_szModelName = curModelName;
        }

        private void GetCurrentPath(out string currPath)
        {
            string szTmpPath = string.Empty;
            szTmpPath = AppDomain.CurrentDomain.BaseDirectory;

            currPath = szTmpPath;
        }

        /// <summary>
        /// Builds the download path from the application base directory, the lower-cased part
        /// number and the list index. For example, part number "AB12" and index 2 give the base
        /// directory followed by "ab12.2".
        /// </summary>
        private void SetInternetBIOSFilePath(string partNumber, int iSelectIndex)
        {
            string szFilePath = string.Empty;

            string szCurrPath = string.Empty;
            GetCurrentPath(out szCurrPath);

            szFilePath = szCurrPath + partNumber.ToLower() + "." + iSelectIndex.ToString();
            m_szBiosPath = szFilePath;
        }

        private bool Is9SeriesMotherBoard()
        {
            bool bRet = false;
            FlashMgr flashMgr = new FlashMgr();
            bRet = flashMgr.GetIs9SeriesMotherBoard();
            return bRet;
        }

        /// <summary>
        /// Both dictionaries need an entry for the index, since the indexer throws otherwise. The
        /// dialog appears only when the title and the text are both non-empty.
        /// </summary>
        private void ShowInternetWarnDialog( int selectedIndex )
        {
            string szWarnTitle = m_daWarnInfoTitle[selectedIndex.ToString()];
            string szWarnInfo = m_daWarnInfo[selectedIndex.ToString()];
            if( szWarnTitle.Length != 0 && szWarnInfo.Length != 0)
            {
                MetroHighlightKeywordMessageBox.Show(szWarnInfo,
                        szWarnTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Hides the model labels on the server screen and shows them on the model screen. It binds
        /// the subtitle to the Title1 or Title2 node of the language XML resource.
        /// </summary>
        private void DecideDisplaySecondScreenText()
        {
            System.Windows.Data.Binding rigthTextBinding = new System.Windows.Data.Binding();
            System.Windows.Data.XmlDataProvider xmlProvider = (System.Windows.Data.XmlDataProvider)this.FindResource("languageXmlDataProvider");
            rigthTextBinding.Source = xmlProvider;

            if (bIsFirstTime)
            {
                _txtWarnMessage.Visibility = Visibility.Hidden;
                _txtModelNameTitle.Visibility = Visibility.Hidden;
                _txtModelName.Visibility = Visibility.Hidden;
                rigthTextBinding.XPath = "Bios/UpdateServer/Title1";
            }
            else
            {
                _txtWarnMessage.Visibility = Visibility.Visible;
                _txtModelNameTitle.Visibility = Visibility.Visible;
                _txtModelName.Visibility = Visibility.Visible;
                rigthTextBinding.XPath = "Bios/UpdateServer/Title2";
            }

            _txtSecTitle.SetBinding(TextBlock.TextProperty, rigthTextBinding);
        }
        /// <summary>
        /// Looks up a localized string. A blank node name, or any exception during the lookup,
        /// yields an empty string so that callers fall back to their defaults.
        /// </summary>
        private void RetrieveText4MultiLanguage( MessageType messageType, string textNodeName, out string pDisplayText )
        {
            if ( string.IsNullOrEmpty(textNodeName) || string.IsNullOrWhiteSpace(textNodeName) )
            {
                pDisplayText = string.Empty;
                return;
            }

            pDisplayText = string.Empty;
            try
            {
                MultiLanguageResource multiLanguageResource = new MultiLanguageResource(this, "languageXmlDataProvider", "FlashBios.xml");
                multiLanguageResource.GetString(messageType, textNodeName, out pDisplayText);
            }
            catch
            {
                pDisplayText = string.Empty;
            }
        }
        /// <summary>
        /// A result that is empty, or equals the node name ignoring case, counts as missing and is
        /// replaced with English text.
        /// </summary>
        private void GetFileNotFoundString( out string szWarningTitle, out string szFileNotFound )
        {
            RetrieveText4MultiLanguage(MessageType.Error, "UpdateServer/Warning", out szWarningTitle);
            if (string.IsNullOrEmpty(szWarningTitle) || string.Compare(szWarningTitle, "UpdateServer/Warning", true) == 0)
                szWarningTitle = "WARNING";

            RetrieveText4MultiLanguage(MessageType.Error, "UpdateServer/NotFound", out szFileNotFound);
            if (string.IsNullOrEmpty(szFileNotFound) || string.Compare(szFileNotFound, "UpdateServer/NotFound", true) == 0)
                szFileNotFound = "No match BIOS file can be found.";
        }

        /// <summary>
        /// Applies the same fallback rule as GetFileNotFoundString, here for the same-version
        /// prompt.
        /// </summary>
        private void GetTheSameBiosVersionString( out string szWarningTitle, out string szTheSameVersion )
        {
            RetrieveText4MultiLanguage(MessageType.Error, "UpdateServer/Warning", out szWarningTitle);
            if (string.IsNullOrEmpty(szWarningTitle) || string.Compare(szWarningTitle, "UpdateServer/Warning", true) == 0)
                szWarningTitle = "WARNING";

            RetrieveText4MultiLanguage(MessageType.Error, "UpdateServer/TheSame", out szTheSameVersion);
            if (string.IsNullOrEmpty(szTheSameVersion) || string.Compare(szTheSameVersion, "UpdateServer/TheSame", true) == 0)
                szTheSameVersion = "The BIOS is currently up to date. Press :\"Continue\" to force reflash the BIOS, \"Close\" to exit the program.";
        }
    }
}
