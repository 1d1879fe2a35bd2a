/*
 * A WPF user control shows a warning message whose secondary title is bound to a node of a
 * localized XML data provider, chosen by the frame index given to the constructor. The constructor
 * stores that index, binds the title, hides the reboot notice unless the flash manager reports
 * status 1, and disables the next button in file-update mode. A hyperlink underlines on hover and
 * opens a web page when pressed, and the back button ends the process in file-update mode. Helpers
 * turn change-logo error bytes into localized text, falling back to a fixed string.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using fblib;
using System.ServiceProcess;
using System.Resources;
using Norrano.UnifiedStatusCode;
using Norrano.PnpUtility;

namespace FlashBios.Features
{
    /// <summary>
    /// MeFlashMsgFrame.xaml 的互動邏輯
    /// </summary>
    public partial class MeFlashMsgFrame : UserControl
    {
        /// <summary>
        /// Area frame supplied through InitialWindowFrame after construction; it stays null until
        /// that call.
        /// </summary>
        private System.Windows.Controls.Frame m_frameSettingArea = null;
        /// <summary>
        /// Selected mode; it decides the binding path in LoadResource and whether the back button
        /// exits.
        /// </summary>
        private FrameIndex m_MainIndex = FrameIndex.Unknown;

        #region Constructor
        public MeFlashMsgFrame(FrameIndex mainIndex)
        {
            InitializeComponent();
            m_MainIndex = mainIndex;
            // Must come after m_MainIndex is assigned, because LoadResource reads it to pick the
            // XPath.
            LoadResource();

            if (!GetSkylakeFlag())
            {
                _txtRebootNoticeMessage.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (mainIndex == FrameIndex.UpdatefromFile)
            {
                string updatepath = string.Empty;
                string curfolder = string.Empty;
                curfolder = AppDomain.CurrentDomain.BaseDirectory;
                // In file-update mode the next button starts disabled.
                _btnNextSetting.IsEnabled = false;
            }
        }

        public void InitialWindowFrame(Frame areaFrame)
        {
            m_frameSettingArea = areaFrame;


        }
        ~MeFlashMsgFrame()
        {
        }
        #endregion Constructor

        #region HyperlinksEvent

        private void OnMouseEnter(object sender, EventArgs e)
        {
            myHyperlink.TextDecorations = TextDecorations.Underline;
        }

        private void OnMouseLeave(object sender, EventArgs e)
        {
            myHyperlink.TextDecorations = null;
        }

        /// <summary>
        /// Starts the fixed web address through Process.Start when the link is pressed.
        /// </summary>
        private void OnMouseDown(object sender, EventArgs e)
        {
            Process.Start("https://www.vendor.example/WebPage/498/470-app.html");
        }
        #endregion HyperlinksEvent

        #region Button
        private void btnNextButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnBackButton_Click(object sender, RoutedEventArgs e)
        {
            // Only file-update mode reacts, ending the whole process with exit code 0; any other
            // mode does nothing here.
            if (m_MainIndex == FrameIndex.UpdatefromFile)
            {
                System.Environment.Exit(0);
            }

        }
        #endregion Button

        /// <summary>
        /// Binds _txtSecTitle to the languageXmlDataProvider resource: server and file modes read
        /// BiosWarnMsg, FaceWizard reads MeDiffVer, and any other index sets no XPath on the
        /// binding.
        /// </summary>
        private void LoadResource()
        {
            Binding binding = new Binding();
            XmlDataProvider xmlDataProvider = (XmlDataProvider)this.FindResource("languageXmlDataProvider");
            binding.Source = xmlDataProvider;
            if (m_MainIndex == FrameIndex.UpdatefromServer || m_MainIndex == FrameIndex.UpdatefromFile)
            {
                binding.XPath = "Bios/WarnMsg/BiosWarnMsg";
            }
            else if (m_MainIndex == FrameIndex.FaceWizard)
            {
                binding.XPath = "Bios/WarnMsg/MeDiffVer";
            }
            _txtSecTitle.SetBinding(TextBlock.TextProperty, binding);

        }
        /// <summary>
        /// Yields an empty string when the key is null or whitespace, or when creating the resource
        /// reader or the lookup throws.
        /// </summary>
        private void RetrieveText4MultiLanguage(Norrano.MultiLanguage.MessageType messageType, string textNodeName, out string pDisplayText)
        {
            // 檢查傳進來的顯示訊息鍵值 textNodeName 是否為空
            if (string.IsNullOrEmpty(textNodeName) || string.IsNullOrWhiteSpace(textNodeName))
            {
                pDisplayText = string.Empty;
                return;
            }

            pDisplayText = string.Empty;
            try
            {
                Norrano.MultiLanguage.MultiLanguageResource multiLanguageResourceMF = new Norrano.MultiLanguage.MultiLanguageResource(this, "languageXmlDataProvider", "FlashBios.xml");
                multiLanguageResourceMF.GetString(messageType, textNodeName, out pDisplayText);
            }
            catch
            {
                pDisplayText = string.Empty;
            }
        }

        /// <summary>
        /// Codes 0x01 to 0x11 become message keys, and the suffix uses the decimal value, so 0x05
        /// gives "Err5" and 0x10 gives "Err16". Codes 0x03, 0x04 and 0x0A to 0x0D share "Err15".
        /// Zero, codes of 0x12 or more, or an empty lookup result give "Unknow ...".
        /// </summary>
        private void GetChangeLogoErrorCode(byte dwErrCode, out string status)
        {
            string ChangeLogoErrorNameChange = string.Empty;
            string ChangeLogoErrorName = string.Empty;

            if (dwErrCode >= 0x01 && dwErrCode < 0x12)
            {
                // 訊息描述比較相似，故只對應到 Err15
                if (dwErrCode == 0x03 || dwErrCode == 0x04 || dwErrCode == 0x0A ||
                    dwErrCode == 0x0B || dwErrCode == 0x0C || dwErrCode == 0x0D)
                {
                    ChangeLogoErrorNameChange = "ChangeLogoError/Err15";
                }
                else
                {
                    ChangeLogoErrorNameChange = "ChangeLogoError/Err" + dwErrCode.ToString();
                }
                RetrieveText4MultiLanguage(Norrano.MultiLanguage.MessageType.StatusDescribe, ChangeLogoErrorNameChange, out ChangeLogoErrorName);
            }

            if (String.IsNullOrEmpty(ChangeLogoErrorName))
            {
                ChangeLogoErrorName = "Unknow ...";
            }
            status = ChangeLogoErrorName;
        }

        /// <summary>
        /// Builds a new FlashMgr on each call and returns true only when GetExceptionStatus returns
        /// exactly 1.
        /// </summary>
        private bool GetSkylakeFlag()
        {
            bool IsIME11 = false;
            FlashMgr m_flashMgr = new FlashMgr();
            if (1 == m_flashMgr.GetExceptionStatus())
            {
                IsIME11 = true;
            }
            return IsIME11;
        }
    }
}
