/*
 * Hosts the server update step. It builds an UpdateServerFrame in server-update mode with empty
 * paths and gives it this control's frame for later navigation. It then shows the frame and clears
 * the back history.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Norrano.Services;

namespace FlashBios.Features
{
    /// <summary>
    /// UpdateServerWindow.xaml 的互動邏輯
    /// </summary>
    public partial class UpdateServerWindow : UserControl
    {
        public UpdateServerWindow()
        {
            InitializeComponent();

            UpdateServerFrame updateServerFrame = new UpdateServerFrame(FrameIndex.UpdatefromServer, string.Empty, string.Empty);
            updateServerFrame.InitialWindowFrame(this._frameSettingArea);
            this._frameSettingArea.NavigationService.Navigate(updateServerFrame);

            ClearFrameHistory();
        }

        private void ClearFrameHistory()
        {
            try
            {
                // Removes back entries until none remain; any exception is ignored.
                System.Windows.Navigation.JournalEntry journalEntry = _frameSettingArea.NavigationService.RemoveBackEntry();
                while (journalEntry != null)
                {
                    journalEntry = _frameSettingArea.NavigationService.RemoveBackEntry();
                }
            }
            catch (System.Exception)
            {

            }
        }
    }
}
