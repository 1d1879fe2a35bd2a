/*
 * Page with two stages, switched by bIsFirstTime: first a list of update servers, then the model
 * versions offered by the chosen server. Next in the server stage connects through the shared
 * ServerInfo, reads the board's BIOS part number and swaps the list to versions. Next in the
 * version stage downloads the chosen BIOS, builds its local path and moves on to the wizard or
 * warning page. Back returns to the server list, and DecideDisplaySecondScreenText updates the
 * title and the extra fields after every switch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Navigation;
using fblib;

namespace FlashBios.PageFunctions
{
    /// <summary>
    /// UpdateServerFrame.xaml 的互動邏輯
    /// </summary>
    public partial class UpdateServerFrame : Page
    {

        /// <summary>
        /// Static, so the part number read from FlashMgr is cached for every instance of this page;
        /// only an empty value causes a new read.
        /// </summary>
        private static string m_szPartNumber = string.Empty;
        /// <summary>
        /// True means the server-list stage, false the model-version stage; both button handlers
        /// and DecideDisplaySecondScreenText branch on it.
        /// </summary>
        private bool bIsFirstTime = true;
        private string m_szPicPath;
        /// <summary>
        /// Replaced by GetInternetBIOSFilePath after a download, and that new path is what the next
        /// page receives.
        /// </summary>
        private string m_szBiosPath;
        private int m_iMainIndex;

        /// <summary>
        /// Created by LoadListBoxServerData; connecting, model lookup and download all use this
        /// same instance, so the server list has to be loaded before the first Next.
        /// </summary>
        private ServerInfo m_ServerInfo;

        public UpdateServerFrame(int iMainIndex, string szPicPath, string szBiosPath)
        {
            InitializeComponent();
            m_iMainIndex = iMainIndex;
            m_szPicPath = szPicPath;
            m_szBiosPath = szBiosPath;
            // Any other tag skips all of this setup: no Loaded handler is attached and the list is
            // not filled here.
            if (iMainIndex == (int)FB_PAGE_TAG.UPDATE_SERVER_NO_RECORD_PAGE)
            {
                // With no BIOS path or no selection the page starts in the server stage and leaves
                // filling the list to the Loaded handler.
                if (string.IsNullOrEmpty(szBiosPath) || _listboxSelect.SelectedIndex == -1)
                {
                    this.Loaded += new RoutedEventHandler(Window_Loaded);
                    this.Unloaded += new RoutedEventHandler(Window_Unloaded);
                    _btnBackSetting.IsEnabled = false;
                    _btnNextSetting.IsEnabled = false;
                    bIsFirstTime = true;
                }
                else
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

                DecideDisplaySecondScreenText();
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If LoadListBoxServerData returns null, ItemsSource becomes null and the list shows
            // nothing.
            _listboxSelect.ItemsSource = LoadListBoxServerData();
            // Loaded runs again when the page is navigated back to, so the server stage is set
            // again with the list.
            _btnBackSetting.IsEnabled = false;
            bIsFirstTime = true;
            DecideDisplaySecondScreenText();
        }
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            _listboxSelect.DataContext = null;
        }
        /// <summary>
        /// Builds a new ServerInfo on each call and copies its server names into an ArrayList. An
        /// index of -1 is still accepted; -2 or lower, or a null list, shows the localized warning,
        /// disables both buttons and returns null.
        /// </summary>
        private ArrayList LoadListBoxServerData()
        {
            if (_listboxSelect.ItemsSource!=null)
            {
                _listboxSelect.DataContext = null;
            }
            List<string> ListBoxServerList = new List<string>();
            int iIndex = 0;
            ArrayList alloc = new ArrayList();
            m_ServerInfo = new ServerInfo();
            m_ServerInfo.GetServerInfo(out ListBoxServerList,out iIndex);
            if (ListBoxServerList == null || iIndex <-1)
            {
                string szMessage = string.Empty;
                string szCaption = string.Empty;
                MultiLanguageResource resource = new MultiLanguageResource(this);
                resource.GetString(MessageType.Notifications, "UpdateServer/Warning", out szCaption);
                resource.GetString(MessageType.Notifications, "UpdateServer/NotFound", out szMessage);
                ctrllib.CustomMessageBox.Show(szCaption, szMessage, ctrllib.CustomMessageBoxButton.OK);
                _btnBackSetting.IsEnabled = false;
                _btnNextSetting.IsEnabled = false;
                return null;
            }
            alloc.AddRange(ListBoxServerList);
            return alloc;
        }
        /// <summary>
        /// Yields one of four results: no selection gives an empty list and empty model name; a
        /// connect that returns false gives null outputs silently; a connect that throws gives null
        /// outputs and shows the exception message; a lookup with no list or no model name shows
        /// the warning, enables Back only and gives null. Otherwise the server's versions and model
        /// name are returned.
        /// </summary>
        private void LoadListBoxModelData(out List<string> modelVerInfo, out string szModel)
        {
            List<string> ListBoxModelVerList = new List<string>();
            string szModelName=string.Empty;
            string szPN = string.Empty;
            if (_listboxSelect.ItemsSource!=null)
            {
                _listboxSelect.DataContext = null;
            }            
            if (_listboxSelect.SelectedIndex == -1)
            {
                modelVerInfo = ListBoxModelVerList;
                szModel = szModelName;
                return;
            }
            try
            {
                if (m_ServerInfo.ConnectServer(_listboxSelect.SelectedIndex) == false)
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
                ctrllib.CustomMessageBox.Show(ex.Message);
                return;
            }
            

            // The part number comes from the static cache when it is already known.
            GetBiosPartNumber(out szPN);
            m_ServerInfo.GetModelInfo(szPN,out szModelName,out ListBoxModelVerList);

            if ((ListBoxModelVerList == null) || string.IsNullOrEmpty(szModelName))
            {
                string szMessage = string.Empty;
                string szCaption = string.Empty;
                MultiLanguageResource resource = new MultiLanguageResource(this);
                resource.GetString(MessageType.Notifications, "UpdateServer/Warning", out szCaption);
                resource.GetString(MessageType.Notifications, "UpdateServer/NotFound", out szMessage);
                ctrllib.CustomMessageBox.Show(szCaption, szMessage, ctrllib.CustomMessageBoxButton.OK);
                _btnBackSetting.IsEnabled = true;
                _btnNextSetting.IsEnabled = false;
                modelVerInfo = null;
                szModel = string.Empty;
                return;            
            }

            modelVerInfo = ListBoxModelVerList;
            szModel = szModelName;
        }
        private void btnNextButton_Click(object sender, RoutedEventArgs e)
        {
            // The stage flag turns false here whatever LoadListBoxModelData returned, including
            // null.
            if(bIsFirstTime)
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
                string szBiosPartNumber = string.Empty;
                GetBiosPartNumber(out szBiosPartNumber);
                // The selected version index is used both to choose the download and as the suffix
                // of the local file name.
                m_ServerInfo.DownloadBiosFromInternet(szBiosPartNumber, _listboxSelect.SelectedIndex);
                GetInternetBIOSFilePath(szBiosPartNumber, _listboxSelect.SelectedIndex);
                // A 9-series board goes to the warning page with the skip flag set; any other
                // board returns to the wizard frame with the new BIOS path.
                if (Is9SeriesMotherBoard()== false)
                {
                    FaceWizardFrame aSettingsFrame = new FaceWizardFrame(m_iMainIndex, m_szPicPath, m_szBiosPath);
                    this.NavigationService.Navigate(aSettingsFrame);
                }
                else
                {
                    WarnMsgFrame aWarnMsgFrame = new WarnMsgFrame(m_iMainIndex, true, m_szPicPath, m_szBiosPath);
                    this.NavigationService.Navigate(aWarnMsgFrame);
                }
            }
            DecideDisplaySecondScreenText();
        }
        private void btnBackButton_Click(object sender, RoutedEventArgs e)
        {
            // Back only acts in the version stage; it reloads servers through a fresh ServerInfo
            // and leaves Next off until a server is picked.
            if(bIsFirstTime==false)
            {
                _listboxSelect.ItemsSource = LoadListBoxServerData();
                _btnBackSetting.IsEnabled = false;
                _btnNextSetting.IsEnabled = false;
                bIsFirstTime = true;
            }
            DecideDisplaySecondScreenText();
        }

        /// <summary>
        /// Next follows the selection: any index below zero means nothing is chosen and disables
        /// it.
        /// </summary>
        private void listboxSelectChanged(object sender, RoutedEventArgs e)
        {
            if (_listboxSelect.SelectedIndex < 0)
            {
                _btnNextSetting.IsEnabled = false;
            }
            else
            {
                _btnNextSetting.IsEnabled = true;
            }
        }
        private void GetBiosPartNumber(out string szBiosPartNumber)
        {
            if (!string.IsNullOrEmpty(m_szPartNumber))
            {
                szBiosPartNumber = m_szPartNumber;
                return;
            }
            var flashMgr = new FlashMgr();
            string szModel = string.Empty;

            string szPartNumber = string.Empty;
            string szVendor = string.Empty;

            flashMgr.GetBiosInfo(out szModel, out szPartNumber, out szVendor);
            szBiosPartNumber = szPartNumber;
            m_szPartNumber = szPartNumber;
        }

        /// <summary>
        /// BaseDirectory is the folder the application was loaded from.
        /// </summary>
        private void GetCurrentPath(out string currPath)
        {
            currPath = AppDomain.CurrentDomain.BaseDirectory;
        }
        /// <summary>
        /// Joins the parts with no separator added, e.g. base "C:\App\", part "AB12", index 3 gives
        /// "C:\App\ab12.3".
        /// </summary>
        private void GetInternetBIOSFilePath(string partNumber, int iSelectIndex)
        {
            string szCurrPath = string.Empty;
            GetCurrentPath(out szCurrPath);
            m_szBiosPath = szCurrPath + partNumber.ToLower() + "." + iSelectIndex.ToString();
        }

       /// <summary>
       /// Creates a new FlashMgr on every call, so each check queries it afresh.
       /// </summary>
       private bool Is9SeriesMotherBoard()
        {
            var flashMgr = new FlashMgr();
            return flashMgr.GetIs9SeriesMotherBoard();
        }

        /// <summary>
        /// Rebinds the subtitle to an XPath inside the "_xmlLanguage" XmlDataProvider resource:
        /// Title1 for the server stage, Title2 for the version stage. The warning and model-name
        /// fields are hidden in the server stage. FindResource throws if that resource key cannot
        /// be found.
        /// </summary>
        private void DecideDisplaySecondScreenText()
        {
            Binding bind = new Binding();
            XmlDataProvider xmlDataProvider = (XmlDataProvider)FindResource("_xmlLanguage");
            bind.Source = xmlDataProvider;
            if(bIsFirstTime)
            {
                _txtWarnMessage.Visibility = Visibility.Hidden;
                _txtModelNameTitle.Visibility = Visibility.Hidden;
                _txtModelName.Visibility = Visibility.Hidden;
                bind.XPath = "Bios/UpdateServer/Title1";
            }
            else
            {
                _txtWarnMessage.Visibility = Visibility.Visible;
                _txtModelNameTitle.Visibility = Visibility.Visible;
                _txtModelName.Visibility = Visibility.Visible;
                bind.XPath = "Bios/UpdateServer/Title2";
            }
            _txtSecTitle.SetBinding(TextBlock.TextProperty, bind);
        }
    }
}
