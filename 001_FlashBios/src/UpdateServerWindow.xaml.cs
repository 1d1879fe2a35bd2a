/*
 * Hosts the server update wizard: its frame starts on UpdateServerFrame in no-record mode with
 * empty picture and BIOS paths, and the frame's back history is then cleared.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Interop;

using FlashBios.PageFunctions;

namespace FlashBios
{
    public partial class UpdateServerWindow : UserControl
    {
        private int m_iFrameCounter { get; set; }

        public UpdateServerWindow()
        {
            InitializeComponent();

            int iMainIndex = (int)FB_PAGE_TAG.UPDATE_SERVER_NO_RECORD_PAGE;

            UpdateServerFrame JumpPage = new UpdateServerFrame(iMainIndex, "", "");

            this._frameSettingArea.NavigationService.Navigate(JumpPage);

            ClearFrameHistory();
        }

        /// <summary>
        /// Removes back entries until RemoveBackEntry returns null, so the starting page has
        /// nothing to go back to; any exception is swallowed.
        /// </summary>
        private void ClearFrameHistory()
        {
            try
            {
                JournalEntry entry = this._frameSettingArea.NavigationService.RemoveBackEntry();
                while (entry != null)
                {
                    entry = this._frameSettingArea.NavigationService.RemoveBackEntry();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
