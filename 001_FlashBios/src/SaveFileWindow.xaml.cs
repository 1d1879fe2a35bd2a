/*
 * User control hosting a navigation frame that opens a SaveFileFrame in ask-reboot mode with empty
 * text arguments. Back and Next move through the frame's journal, while m_frameCounter tracks the
 * current step from 0 up to MAX_FRAME_SAVE_FILE. The back stack is cleared at construction and
 * whenever Next is pressed at step 0.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Navigation;
using FlashBios.PageFunctions;
using ctrllib;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace FlashBios
{
    /// <summary>
    /// Interaction logic for SaveFileWindow.xaml
    /// </summary>
    public partial class SaveFileWindow : UserControl
    {
        private const int MAX_FRAME_SAVE_FILE = 1;

        /// <summary>
        /// Current step index. It is changed only by the button handlers: Next increments it and
        /// Back decrements it, but Back does so only when the frame can actually go back.
        /// </summary>
        private int m_frameCounter = 0;

        public SaveFileWindow()
        {
            InitializeComponent();

            int nAskMode = (int)MessageBoxMode.MSBMF_ASK_REBOOT;
            PageFunctions.SaveFileFrame saveFile = new PageFunctions.SaveFileFrame(nAskMode, string.Empty, string.Empty);
            this._frameSettingArea.NavigationService.Navigate(saveFile);

            // Empties whatever back entries the frame's journal already holds once the first page
            // has been requested.
            ClearFrameHistory();
        }

        private void btnBackButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this._frameSettingArea.NavigationService.CanGoBack)
                {
                    this.m_frameCounter--;
                    this._frameSettingArea.NavigationService.GoBack();
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// For example, the first click clears history and moves the counter from 0 to 1; a second
        /// click returns at the cap without navigating.
        /// </summary>
        private void btnNextButton_Click(object sender, RoutedEventArgs e)
        {
            if (0 == this.m_frameCounter)
            {
                this.ClearFrameHistory();
            }

            if (this.m_frameCounter >= MAX_FRAME_SAVE_FILE)
            {
                return;
            }

            this.m_frameCounter++;

            // Forward navigation is possible only for a page that was previously left through
            // Back.
            if (this._frameSettingArea.NavigationService.CanGoForward)
            {
                this._frameSettingArea.NavigationService.GoForward();
            }
            else
            {
                switch (this.m_frameCounter)
                {
                    case 0:
                        break;

                    case 1:
                        break;
                }
            }
        }

        private void GetFrameReturn(object sender, ReturnEventArgs<string> e)
        {
            if (null != e)
            {
                string strSetting = e.Result;

                switch (this.m_frameCounter)
                {
                    case 0:
                        break;

                    case 1:
                        break;
                }

            }
        }

        #region Private Functions

        /// <summary>
        /// RemoveBackEntry returns null once the back stack is empty, which ends the loop. Any
        /// exception is swallowed, so clearing never stops the caller.
        /// </summary>
        private void ClearFrameHistory()
        {
            try
            {
                System.Windows.Navigation.JournalEntry je = this._frameSettingArea.NavigationService.RemoveBackEntry();
                while (null != je)
                {
                    je = this._frameSettingArea.NavigationService.RemoveBackEntry();
                }
            }
            catch (System.Exception)
            {

            }
        }

        #endregion
    }
}
