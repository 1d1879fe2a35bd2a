/*
 * Shows the last prompt of the flash flow and, if the user does nothing, reboots the machine on
 * its own. The constructor reads the CommonFlash singleton to pick capsule or normal texts and the
 * matching Loaded handler. On load, a one-second one-shot timer opens a MahApps progress dialog,
 * and that dialog then arms a ten-second one-shot timer which calls RebootByFlashBios. Both timers
 * fire on thread-pool threads and pass their work to the UI Dispatcher. The next button reboots at
 * once, and the back button ends the process.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using MahApps.Metro.Controls;
using MahApps.Metro;
using MahApps.Metro.Controls.Dialogs;
using fblib;
using System.Timers;

namespace FlashBios.Features
{
    /// <summary>
    /// AskRebootFrame.xaml 的互動邏輯
    /// </summary>
    public partial class AskRebootFrame : UserControl
    {
        /// <summary>
        /// Frame this prompt was opened from; only UpdatefromServer changes the normal title.
        /// </summary>
        private FrameIndex m_MainIndex = FrameIndex.Unknown;
        private SpecialCaseValue SpecialCaseMethod { get; set; }
        /// <summary>
        /// private members
        /// </summary>
        private static string m_szReboot = string.Empty;
        /// <summary>
        /// These texts are static, so every instance shares them and the last loader to run sets
        /// them for all.
        /// </summary>
        private static string m_szPleaseWait = string.Empty;
        private static string m_szReboot10Sec = string.Empty;
        /// <summary>
        /// Number printed at the end of the dialog text; it is 0 when the dialog first opens
        /// because it is only incremented after the dialog is shown.
        /// </summary>
        private int m_iCounter = 0;

        #region mathod

        public AskRebootFrame(FrameIndex mainIndex)
        {
            InitializeComponent();

            SpecialCaseMethod = SpecialCaseValue.SC_UNKNOWN;
            CommonFlash CFlash = CommonFlash.Instance;
            bool bIsCapsuleMode = CFlash.IsCapsuleBios;
            // Decides later in RebootByFlashBios whether the machine powers off or restarts.
            SpecialCaseMethod = CFlash.SpecialCaseValMethod;
            if (bIsCapsuleMode)
            {
                LoadResource4Capsule();

                // Attached in the constructor, before the control is shown, so the handler runs on
                // the first Loaded event.
                this.Loaded += new RoutedEventHandler(AskRebootFrame_Loaded_Capsule);
            }
            else
            {
                LoadResource();

                this.Loaded += new RoutedEventHandler(AskRebootFrame_Loaded);
            }
            m_MainIndex = mainIndex;
        }

        private void AskRebootFrame_Loaded(object sender, RoutedEventArgs e)
        {
            // GetSkylakeFlag returns true, so this branch runs on every load.
            if (GetSkylakeFlag())
            {
                // Once the countdown starts, the user can no longer leave through the back button;
                // the next button still reboots at once.
                _btnBackSetting.IsEnabled = false;

                gbdelay();
                if (m_MainIndex == FrameIndex.UpdatefromServer)
                {
                    // Updates from the server show no secondary title.
                    _txtSecTitle.Text = "";
                }
            }
        }

        private void AskRebootFrame_Loaded_Capsule(object sender, RoutedEventArgs e)
        {
            if (GetSkylakeFlag())
            {
                _btnBackSetting.IsEnabled = false;

                gbdelay();
                _txtSecTitle.Text = "Update";
            }
        }

        ~AskRebootFrame()
        {

        }
        #endregion

        #region UserEvent
        /// <summary>
        /// 按下立即重開
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnNextButton_Click(object sender, RoutedEventArgs e)
        {
            RebootByFlashBios();
        }

        /// <summary>
        /// 按下稍候重開
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnBackButton_Click(object sender, RoutedEventArgs e)
        {
            // When choosing Not reboot now, the application should be terminated.
            System.Diagnostics.Process.GetCurrentProcess().Kill();
         }

        /// <summary>
        /// Kills every running process whose name equals RGBFusion (case-sensitive) and returns
        /// true if it killed at least one.
        /// </summary>
        private bool CloseRgbFusionProcess()
        {
            bool bKilled = false;
            foreach (Process proc in Process.GetProcesses())
            {
                if (proc.ProcessName.CompareTo("RGBFusion") == 0)
                {
                    proc.Kill();
                    bKilled = true;
                }
            }
            return bKilled;
        }

        /// <summary>
        /// Restart by FlashBios.
        /// </summary>
        private void RebootByFlashBios()
        {
            // close rgb fusion before reboot
            CloseRgbFusionProcess();

            // In both capsule cases the machine is powered off (/s) instead of restarted (-r);
            // either way the delay is zero seconds.
            if (SpecialCaseMethod == SpecialCaseValue.SC_CAPSULE_BIOS || (SpecialCaseMethod == SpecialCaseValue.SC_CAPSULE_BIOS_AMD32M))/* Reserve for special case */
            {
                Process.Start("shutdown.exe", "/s /t 0");
            }
            else
            {
                Process.Start("shutdown.exe", "-r -t 0");
            }
        }

        #endregion
        
        #region private method

        private bool GetSkylakeFlagEx()
        {
            bool bSkylake = false;

            FlashMgr oFlashMgr = new FlashMgr();

            /* Intel Me exception(self-update) case,In this Can't Flash Bios. */
            int iExceptionCondition = oFlashMgr.GetExceptionStatus();
            if (1 == iExceptionCondition)
            {
                bSkylake = true;
            }

            return bSkylake;
        }
        private bool GetSkylakeFlag()
        {
            return true;
        }
        private void LoadResource()
        {
            /* Reboot */
            RetrieveText4MultiLanguage(Norrano.MultiLanguage.MessageType.Button, "Reboot", out m_szReboot);
            // The button text falls back only on an empty result, not on an echoed key.
            if (string.IsNullOrEmpty(m_szReboot))
            {
                m_szReboot = "Reboot";
            }

            /* Please wait */
            RetrieveText4MultiLanguage(Norrano.MultiLanguage.MessageType.Content, "AskReboot/PleaseWait", out m_szPleaseWait);
            // When a lookup returns its own key, compared case-insensitively, it is treated as a
            // miss and replaced with the English text.
            if (string.IsNullOrEmpty(m_szPleaseWait) || string.Compare(m_szPleaseWait, "AskReboot/PleaseWait", true) == 0)
            {
                m_szPleaseWait = "Please wait...";
            }

            /* Reboot 10 sec */
            RetrieveText4MultiLanguage(Norrano.MultiLanguage.MessageType.Content, "AskReboot/Reboot10Sec", out m_szReboot10Sec);
            if (string.IsNullOrEmpty(m_szReboot10Sec) || string.Compare(m_szReboot10Sec, "AskReboot/Reboot10Sec", true) == 0)
            {
                m_szReboot10Sec = "Reboot automatically after 10 second.";
            }

            MetroDialogSettings settings = new MetroDialogSettings()
            {
                AffirmativeButtonText = m_szReboot,
                ColorScheme = MetroDialogColorScheme.Accented
            };
        }
        private void LoadResource4Capsule()
        {
            m_szReboot = "Reboot";
            m_szPleaseWait = "Please wait...";
            // Capsule mode uses fixed English texts and skips the language file.
            m_szReboot10Sec = "Restart after then start updating BIOS.\n\nReboot automatically after 10 second.";
            MetroDialogSettings settings = new MetroDialogSettings()
            {
                AffirmativeButtonText = m_szReboot,
                ColorScheme = MetroDialogColorScheme.Accented
            };
        }
        private async void showMahappMessage()
        {
            string sMessage = string.Format("{0} ... {1} ", m_szReboot10Sec, m_iCounter);
            // Awaiting ShowProgressAsync returns once the dialog is open; nothing here closes it,
            // so it stays up until the reboot.
            await DialogManager.ShowProgressAsync(Window.GetWindow(this) as MetroWindow, m_szPleaseWait, sMessage);
            // AutoReset false makes the timer fire once; 10000 ms matches the ten seconds named in
            // the message.
            Timer t = new Timer()
            {
                Interval = 10000,
                AutoReset = false,
            };
            t.Elapsed += new ElapsedEventHandler(_rebootTimer_Elapsed);
            t.Start();

            m_iCounter++;
        }
        #endregion
        #region switch window
        /// <summary>
        /// GBDelay
        /// </summary>
        private void gbdelay()
        {
            // One-shot timer that fires once, 1000 ms after the control loads, and then opens the
            // dialog.
            Timer t = new Timer() {
                Interval = 1000,
                AutoReset = false,
            };

            t.Elapsed +=new ElapsedEventHandler(_delayTimer_Elapsed);
            t.Start();
        }

        private void _delayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the dialog call is
            // sent to the UI thread; Invoke blocks this thread until showMahappMessage reaches its
            // first await.
            this.Dispatcher.Invoke((Action)(() =>
            {
                showMahappMessage();
            }));
        }
        private void _rebootTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The reboot also runs on the UI thread, the same as the next button's path.
            this.Dispatcher.Invoke((Action)(() =>
            {
                this.RebootByFlashBios();
            }));
        }

        #endregion
        private void RetrieveText4MultiLanguage(Norrano.MultiLanguage.MessageType messageType, string textNodeName, out string pDisplayText)
        {
            // IsNullOrWhiteSpace already covers null and empty, so any blank name gives an empty
            // string.
            if (string.IsNullOrEmpty(textNodeName) || string.IsNullOrWhiteSpace(textNodeName))
            {
                pDisplayText = string.Empty;
                return;
            }

            pDisplayText = string.Empty;
            // Any failure loading FlashBios.xml or reading the entry gives an empty string, which
            // the callers replace with English defaults.
            try
            {
                Norrano.MultiLanguage.MultiLanguageResource objML = new Norrano.MultiLanguage.MultiLanguageResource(this, "languageXmlDataProvider", "FlashBios.xml");
                objML.GetString(messageType, textNodeName, out pDisplayText);
            }
            catch
            {
                pDisplayText = string.Empty;
            }
        }
    }
}
