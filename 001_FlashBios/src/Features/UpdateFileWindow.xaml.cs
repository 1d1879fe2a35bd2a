/*
 * Hosts an UpdateFileFrame page, built with FrameIndex.UpdatefromFile and two empty strings, in
 * the _frameSettingArea frame, navigates to it, then empties that frame's back history.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.IO.Compression;
using MahApps.Metro.Controls;


using fblib;
using Norrano.Resources.EasyTune;

namespace FlashBios.Features
{
    public partial class UpdateFileWindow : UserControl
    {
        public UpdateFileWindow()
        {
            // Runs before anything else, since it creates _frameSettingArea, which the page setup
            // and navigation below rely on.
            InitializeComponent();
            UpdateFileFrame test = new UpdateFileFrame(FrameIndex.UpdatefromFile, "", "");
            test.InitialWindowFrame(this._frameSettingArea);
            this._frameSettingArea.NavigationService.Navigate(test);
            ClearFrameHistory();
        }

        private void ClearFrameHistory()
        {
            try
            {
                // Removes back entries one at a time until RemoveBackEntry returns null; any
                // exception is swallowed.
                JournalEntry e = this._frameSettingArea.NavigationService.RemoveBackEntry();
                while (e != null)
                {
                    e = this._frameSettingArea.NavigationService.RemoveBackEntry();
                }
            }
            catch (Exception)
            {
            }
        }

    }
}
