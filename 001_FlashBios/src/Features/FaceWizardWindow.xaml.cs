/*
 * Shows a wizard page inside the control's frame area: the constructor builds the page, hands it
 * the hosting frame, navigates to it, then empties the frame's back-navigation journal.
 */
using System;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace FlashBios.Features
{
    /// <summary>
    /// FaceWizardWindow.xaml 的交互逻辑
    /// </summary>
    public partial class FaceWizardWindow : UserControl
    {
        public FaceWizardWindow()
        {
            InitializeComponent();

            FaceWizardFrame faceWizardFrame = new FaceWizardFrame(FrameIndex.FaceWizard, "", "");
            // The page receives the hosting frame before navigation.
            faceWizardFrame.InitialWindowFrame(this._frameSettingArea);
            this._frameSettingArea.NavigationService.Navigate(faceWizardFrame);
            ClearFrameHistory();
        }

        void ClearFrameHistory()
        {
            // Any exception while clearing is swallowed, so it cannot escape the constructor.
            try
            {
                JournalEntry je = this._frameSettingArea.NavigationService.RemoveBackEntry();

                // Keeps removing back entries until RemoveBackEntry returns null, meaning no
                // entries remain.
                for (; je != null; )
                    je = this._frameSettingArea.NavigationService.RemoveBackEntry();
            }
            catch (Exception)
            {
            }
        }
    }
}
