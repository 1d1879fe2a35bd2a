/*
 * User control that, when built, puts UpdateFileFrame in its frame with the UPDATE_FILE_PAGE index
 * and empty picture and file paths, so that page starts with Next disabled and opens its file
 * dialog on load. It then clears the frame's back history.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Effects;
using FlashBios.PageFunctions;

namespace FlashBios
{
    /// <summary>
    /// Interaction logic for UpdateFileWindow.xaml
    /// </summary>
    public partial class UpdateFileWindow : UserControl
    {
        public UpdateFileWindow()
        {
            InitializeComponent();

            InitFirstFrameSettings();
        }

        private void InitFirstFrameSettings()
        {
            // Empty paths mean no file is preselected, which makes UpdateFileFrame ask for one.
            int iMainIndex = (int)FB_PAGE_TAG.UPDATE_FILE_PAGE;
            string szPic = "";  
            string szBios = "";

            UpdateFileFrame fFrame = new UpdateFileFrame(iMainIndex, szPic, szBios);
            _frameSettingArea.NavigationService.Navigate(fFrame);

            // Back entries are removed one at a time until RemoveBackEntry returns null, which
            // leaves nothing to go back to; any error during this is ignored.
            ClearFrameHistory();
        }

        private void ClearFrameHistory()
        {
            try
            {
                System.Windows.Navigation.JournalEntry entry;
                entry = this._frameSettingArea.NavigationService.RemoveBackEntry();
                while (entry != null)
                {
                    entry = this._frameSettingArea.NavigationService.RemoveBackEntry();
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
