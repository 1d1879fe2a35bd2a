/*
 * Confirmation page shown before flashing, whose behaviour depends on the page tag and skip flag
 * it receives. The constructor binds the localized warning text; for the update-server tag without
 * the skip flag and an existing BIOS file, it writes the chosen picture into the BIOS image
 * through ChangeLogoMgr. On a nonzero result it shows the localized error, disables Next and
 * deletes the file. Next opens the progress page using the constructor overload that fits the tag
 * and flag, and Back rebuilds the page the tag came from.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Navigation;
using System.IO;
using fblib;

namespace FlashBios.PageFunctions
{
    /// <summary>
    /// WarnMsgFrame.xaml 的互動邏輯
    /// </summary>
    public partial class WarnMsgFrame : PageFunction<string>
    {
        private string m_szPicPath = null;
        private string m_szBiosPath = null;
        /// <summary>
        /// When true the logo step is skipped; for the file and no-record tags Next then passes
        /// only the BIOS path onward.
        /// </summary>
        private bool m_bSkipFlag = false;
        private int m_iMainIndex;

        public WarnMsgFrame(int iMainIndex, bool bSkipFlag, string szPicPath, string szBiosPath)
        {
            InitializeComponent();
            m_iMainIndex = iMainIndex;
            m_szPicPath = szPicPath;
            m_szBiosPath = szBiosPath;
            m_bSkipFlag = bSkipFlag;
            // Runs before the logo step, so an error text assigned to the same TextBlock
            // afterwards replaces this binding.
            LoadResource();
            if (iMainIndex == (int)FB_PAGE_TAG.UPDATE_SERVER_PAGE && !bSkipFlag)
            {

                // LOGO Warning Message .
                byte byteErrorCode = 0;

                // Without the file the default warning and the Next button stay as they are.
                if (!File.Exists(m_szBiosPath))
                {
                    return;
                }

                ChangeLogoMgr ClMgr = new ChangeLogoMgr();

                // The same BIOS path is passed as both the first and third argument; the result is
                // narrowed to a byte before being checked.
                byteErrorCode = (byte)ClMgr.SaveLogo(szBiosPath, m_szPicPath, m_szBiosPath);
                if (byteErrorCode != 0)
                {
                    string szStatus = string.Empty;
                    GetChangeLogoErrorCode(byteErrorCode, out szStatus);
                    _txtWarnMessage.Text = szStatus;
                    _btnNextSetting.IsEnabled = false;

                    // Removes the downloaded image after a failed logo change so it is not reused.
                    if (File.Exists(m_szBiosPath))
                    {
                        // Delete caching file
                        File.Delete(m_szBiosPath);
                    }

                    return;
                }

            }

        }

        ~WarnMsgFrame()
        {
        }


        private void btnNextButton_Click(object sender, RoutedEventArgs e)
        {
            // Tags other than these three leave Next with nothing to do.
            if (m_iMainIndex == (int)FB_PAGE_TAG.UPDATE_SERVER_PAGE)
            {
                ProgressBarFrame aProgressBarFrame = new ProgressBarFrame(m_iMainIndex, m_bSkipFlag, m_szPicPath);
                this.NavigationService.Navigate(aProgressBarFrame);
            }
            else if ((m_iMainIndex == (int)FB_PAGE_TAG.UPDATE_FILE_PAGE) || (m_iMainIndex == (int)FB_PAGE_TAG.UPDATE_SERVER_NO_RECORD_PAGE))
            {
                if (m_bSkipFlag == true)
                {
                    ProgressBarFrame aProgressBarFrame = new ProgressBarFrame(m_iMainIndex, m_szBiosPath);
                    this.NavigationService.Navigate(aProgressBarFrame);
                }
                else
                {
                    ProgressBarFrame aProgressBarFrame = new ProgressBarFrame(m_iMainIndex, m_szPicPath, m_szBiosPath);
                    this.NavigationService.Navigate(aProgressBarFrame);
                }

            }

        }
        private void btnBackButton_Click(object sender, RoutedEventArgs e)
        {
            // The server-page tag goes back to the wizard with an empty picture path, and the
            // no-record tag goes back with an empty BIOS path, which restarts that page in its
            // server stage.
            if (m_iMainIndex == (int)FB_PAGE_TAG.UPDATE_SERVER_PAGE)
            {
                FaceWizardFrame aSettingsFrame = new FaceWizardFrame(m_iMainIndex, "", m_szBiosPath);
                this.NavigationService.Navigate(aSettingsFrame);
            }
            else if (m_iMainIndex == (int)FB_PAGE_TAG.UPDATE_FILE_PAGE)
            {
                UpdateFileFrame aUpdateFile = new UpdateFileFrame(m_iMainIndex, m_szPicPath, m_szBiosPath);
                this.NavigationService.Navigate(aUpdateFile);
            }
            else if (m_iMainIndex == (int)FB_PAGE_TAG.UPDATE_SERVER_NO_RECORD_PAGE)
            {
                UpdateServerFrame aUpdateFile = new UpdateServerFrame(m_iMainIndex, m_szPicPath, "");
                this.NavigationService.Navigate(aUpdateFile);
            }
        }

        /// <summary>
        /// XPath follows the tag: BiosWarnMsg for the file and no-record tags, LogoWarnMsg for the
        /// server tag; any other tag leaves it unset.
        /// </summary>
        private void LoadResource()
        {
            Binding bind = new Binding();
            XmlDataProvider xmlDataProvider = (XmlDataProvider)FindResource("_xmlLanguage");
            bind.Source = xmlDataProvider;
            if ((m_iMainIndex == (int)FB_PAGE_TAG.UPDATE_SERVER_NO_RECORD_PAGE) || (m_iMainIndex == (int)FB_PAGE_TAG.UPDATE_FILE_PAGE))
            {
                bind.XPath = "Bios/WarnMsg/BiosWarnMsg";
            }
            else if (m_iMainIndex == (int)FB_PAGE_TAG.UPDATE_SERVER_PAGE)
            {
                bind.XPath = "Bios/WarnMsg/LogoWarnMsg";
            }
            _txtWarnMessage.SetBinding(TextBlock.TextProperty, bind);
        }
        /// <summary>
        /// Only codes from I_CL_ERR_NO_CHANGE up to, but not including, I_CL_ERR_MAX are looked up.
        /// Six file- and image-related codes share the key "ChangeLogoError/Err15"; others form the
        /// key from the decimal code, e.g. 7 gives "ChangeLogoError/Err7". An out-of-range code or
        /// an empty lookup result falls back to "Unknow ...".
        /// </summary>
        private void GetChangeLogoErrorCode(byte dwErrCode, out string status)
        {
            string szErrorCode = string.Empty;
            string szMessage = string.Empty;

            MultiLanguageResource resource = new MultiLanguageResource(this);

            if (dwErrCode >= (byte)ChangeLogoMgr.ChangeLogoInternalErr.I_CL_ERR_NO_CHANGE && dwErrCode < (byte)ChangeLogoMgr.ChangeLogoInternalErr.I_CL_ERR_MAX)
            {                
                if (dwErrCode == (byte)ChangeLogoMgr.ChangeLogoInternalErr.I_CL_ERR_INVALID_PFAT || dwErrCode == (byte)ChangeLogoMgr.ChangeLogoInternalErr.I_CL_ERR_INVALID_LOGO || dwErrCode == (byte)ChangeLogoMgr.ChangeLogoInternalErr.I_CL_ERR_README_FILE || dwErrCode == (byte)ChangeLogoMgr.ChangeLogoInternalErr.I_CL_ERR_INSTL_FILE || dwErrCode == (byte)ChangeLogoMgr.ChangeLogoInternalErr.I_CL_ERR_CFG_FILE || dwErrCode == (byte)ChangeLogoMgr.ChangeLogoInternalErr.I_CL_ERR_CTD_FILE)
                    szErrorCode = "ChangeLogoError/Err15";
                else
                    szErrorCode = "ChangeLogoError/Err" + dwErrCode.ToString();                
                
                resource.GetString(MessageType.Errors, szErrorCode, out szMessage);
            }

            if (string.IsNullOrEmpty(szMessage))
                szMessage = "Unknow ...";

            status = szMessage;
        }
    }
}
