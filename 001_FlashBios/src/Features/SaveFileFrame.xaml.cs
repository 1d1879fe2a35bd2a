/*
 * Lets the user pick a destination folder, turns it into a path ending in "bios.bin", and on Next
 * moves the host Frame to a ProgressBarFrame carrying that path. In SaveFile mode the constructor
 * disables Back and Next and clears the text box. The folder picker then opens as soon as the page
 * loads, and it can be opened again with Browse. Editing the text box turns Next on or off.
 * InitialWindowFrame must be called before Next is clicked, because Next navigates through the
 * Frame it stores.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;

using MultiLanguage = Norrano.MultiLanguage;
using picker;

namespace FlashBios.Features
{
    /// <summary>
    /// SaveFileFrame.xaml 的互動邏輯
    /// </summary>
    public partial class SaveFileFrame : UserControl
    {
        private const string STR_MESSAGEBOX_TITLE = "@BIOS";
        private string m_szPicPath;
        private string m_szBiosPath;

        /// <summary>
        /// Set only by InitialWindowFrame; Next navigates through it and hands it on to
        /// ProgressBarFrame.
        /// </summary>
        private Frame m_frameSettingArea;    //由上層傳入的Frame反查

        /// <summary>
        /// Only FrameIndex.SaveFile makes the constructor reset the controls and makes Loaded open
        /// the picker.
        /// </summary>
        private FrameIndex m_MainIndex = FrameIndex.Unknown;

        public SaveFileFrame(FrameIndex mainIndex, string szPicPath, string szBiosPath)
        {
            this.InitializeComponent();

            m_MainIndex = mainIndex;

            m_szPicPath = szPicPath;
            m_szBiosPath = szBiosPath;

            // The picker is opened from Loaded rather than from the constructor, so it appears
            // once the page is in the visual tree.
            this.Loaded += new RoutedEventHandler(SaveFileFrame_Loaded);
            this.Unloaded += new RoutedEventHandler(SaveFileFrame_Unloaded);

            // Next stays disabled until txtboxPath_TextChanged sees a non-empty path.
            if (mainIndex == FrameIndex.SaveFile)
            {
                // 進入頁面時BackButton設為Disable
                _btnBackSetting.IsEnabled = false;
                _btnNextSetting.IsEnabled = false;

                _txtboxPathSetting.Text = "";
            }
        }

        public void InitialWindowFrame(Frame areaFrame)
        {
            m_frameSettingArea = areaFrame;
        }

        ~SaveFileFrame()
        {
        }

        private void SaveFileFrame_Loaded(object sender, EventArgs e)
        {
            if (m_MainIndex == FrameIndex.SaveFile)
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
            // IsNullOrEmpty only, so text made of spaces still enables Next.
            if (!string.IsNullOrEmpty(_txtboxPathSetting.Text))
            {
                _btnNextSetting.IsEnabled = true;
            }
            else
            {
                _btnNextSetting.IsEnabled = false;
            }
        }

        private void btnNextButton_Click(object sender, RoutedEventArgs e)
        {
            // The text box content is passed as is, so a path typed by hand is used as well as one
            // from the picker.
            ProgressBarFrame nextFrame = new ProgressBarFrame(m_MainIndex, _txtboxPathSetting.Text);
            nextFrame.InitialWindowFrame(m_frameSettingArea);
            m_frameSettingArea.NavigationService.Navigate(nextFrame);
        }

        private void btnBackButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void DisplayCustomSaveFileDialog()
        {
            pathPicker pathPicker = new pathPicker();

            try
            {
                // ShowDialog is compared with false, so only an explicit cancel returns here; a
                // null result falls through to the folder check.
                if (pathPicker.ShowDialog() == false)
                {
                    return;
                }

                if (!string.IsNullOrEmpty(pathPicker.SelectFolder))
                {
                    // For example, a chosen folder C:\Backup gives C:\Backup\bios.bin. Setting
                    // Text raises TextChanged, which enables Next.
                    _txtboxPathSetting.Text = Path.Combine(pathPicker.SelectFolder, "bios.bin");
                }
            }
            catch (Exception exc)
            {
                // Picker errors are shown to the user with a localized title instead of leaving
                // this handler.
                string szWarningTitle = string.Empty;

                GetWarningString(out szWarningTitle);

                Norrano.MetroControls.MetroMessageBox.Show(
                    exc.Message,
                    szWarningTitle,
                    MessageBoxButton.OK,
                    MessageBoxImage.Exclamation);
            }
            finally
            {
                pathPicker = null;
            }
        }

        #region ... RetrieveText4MultiLanguage
        /// <summary>
        /// Looks up textNodeName in the FlashBios.xml language resource through the named data
        /// provider. A blank name or any exception yields an empty string, so callers can fall back
        /// to a default.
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
                // Assigned before the try so the out value is empty even if GetString throws
                // before setting it.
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

        #region ... GetWarningString
        /// <summary>
        /// Uses the localized "Warning" text, or the literal "Warning" when the lookup returns
        /// nothing.
        /// </summary>
        void GetWarningString(out string szWarningTitle)
        {
            RetrieveText4MultiLanguage(MultiLanguage.MessageType.Message, "Warning", out szWarningTitle);
            if (string.IsNullOrEmpty(szWarningTitle))
            {
                szWarningTitle = @"Warning";
            }
        }
        #endregion
    }
}
