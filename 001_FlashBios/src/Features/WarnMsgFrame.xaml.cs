/*
 * Shows the warning page that comes before a BIOS flash or a boot-logo change, then moves the user
 * forward to a progress page or back to the page that led here, depending on the flow index. The
 * constructor binds the warning text for the flow and hides the reboot notice unless the platform
 * check matches. For the logo-wizard flow, when the logo is not skipped, it also builds a logo
 * image into a temporary file in the application folder; if that fails, it shows the error and
 * disables Next. The host must call InitialWindowFrame before any button is clicked, because both
 * handlers navigate through that frame. InitialKeepPassword and InitialUpdateBkBios must be called
 * before Next for their values to reach the general progress page.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using Norrano.MultiLanguage;
using System.IO;

namespace FlashBios.Features
{
    /// <summary>
    /// Interaction logic for WarnMsgFrame.xaml
    /// </summary>
    public partial class WarnMsgFrame : UserControl
    {
        private const string FB_FLASH_BIOS_TEMP_BIN = "FlashBiosTemp.bin";
        /// <summary>
        /// With any value other than FaceWizard, UpdatefromFile or UpdatefromServer, both buttons
        /// do nothing and the warning binding gets no XPath.
        /// </summary>
        private FrameIndex m_MainIndex = FrameIndex.Unknown;
        private string m_szPicPath;
        private string m_szBiosPath;
        private bool m_bSkipLogoFlag;
        private bool m_bKeepPasswordFlag;
        private bool m_bUpdateBkBiosFlag;
        /// <summary>
        /// Stays SC_UNKNOWN when the constructor returns early, so the update flows then take the
        /// general progress page.
        /// </summary>
        private SpecialCaseValue SpecialCaseMethod { get; set; }
        /// <summary>
        /// Must be set through InitialWindowFrame before either button is clicked, since every
        /// navigation goes through it.
        /// </summary>
        private Frame m_frameSettingArea;

        public WarnMsgFrame(FrameIndex mainIndex, bool bSkipLogoFlag, string szPicPath, string szBiosPath)
        {
            InitializeComponent();

            this.m_MainIndex = mainIndex;
            this.m_szPicPath = szPicPath;
            this.m_szBiosPath = szBiosPath;
            this.m_bSkipLogoFlag = bSkipLogoFlag;
            // These defaults are passed on only to the general ProgressBarFrame, never to the
            // capsule pages.
            this.m_bKeepPasswordFlag = true;
            this.m_bUpdateBkBiosFlag = false;
            this.LoadResource();

            // The reboot notice stays visible only when GetSkylakeFlag matches the platform.
            if (GetSkylakeFlag() == false)
            {
                _txtRebootNoticeMessage.Visibility = Visibility.Hidden;
            }

            // The logo image is built here, before the user confirms, so that a bad picture or
            // BIOS file can block Next on this page.
            if (mainIndex == FrameIndex.FaceWizard && bSkipLogoFlag == false)
            {
                byte bRetCode = 0;
                string szTempBiosFilePath = string.Empty;
                szTempBiosFilePath = AppDomain.CurrentDomain.BaseDirectory + FB_FLASH_BIOS_TEMP_BIN;

                // A missing BIOS file returns with no message, leaves Next enabled and skips the
                // special-case lookup below.
                if (File.Exists(szBiosPath) == false)
                {
                    return;
                }

                // SaveLogo is given the BIOS file, the picture and the temporary output path; any
                // result other than SaveLogo_Ok counts as failure.
                bRetCode = (new fblib.ChangeLogoMgr()).SaveLogo(szBiosPath, szPicPath, szTempBiosFilePath);

                if (bRetCode != (byte)ChangeLogoRetCode.SaveLogo_Ok)
                {
                    string szErrorMsg = string.Empty;

                    GetChangeLogoErrorCode(bRetCode, out szErrorMsg);

                    _txtWarnMessage.Visibility = Visibility.Hidden;
                    _txtRebootNoticeMessage.Visibility = Visibility.Hidden;
                    _txtUpdateRiskMessage.Text = szErrorMsg;
                    // Only Next is disabled, so Back still returns to the logo wizard with the
                    // same BIOS path.
                    _btnNextSetting.IsEnabled = false;

                    // Deletes the partial output image. The input at szBiosPath is the path Back
                    // hands to FaceWizardFrame, so it stays.
                    if (File.Exists(szTempBiosFilePath))
                    {
                        File.Delete(szTempBiosFilePath);
                    }

                    return;
                }
            }

            #region Get special case for AMD E|A|C platform...

            // Reset first, then replaced by the value held on the shared CommonFlash instance.
            this.SpecialCaseMethod = SpecialCaseValue.SC_UNKNOWN;

            CommonFlash cf = CommonFlash.Instance;

            this.SpecialCaseMethod = cf.SpecialCaseValMethod;
            #endregion
        }

        public void InitialWindowFrame(Frame areaFrame)
        {
            this.m_frameSettingArea = areaFrame;
        }

        public void InitialKeepPassword(Boolean bkeepPwFlag)
        {
            this.m_bKeepPasswordFlag = bkeepPwFlag;
        }

        public void InitialUpdateBkBios(Boolean bUpdateBkBiosFlag)
        {
            this.m_bUpdateBkBiosFlag = bUpdateBkBiosFlag;
        }

        #region Dtor area

        ~WarnMsgFrame()
        {
        }

        #endregion

        #region Button Click area

        /// <summary>
        /// Next builds the progress page for the current flow. The logo wizard passes only the
        /// picture path, while the update flows pick a page based on the skip flag and the special
        /// case.
        /// </summary>
        private void btnNextButton_Click(object sender, RoutedEventArgs e)
        {
            switch (this.m_MainIndex)
            {
                case FrameIndex.FaceWizard:
                    ProgressBarFrame pBarFrame = new ProgressBarFrame(this.m_MainIndex, this.m_bSkipLogoFlag, this.m_szPicPath);
                    pBarFrame.InitialWindowFrame(this.m_frameSettingArea);
                    m_frameSettingArea.NavigationService.Navigate(pBarFrame);
                    break;
                case FrameIndex.UpdatefromFile:
                case FrameIndex.UpdatefromServer:

                    // With the logo skipped, only the BIOS path is passed on, and the capsule
                    // special cases get their own progress page.
                    if (this.m_bSkipLogoFlag == true)
                    {
                        // The plain capsule cases and the real-time capsule case all open the same
                        // page type. None of them receives the keep-password or backup-BIOS flags.
                        if (SpecialCaseMethod == SpecialCaseValue.SC_CAPSULE_BIOS ||
                            SpecialCaseMethod == SpecialCaseValue.SC_CAPSULE_BIOS_AMD32M)
                        {
                            ProgressBarFrame4CapsuleRealTime pRealTimeFrame = new ProgressBarFrame4CapsuleRealTime(this.m_MainIndex, this.m_szBiosPath);
                            pRealTimeFrame.InitialWindowFrame(this.m_frameSettingArea);
                            m_frameSettingArea.NavigationService.Navigate(pRealTimeFrame);
                        }
                        else if (SpecialCaseMethod == SpecialCaseValue.SC_CAPSULE_BIOS_REALTIME_FLASH)
                        {
                            ProgressBarFrame4CapsuleRealTime pRealTimeFrame = new ProgressBarFrame4CapsuleRealTime(this.m_MainIndex, this.m_szBiosPath);
                            pRealTimeFrame.InitialWindowFrame(this.m_frameSettingArea);
                            m_frameSettingArea.NavigationService.Navigate(pRealTimeFrame);
                        }
                        else
                        {
                            ProgressBarFrame pGeneralFrame = new ProgressBarFrame(this.m_MainIndex, this.m_szBiosPath);
                            pGeneralFrame.InitialWindowFrame(this.m_frameSettingArea);
                            pGeneralFrame.InitialKeepPassword(this.m_bKeepPasswordFlag);
                            pGeneralFrame.InitialUpdateBkBios(this.m_bUpdateBkBiosFlag);
                            m_frameSettingArea.NavigationService.Navigate(pGeneralFrame);
                        }
                    }
                    else
                    {
                        // When the logo is not skipped, the update flows pass both the picture
                        // path and the BIOS path to the general page.
                        ProgressBarFrame pGeneralFrame = new ProgressBarFrame(this.m_MainIndex, this.m_szPicPath, this.m_szBiosPath);
                        pGeneralFrame.InitialWindowFrame(this.m_frameSettingArea);
                        pGeneralFrame.InitialKeepPassword(this.m_bKeepPasswordFlag);
                        pGeneralFrame.InitialUpdateBkBios(this.m_bUpdateBkBiosFlag);
                        m_frameSettingArea.NavigationService.Navigate(pGeneralFrame);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Back rebuilds the earlier page rather than going back in history. The logo wizard gets
        /// an empty picture path, the server page gets an empty BIOS path, and the file page keeps
        /// both.
        /// </summary>
        private void btnBackButton_Click(object sender, RoutedEventArgs e)
        {
            switch (this.m_MainIndex)
            {
                case FrameIndex.FaceWizard:
                    FaceWizardFrame fwFrame = new FaceWizardFrame(this.m_MainIndex, "", this.m_szBiosPath);
                    fwFrame.InitialWindowFrame(this.m_frameSettingArea);
                    m_frameSettingArea.NavigationService.Navigate(fwFrame);
                    break;
                case FrameIndex.UpdatefromFile:
                    UpdateFileFrame ufFrame = new UpdateFileFrame(this.m_MainIndex, this.m_szPicPath, this.m_szBiosPath);
                    ufFrame.InitialWindowFrame(this.m_frameSettingArea);
                    m_frameSettingArea.NavigationService.Navigate(ufFrame);
                    break;
                case FrameIndex.UpdatefromServer:
                    UpdateServerFrame usFrame = new UpdateServerFrame(this.m_MainIndex, this.m_szPicPath, "");
                    usFrame.InitialWindowFrame(this.m_frameSettingArea);
                    m_frameSettingArea.NavigationService.Navigate(usFrame);
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region UI multi-language

        /// <summary>
        /// Binds the warning TextBlock to the shared language XML provider, using a node chosen by
        /// flow.
        /// </summary>
        private void LoadResource()
        {
            System.Windows.Data.Binding binding = new System.Windows.Data.Binding();
            System.Windows.Data.XmlDataProvider xmlDataProvider =
                (System.Windows.Data.XmlDataProvider)this.FindResource("languageXmlDataProvider");
            binding.Source = xmlDataProvider;

            if (this.m_MainIndex == FrameIndex.UpdatefromServer || this.m_MainIndex == FrameIndex.UpdatefromFile)
            {
                binding.XPath = "Bios/WarnMsg/BiosWarnMsg";
            }
            else if (this.m_MainIndex == FrameIndex.FaceWizard)
            {
                binding.XPath = "Bios/WarnMsg/LogoWarnMsg";
            }

            _txtWarnMessage.SetBinding(TextBlock.TextProperty, binding);
        }

        /// <summary>
        /// Returns an empty string for a blank node name or on any exception from the lookup, so
        /// callers only need to check for empty.
        /// </summary>
        private void RetrieveText4MultiLanguage(Norrano.MultiLanguage.MessageType messageType, string textNodeName, out string pDisplayText)
        {
            if (string.IsNullOrEmpty(textNodeName) || string.IsNullOrWhiteSpace(textNodeName))
            {
                // If the node name is invalid, then the output display text is empty.
                pDisplayText = string.Empty;
                return;
            }

            pDisplayText = string.Empty;

            try
            {
                // Get the specified text from XML.
                Norrano.MultiLanguage.MultiLanguageResource textGetter
                    = new Norrano.MultiLanguage.MultiLanguageResource(this, "languageXmlDataProvider", "FlashBios.xml");
                textGetter.GetString((MessageType)messageType, textNodeName, out pDisplayText);
            }
            catch
            {
                // If some error occurred, then the output display text is empty.
                pDisplayText = string.Empty;
            }
        }

        #endregion

        #region Change Logo Test...
        /// <summary>
        /// Only codes from LogoPicError up to, but not including, BiosSizeNotEqualError are looked
        /// up. The six picture-format errors share one message node.
        /// </summary>
        private void GetChangeLogoErrorCode(byte dwErrCode, out string status)
        {
            string szErrNode = string.Empty;
            string szErrMsg = string.Empty;

            if (dwErrCode >= (byte)ChangeLogoRetCode.LogoPicError &&
                dwErrCode < (byte)ChangeLogoRetCode.BiosSizeNotEqualError)
            {
                if (dwErrCode == (byte)ChangeLogoRetCode.LogoPicReadError ||
                    dwErrCode == (byte)ChangeLogoRetCode.LogoPicErrorWidth ||
                    dwErrCode == (byte)ChangeLogoRetCode.LogoPicErrorInfo ||
                    dwErrCode == (byte)ChangeLogoRetCode.LogoPicErrorbpp ||
                    dwErrCode == (byte)ChangeLogoRetCode.LogoPicErrorFormat ||
                    dwErrCode == (byte)ChangeLogoRetCode.LogoPicErrorLen)
                {
                    szErrNode = "ChangeLogoError/" + "Err15";
                }
                else
                {
                    // Other codes in range use their decimal value; for example, code 20 would
                    // give the node "ChangeLogoError/Err20".
                    szErrNode = "ChangeLogoError/" + "Err" + ((int)dwErrCode).ToString();
                }

                RetrieveText4MultiLanguage(MessageType.ContentText, szErrNode, out szErrMsg);
            }

            // A code outside the range, or a node with no text, falls back to a fixed placeholder,
            // so the caller always gets a non-empty message.
            if (string.IsNullOrEmpty(szErrMsg))
            {
                szErrMsg = "Unknow ...";
            }

            status = szErrMsg;

            return;
        }
        #endregion

        #region Get Region Flag,needed to Exit windows to enable HSIO...
        /// <summary>
        /// Returns true only when the platform byte from FlashMgr.GetExceptionStatus equals
        /// PlatformType.Pch_Lbg_B_1.
        /// </summary>
        private bool GetSkylakeFlag()
        {
            bool bRetision100 = false;
            byte platform_type = new fblib.FlashMgr().GetExceptionStatus();
            if (platform_type == (byte)PlatformType.Pch_Lbg_B_1)
            {
                bRetision100 = true;
            }

            return bRetision100;
        }

        #endregion

    }
}
