/*
 * Defines a small record type for tool entries and an observable list of them, plus the user
 * control that hosts the wizard. On construction the control loads the update-server wizard page
 * into its frame and then strips the frame's back history, so the first page has no way back.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Navigation;
using System.Windows;
using System.Windows.Controls;
using XmlFun = System.Windows.Markup.XmlLanguage;
using ResFun = System.Windows.Markup.XmlAttributeProperties;
using FlashBios;
using FlashBios.PageFunctions;
using fblib;
using System.Windows.Threading;
using Microsoft.Shell;
using System.Security.Cryptography;
using ctrllib;

namespace FlashBios
{
    class ToolMeta
    {
        public string Title { get; set; }
        public string MetaFile { get; set; }
        public string NormalImage { get; set; }
        public string ActiveImage { get; set; }
        public string HoverImage { get; set; }
        public bool CheckUnsavedChanges { get; set; }
    }
    /// <summary>
    /// Being an ObservableCollection, any list bound to it is notified as items are added or
    /// removed.
    /// </summary>
    class ToolMetaCollection : ObservableCollection<ToolMeta> { }

    public partial class FaceWizardWindow : UserControl
    {
        public FaceWizardWindow()
        {
            InitializeComponent();
            int iWizConfigId = (int)FB_PAGE_TAG.UPDATE_SERVER_PAGE;
            FaceWizardFrame pageOneFunction = new FaceWizardFrame(iWizConfigId, "", "");
            _frameSettingArea.NavigationService.Navigate(pageOneFunction);
            ClearFrameHistory();
        }
        /// <summary>
        /// Removes back entries one at a time until RemoveBackEntry returns null; any exception is
        /// swallowed, so a failure leaves whatever history remains.
        /// </summary>
        private void ClearFrameHistory()
        {
            try
            {
                JournalEntry journalEntry = _frameSettingArea.NavigationService.RemoveBackEntry();
                while (journalEntry != null)
                {
                    journalEntry = _frameSettingArea.NavigationService.RemoveBackEntry();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
