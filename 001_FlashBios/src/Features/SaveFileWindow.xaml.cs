/*
 * Hosts a SaveFileFrame page in the _frameSettingArea frame: the constructor builds the page,
 * hands it that frame, navigates to it, then strips the frame's back history.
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
    public partial class SaveFileWindow : UserControl
    {
        public SaveFileWindow()
        {
            // Must run first, because it creates _frameSettingArea, which every later step uses.
            InitializeComponent();
            SaveFileFrame test = new SaveFileFrame(FrameIndex.SaveFile, "", "");
            test.InitialWindowFrame(this._frameSettingArea);
            this._frameSettingArea.NavigationService.Navigate(test);
            ClearFrameHistory();
        }

        private void ClearFrameHistory()
        {
            try
            {
                // RemoveBackEntry returns null once no back entries remain, so the loop pops
                // entries until the journal is empty; any exception is swallowed.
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
