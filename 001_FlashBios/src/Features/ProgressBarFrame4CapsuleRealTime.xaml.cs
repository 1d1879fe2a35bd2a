/*
 * Runs a BIOS flash on its own STA thread while a BackgroundWorker polls the flash manager and
 * feeds a MahApps progress dialog, then picks the next page from the result. The constructor
 * starts the flash thread at once. The Loaded event shows the dialog and only then starts the
 * poller. The two threads and the UI share the static flags m_bIsFinishProcess and m_bDiffMeVer
 * and the m_FlashMgr instance. On failure, the flash thread waits briefly for the poller to exist
 * and run before cancelling it. The worker's completion handler then navigates to a reboot page or
 * an ME message page, or shows success or failure text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Text;

using Norrano.MultiLanguage;

using Microsoft.Win32;
using Norrano.Flash;
using Norrano.SoftwareInfoDef;
using Jeff.CommonLib;
using UI = Norrano.UI;
using MetroControls = Norrano.MetroControls;

using Norrano.EnvironmentControl.LowPinCount;                          //add for LPCBIOSDecode

namespace FlashBios.Features
{
    /// <summary>
    /// Interaction logic for ProgressBarFrame4CapsuleRealTime.xaml
    /// </summary>
    /// 
    public partial class ProgressBarFrame4CapsuleRealTime : UserControl
    {
        #region Members

        /// <summary>
        /// Private members
        /// </summary>
        System.ComponentModel.BackgroundWorker m_backgroundWorker;
        /// <summary>
        /// Created in InitialVariables and used from two threads at once: the flash thread calls
        /// FlashBios while the poller calls GetProgressStatus.
        /// </summary>
        fblib.FlashMgr m_FlashMgr;

        /// <summary>
        /// The thread running UpdateFromServerProc or UpdateFromFileProc; the poller reads its
        /// IsAlive to stop once the flash ends without success.
        /// </summary>
        Thread m_workerThread;

        /// <summary>
        /// These statics are shared by every instance; InitialVariables clears both paths, and the
        /// constructor resets m_bLoadDefaultFlag to false before it is passed to FlashBios.
        /// </summary>
        private static string m_szPicPath;
        private static string m_szBiosPath;
        private static bool m_bLoadDefaultFlag;

        /// <summary>
        /// Cast to uint and passed as the last FlashBios argument: UPDATE_WEB (2) for the server
        /// path, UPDATE_LOCAL (1) for the file path.
        /// </summary>
        private enum UpdateType : uint
        {
            UPDATE_LOCAL    = 0x01,
            UPDATE_WEB      = 0x02,
            UPDATE_UNKNOWN  = 0x03,
        }

        /// <summary>
        /// Changed only by UpdateFromServerProc, and only when GetSpecialCaseInfo reports a value
        /// other than SC_UNKNOWN.
        /// </summary>
        static private SpecialCaseValue m_UpdMethod { get; set; }
        static public FrameIndex m_MainIndex;
        /// <summary>
        /// Written once by the flash thread at the end of its proc, true only when neither a flash
        /// error nor an exception occurred; read by the poller, the completion handler and the Next
        /// button.
        /// </summary>
        static private bool m_bIsFinishProcess;
        static private bool m_bGo2WarnPage;
        /// <summary>
        /// Reset at the start of UpdateFromFileProc and set true there only when FlashBios returns
        /// 10; the completion handler then routes to MeFlashMsgFrame.
        /// </summary>
        static private bool m_bDiffMeVer { get; set; }

        private string m_szTitleFlashing ;
        private string m_szTitleSaving ;
        private string m_szTitleSuccess ;
        private string m_szTitleFailed ;
        private string m_szError ;
        private string m_szErrPara ;
        private string m_szInfo ;
        private string m_szFlashStatusSaving ;
        private string m_szFlashStatusReading ;
        private string m_szFlashStatusWriting ;
        private string m_szFlashStatusErasing ;
        private string m_szFlashStatusDownloading ;
        private string m_szFlashStatusVerifying ;
        private string m_szFlashStatusUnknown ;

        private Frame m_frameSettingArea;

        /// <summary>
        /// Non-null from the moment the dialog is shown until HideProgressDialog closes it;
        /// ReportOperationProgress writes progress through it.
        /// </summary>
        private MahApps.Metro.Controls.Dialogs.ProgressDialogController m_mahProgressController = null;
        #endregion

        /// <summary>
        /// Name of a system-wide mutex both flash procs hold around the flash whenever an LPC
        /// decode device was found; an empty or whitespace name skips locking.
        /// </summary>
        public string MutexName = @"ITH2RamBaseMutex";
        /// <summary>
        /// Overwritten by the flash procs with the device type that matches what LPCBIOSDecode.Find
        /// reports.
        /// </summary>
        public LPCBIOSDecodeDeviceTypes DeviceSelection = LPCBIOSDecodeDeviceTypes.IT8772;    


        public ProgressBarFrame4CapsuleRealTime(FrameIndex mainIndex, string initialValue)
        {
            InitializeComponent();

            m_bLoadDefaultFlag = false;
            // Strings load before the parameter check so m_szErrPara and m_szError are ready for
            // the error box below.
            LoadResource();

            //check parameters
            if ( ( mainIndex == FrameIndex.Unknown )
                || ( String.IsNullOrEmpty(initialValue) )
                || ( ( mainIndex != FrameIndex.UpdatefromServer ) && ( mainIndex != FrameIndex.UpdatefromFile ) )
                )
            {
                MetroControls.MetroMessageBox.Show(m_szErrPara, m_szError, MessageBoxButton.OK, MessageBoxImage.Error);
                // On bad parameters (an empty value, or an index this page has no write thread
                // for) no Loaded handler is attached and no thread starts, so this page never shows
                // the progress dialog or begins a write.
                return;
            }

            // InitialVariables clears m_szBiosPath and resets the shared flags, so it must run
            // before the path is assigned below.
            InitialVariables();

            // Loaded shows the dialog and starts the poller; Unloaded cancels only the poller, so
            // this must be wired before the page is shown.
            this.Loaded += new RoutedEventHandler(ProgressWindow_Loaded);
            this.Unloaded += new RoutedEventHandler(ProgressWindow_Unloaded);

            m_MainIndex = mainIndex;
            if( mainIndex == FrameIndex.UpdatefromServer )
            {
                m_szBiosPath = initialValue;
                m_workerThread = new Thread(UpdateFromServerProc);
            }
            else if( mainIndex == FrameIndex.UpdatefromFile )
            {
                m_szBiosPath = initialValue;
                m_workerThread = new Thread(UpdateFromFileProc);
            }

            if (mainIndex != FrameIndex.SaveFile)
            {
                SetFlashingTitleContext();
            }
            else
            {
                this._txtSecTitle.Text = m_szTitleSaving;
                this._txtWarnMessage.Visibility = Visibility.Hidden;
            }

            // The apartment state can only be set before Start; the flash starts here, before
            // Loaded, so it may fail before the poller exists.
            m_workerThread.SetApartmentState(ApartmentState.STA);
            m_workerThread.Start();
        }

        /// <summary>
        /// Must be called before the worker completes, because OnOperationCompleted navigates
        /// through this frame's NavigationService.
        /// </summary>
        public void InitialWindowFrame(Frame areaFrame)
        {
            m_frameSettingArea = areaFrame;
        }

        ~ProgressBarFrame4CapsuleRealTime()
        {
        }



        #region Event Handlers

        private void ProgressWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded already runs on the UI thread, so Invoke runs the call at once;
            // ShowProgressDialog then returns at its first await.
            this.Dispatcher.Invoke(new System.Action( ()=>
            { 
                ShowProgressDialog(sender);
            }));
        }

        private void ProgressWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            // Only sets the poller's cancel request; the flash thread keeps running to its end.
            CancelWork(sender, e);
        }

        /// <summary>
        /// Runs on the UI thread once PerformLongRunningOperation returns, and chooses the next
        /// step from the flags the flash thread left.
        /// </summary>
        void OnOperationCompleted(object sender,RunWorkerCompletedEventArgs e)         
        {
            // Clearing these lets the flash proc's null checks skip the finished worker.
            m_backgroundWorker = null;
            m_workerThread = null;

            HideProgressDialog(sender);
            if (m_bIsFinishProcess)
            {
                if ((m_MainIndex == FrameIndex.UpdatefromServer) || (m_MainIndex == FrameIndex.UpdatefromFile))
                {
                    AskRebootFrame page;

                    if (m_MainIndex == FrameIndex.UpdatefromServer)
                    { 
                        //Flash ME firmware
                        IntelMeFlash meFlash = new IntelMeFlash();
                        // The ME flash runs only when ExtractZip returns true; navigation to the
                        // reboot page follows either way.
                        if (meFlash.ExtractZip())
                        {
                            meFlash.ExecuteFlash();
                        }
                    }
                    else if ((m_bDiffMeVer == true) && (m_MainIndex == FrameIndex.UpdatefromFile))
                    {
                        //due to different me version, please utulize Q-Flash or Q-Tools to update bios.
                        string errString = "Due to different ME version, please choose 'Update from Server' or use Q-Flash to update.";
                        this.Dispatcher.BeginInvoke(new System.Action(delegate()
                        {
                            MetroControls.MetroMessageBox.Show(errString, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }));
                    }

                    //Go to ask system to reboot
                    page = new AskRebootFrame(m_MainIndex);
                    // Needs m_frameSettingArea from InitialWindowFrame.
                    m_frameSettingArea.NavigationService.Navigate(page);
                }
                else if ( ( m_MainIndex == FrameIndex.SaveFile) && ( m_bGo2WarnPage == true))
                {
                    //if logo with VGA option is selected, directly go to update BIOS frame.
                    WarnMsgFrame page = new WarnMsgFrame( FrameIndex.FaceWizard, false, m_szPicPath, m_szBiosPath);
                    page.InitialWindowFrame(m_frameSettingArea);
                    m_frameSettingArea.NavigationService.Navigate(page);
                }
                else
                {
                    //Change the messages
                    this._txtSecTitle.Text = m_szTitleSuccess;
                    this._txtWarnMessage.Visibility = Visibility.Hidden;
                    string szStringEntry = string.Empty;
                    RetrieveText4MultiLanguage(MessageType.ButtonMessage, "Close", out szStringEntry);
                    this._btnNextSetting.Content = szStringEntry;
                    this._btnNextSetting.IsEnabled = true;
                }
            }
            else
            {
                // m_bIsFinishProcess false covers flash errors, exceptions and a cancel from
                // Unloaded; only the file path's code 10 sets m_bDiffMeVer and leads to the ME
                // message page.
                if ( ( m_bDiffMeVer == true) && (m_MainIndex == FrameIndex.UpdatefromFile))
                {
                    MeFlashMsgFrame page = new MeFlashMsgFrame(m_MainIndex);
                    m_frameSettingArea.NavigationService.Navigate(page);
                }
                else
                {
                    //Change the messages
                    this._txtSecTitle.Text = m_szTitleFailed;
                    this._txtProgressStatus.Text = "";
                }
            }
        }

        void ReportOperationProgress(object sender, ProgressChangedEventArgs e)
        {
            // BackgroundWorker percentages are 0–100, while SetProgress takes 0–1: a report of 45
            // becomes 0.45.
            this.DataContext = e.ProgressPercentage;
            this._txtUpdateStatus.Text = (string)e.UserState;

            double dProgressPercentage = ((double)e.ProgressPercentage/100.0);
            string szProgressPercentage = String.Format("ProgressPercentage : {0}", dProgressPercentage);

            m_mahProgressController.SetProgress(dProgressPercentage);
            m_mahProgressController.SetMessage((string)e.UserState);
        }

        void PerformLongRunningOperation(object sender, DoWorkEventArgs e)
        {
            // Runs on a thread-pool thread; each pass reads one status snapshot and hands it to
            // the UI through ReportProgress.
            BackgroundWorker worker = sender as BackgroundWorker;

            int iCounter = 0;
            try
            {
                while (true)
                {
                    if (worker.CancellationPending)
                    {
                        break;
                    }

                    int statusIndex = 1;
                    int Percent = 0;
                    int ret = 0;
                    // The three refs are seeded with defaults and overwritten by the flash manager
                    // with the current step index, percent and result code.
                    m_FlashMgr.GetProgressStatus( ref statusIndex, ref Percent, ref ret);

                    string szStatus = string.Empty;
                    // Step index 3 gives the localized "writing" text; 0 gives an empty string.
                    GetFlashStatusText(statusIndex, out szStatus);

                    worker.ReportProgress(Percent, szStatus);
                    // The 10 ms pause keeps polling at roughly a hundred reads a second at most.
                    Thread.Sleep(10);

                    // On success the loop ends only once the flash thread has set
                    // m_bIsFinishProcess, which happens after FlashBios returns and its finally
                    // block has run. On failure the flag stays false, so the loop ends through
                    // CancelAsync from the flash thread or from Unloaded, or once the flash
                    // thread has ended.
                    if ((Percent == 100) && (statusIndex == 0) && (ret == 0) && (m_bIsFinishProcess == true))
                    {
                        break;
                    }

                    // Ends the loop if the flash thread has ended without setting the success flag
                    // and no cancel arrived.
                    if ((m_workerThread.IsAlive == false) && (m_bIsFinishProcess == false))
                    {
                        break;
                    }

                    iCounter++;
                }
            }
            catch (Exception)
            {
                // A rethrown exception ends DoWork, and the worker still raises
                // RunWorkerCompleted.
                throw;
            }

            // A closing 100% report is sent unless the loop ran exactly 100 passes.
            if ( iCounter != 100 )
            {
                worker.ReportProgress(100);
            }
        }


        void StartWork(object sender, RoutedEventArgs e)
        {
            //set background work
            m_backgroundWorker = new BackgroundWorker();
            m_backgroundWorker.WorkerSupportsCancellation = true;
            m_backgroundWorker.WorkerReportsProgress = true;
            m_backgroundWorker.DoWork += new DoWorkEventHandler(PerformLongRunningOperation);
            m_backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(ReportOperationProgress);
            m_backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnOperationCompleted);
            // Started from the UI thread, so ProgressChanged and RunWorkerCompleted are raised
            // back on it.
            m_backgroundWorker.RunWorkerAsync();
        }

        void CancelWork(object sender, RoutedEventArgs e)
        {
            if (m_backgroundWorker != null)
            {
                // CancelAsync only sets CancellationPending; the loop notices it on its next pass.
                m_backgroundWorker.CancelAsync();
            }
        }


        private void btnNextButton_Click(object sender, RoutedEventArgs e)
        {
            // The Next button closes the whole process, and only after a successful flash.
            if ( m_bIsFinishProcess == true )
            {
                Environment.Exit(0);
            }
        }

        private void btnBackButton_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Flashes the BIOS named by m_szBiosPath in web mode, holding the decode window and the
        /// named mutex for the duration, and reports the outcome only through m_bIsFinishProcess
        /// and message boxes.
        /// </summary>
        private void UpdateFromServerProc()
        {
            byte ret = 0 ;
            string szPath = string.Empty;
            string expErrTxt = string.Empty;
            string errString = string.Empty;
            bool eventFlag = false;
            Mutex LPCMutex = null;
            LPCBIOSDecodeUsages oAvailableUsages = LPCBIOSDecodeUsages.None;
            LPCBIOSDecode oLPCBIOSDecode = null;
            SpecialCaseValue capsulemethod = SpecialCaseValue.SC_UNKNOWN;

            // Refreshes m_UpdMethod from CommonFlash only when a known method is reported.
            if (GetSpecialCaseInfo(out capsulemethod))
            {
                m_UpdMethod = capsulemethod;
            }

            // Only FRWH and IT8772 give a decode object; for any other result no mutex is taken
            // and the decode window is not touched.
            LPCBIOSDecode.Find(out oAvailableUsages);
            switch (oAvailableUsages)
            {
                case LPCBIOSDecodeUsages.FRWH:
                    {
                        DeviceSelection = LPCBIOSDecodeDeviceTypes.Super;
                        oLPCBIOSDecode = LPCBIOSDecode.CreateInstance(DeviceSelection);
                        break;
                    }
                case LPCBIOSDecodeUsages.IT8772:
                    {
                        DeviceSelection = LPCBIOSDecodeDeviceTypes.IT8772;
                        oLPCBIOSDecode = LPCBIOSDecode.CreateInstance(DeviceSelection);
                        break;
                    }
                default:
                    break;
            }

            try
            {
                if ((oLPCBIOSDecode != null) && (!String.IsNullOrEmpty(MutexName)) && (!String.IsNullOrWhiteSpace(MutexName)))
                {
                    // If the mutex already existed this thread does not own it, so WaitOne blocks
                    // until the holder releases it; it is released in finally on this same thread,
                    // as mutex ownership requires.
                    LPCMutex = new Mutex(true, MutexName, out eventFlag);
                    if (!eventFlag)
                    {
                        LPCMutex.WaitOne();
                    }
                }

                if (oLPCBIOSDecode != null)
                {
                    // Enabled here and always disabled in finally, even after an exception or the
                    // early return.
                    oLPCBIOSDecode.Active(LPCBIOSDecodeAddressActionTypes.Enable);
                }

                // Blocks until the flash ends; the poller reads progress from the same manager
                // meanwhile.
                ret = m_FlashMgr.FlashBios((int)FlashMode.Flash_Update, m_szBiosPath, m_bLoadDefaultFlag,(uint) UpdateType.UPDATE_WEB);
                if (ret != 0)
                {
                    GetFlashDllErrorCode(ret, out errString);

                    //wait for m_backgroundWorker creation
                    for (int i = 0; i < 20; i++)
                    {
                        if (m_backgroundWorker != null)
                        {
                            break;
                        }
                        Thread.Sleep(100);
                    }

                    //wait for progressbar,"cancel the process when backgound is busy."
                    if (m_backgroundWorker != null)
                    {
                        for (int k = 0; k < 20; k++)
                        {
                            if (m_backgroundWorker.IsBusy)
                            {
                                break;
                            }
                            Thread.Sleep(100);
                        }
                    }

                    // This thread is not the UI thread, so the message box is queued to the
                    // dispatcher.
                    this.Dispatcher.BeginInvoke(new System.Action(delegate()
                    {
                        MetroControls.MetroMessageBox.Show(errString, m_szError, MessageBoxButton.OK, MessageBoxImage.Error);
                    }));

                    if (m_backgroundWorker != null)
                    {
                        m_backgroundWorker.CancelAsync();
                    }
                    // finally still runs and releases the lock, but the flag assignment below is
                    // skipped, so m_bIsFinishProcess stays false from InitialVariables.
                    return;
                }
            }
            catch (Exception ex)
            {
                // Any exception is turned into a message; the poller then ends when it sees the
                // thread dead without the success flag.
                expErrTxt = ex.Message;
            }
            finally
            {
                // Disables decoding before releasing the mutex, so another holder of the lock does
                // not find the window still enabled.
                if (oLPCBIOSDecode != null)
                {
                    oLPCBIOSDecode.Active(LPCBIOSDecodeAddressActionTypes.Disable);
                }

                if (LPCMutex != null)
                {
                    LPCMutex.ReleaseMutex();
                }

                // True for any text that is not empty; the second test adds nothing beyond the
                // first.
                if ((!String.IsNullOrEmpty(expErrTxt)) || (!String.IsNullOrWhiteSpace(expErrTxt)))
                {
                    this.Dispatcher.BeginInvoke(new System.Action(delegate()
                    {
                        MetroControls.MetroMessageBox.Show( expErrTxt, m_szError, MessageBoxButton.OK, MessageBoxImage.Error);
                    }));
                }
            }

            // Success needs both no flash error text and no exception text.
            if (String.IsNullOrEmpty(errString) && String.IsNullOrEmpty(expErrTxt))
            {
                m_bIsFinishProcess = true;
            }
            else
            {
                m_bIsFinishProcess = false;
            }
        }

        private void UpdateFromServerWithLogoProc()
        {
        }

        /// <summary>
        /// Same flow as UpdateFromServerProc in local mode, except that result 10 is kept apart: it
        /// sets m_bDiffMeVer and cancels the poller without a message box.
        /// </summary>
        private void UpdateFromFileProc()
        {
            byte ret = 0;
            string szPath = string.Empty;
            string expErrTxt = string.Empty;
            string errString = string.Empty;
            bool eventFlag = false;
            Mutex LPCMutex = null;
            LPCBIOSDecodeUsages oAvailableUsages = LPCBIOSDecodeUsages.None;
            LPCBIOSDecode oLPCBIOSDecode = null;

            // Cleared each run so an earlier result cannot reroute this one.
            m_bDiffMeVer = false;

            LPCBIOSDecode.Find(out oAvailableUsages);
            switch (oAvailableUsages)
            {
                case LPCBIOSDecodeUsages.FRWH:
                    {
                        DeviceSelection = LPCBIOSDecodeDeviceTypes.Super;
                        oLPCBIOSDecode = LPCBIOSDecode.CreateInstance(DeviceSelection);
                        break;
                    }
                case LPCBIOSDecodeUsages.IT8772:
                    {
                        DeviceSelection = LPCBIOSDecodeDeviceTypes.IT8772;
                        oLPCBIOSDecode = LPCBIOSDecode.CreateInstance(DeviceSelection);
                        break;
                    }
                default:
                    break;
            }

            try
            {
                if ((oLPCBIOSDecode != null) && (!String.IsNullOrEmpty(MutexName)) && (!String.IsNullOrWhiteSpace(MutexName)))
                {
                    LPCMutex = new Mutex(true, MutexName, out eventFlag);
                    if (!eventFlag)
                    {
                        LPCMutex.WaitOne();
                    }
                }

                if (oLPCBIOSDecode != null)
                {
                    oLPCBIOSDecode.Active(LPCBIOSDecodeAddressActionTypes.Enable);
                }

                ret = m_FlashMgr.FlashBios((int)FlashMode.Flash_Update, m_szBiosPath, m_bLoadDefaultFlag, (uint)UpdateType.UPDATE_LOCAL);

                if (ret != 0)
                {
                    //wait for m_backgroundWorker creation
                    for (int i = 0; i < 20; i++)
                    {
                        if (m_backgroundWorker != null)
                        {
                            break;
                        }
                        Thread.Sleep(100);
                    }

                    //wait for progressbar,"cancel the process when backgound is busy."
                    if (m_backgroundWorker != null)
                    {
                        for (int k = 0; k < 20; k++)
                        {
                            if (m_backgroundWorker.IsBusy)
                            {
                                break;
                            }
                            Thread.Sleep(100);
                        }
                    }

                    // Code 10 fills errString, so the flag below stays false, and the completion
                    // handler opens MeFlashMsgFrame instead of showing the failed title.
                    if (ret == 10)
                    {
                        errString = "Me fail!!";
                        m_bDiffMeVer = true;
                        if (m_backgroundWorker != null)
                        {
                            m_backgroundWorker.CancelAsync();
                        }
                    }
                    else
                    {
                        GetFlashDllErrorCode(ret, out errString);

                        this.Dispatcher.BeginInvoke(new System.Action(delegate()
                        {
                            MetroControls.MetroMessageBox.Show(errString, m_szError, MessageBoxButton.OK, MessageBoxImage.Error);
                        }));

                        if (m_backgroundWorker != null)
                        {
                            m_backgroundWorker.CancelAsync();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                expErrTxt = ex.Message;
            }
            finally
            {
                if (oLPCBIOSDecode != null)
                {
                    oLPCBIOSDecode.Active(LPCBIOSDecodeAddressActionTypes.Disable);
                }

                if (LPCMutex != null)
                {
                    LPCMutex.ReleaseMutex();
                }

                if ((!String.IsNullOrEmpty(expErrTxt)) || (!String.IsNullOrWhiteSpace(expErrTxt)))
                {
                    this.Dispatcher.BeginInvoke(new System.Action(delegate()
                    {
                        MetroControls.MetroMessageBox.Show(expErrTxt, m_szError, MessageBoxButton.OK, MessageBoxImage.Error);
                    }));
                }
            }

            if (String.IsNullOrEmpty(errString) && String.IsNullOrEmpty(expErrTxt))
            {
                m_bIsFinishProcess = true;
            }
            else
            {
                m_bIsFinishProcess = false;
            }
        }

        /// <summary>
        /// Copies the CommonFlash singleton's method into the out value and returns true only when
        /// it is not SC_UNKNOWN; the out value is filled either way.
        /// </summary>
        private bool GetSpecialCaseInfo(out SpecialCaseValue updmethod)
        {
            bool retFlag = false;
            CommonFlash commonflash = CommonFlash.Instance;
            updmethod = SpecialCaseValue.SC_UNKNOWN;

            updmethod = commonflash.SpecialCaseValMethod;

            if (updmethod != SpecialCaseValue.SC_UNKNOWN)
            {
                retFlag = true;
            }

            return retFlag;
        }

        /// <summary>
        /// Resets the shared static state for a new page and creates a fresh flash manager; both
        /// buttons stay disabled until the completion handler enables Next.
        /// </summary>
        private void InitialVariables()
        {
            this._btnBackSetting.IsEnabled = false;
            this._btnNextSetting.IsEnabled = false;
            m_bIsFinishProcess = false;
            m_bGo2WarnPage = false;

            m_szPicPath = string.Empty;
            m_szBiosPath = string.Empty;

            m_FlashMgr = new fblib.FlashMgr();
        }

        private void SetFlashingTitleContext()
        {
                this._txtSecTitle.Text = m_szTitleFlashing;
                this._txtWarnMessage.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Returns the application's base directory from AppDomain.CurrentDomain.BaseDirectory.
        /// </summary>
        private void GetCurrentPath(out string currPath)
        {
            string szCurrentDirectory = string.Empty;
            szCurrentDirectory = System.AppDomain.CurrentDomain.BaseDirectory;

            currPath = szCurrentDirectory;
        }

        /// <summary>
        /// Index 0 maps to an empty string, 1 to 6 to the localized step texts, and any other index
        /// to a fixed English text.
        /// </summary>
        private void GetFlashStatusText(int index, out string status)
        {
            switch (index)
            {
                case 0:
                    status = "";
                    break;
                case 1:
                    status = m_szFlashStatusSaving;
                    break;
                case 2:
                    status = m_szFlashStatusReading;
                    break;
                case 3:
                    status = m_szFlashStatusWriting;
                    break;
                case 4:
                    status = m_szFlashStatusErasing;
                    break;
                case 5:
                    status = m_szFlashStatusDownloading;
                    break;
                case 6:
                    status = m_szFlashStatusVerifying;
                    break;
                default:
                    status = "Unknow ...";
                    break;
            }
        }

        /// <summary>
        /// Only codes 1 to 9 are looked up, for example 3 gives the key "FlashDllError/Err3"; 0, 10
        /// and higher, or a missing entry, fall back to a fixed English text.
        /// </summary>
        private void GetFlashDllErrorCode(int index, out string status)
        {
            string szKeyName = string.Empty;
            string szDisplayText = string.Empty;
            if (( index >= 1 ) && (index < 10))
            {
                szKeyName =  @"FlashDllError/Err" + index.ToString();
                RetrieveText4MultiLanguage(MessageType.InfoMessage, szKeyName, out szDisplayText);
            }
            if (string.IsNullOrEmpty(szDisplayText))
            {
                szDisplayText = "Flash Bios unknow error.";
            }
            status = szDisplayText;
        }

        /// <summary>
        /// Each out field stays empty when its key is missing or the lookup throws, since
        /// RetrieveText4MultiLanguage never fails.
        /// </summary>
        private void LoadResource()
        {
            RetrieveText4MultiLanguage(MessageType.PathOfMultiLanguageKey, "ProgressBar/TitleFlashing", out m_szTitleFlashing);
            RetrieveText4MultiLanguage(MessageType.PathOfMultiLanguageKey, "ProgressBar/TitleSaving", out m_szTitleSaving);
            RetrieveText4MultiLanguage(MessageType.PathOfMultiLanguageKey, "ProgressBar/TitleSuccess", out m_szTitleSuccess);
            RetrieveText4MultiLanguage(MessageType.PathOfMultiLanguageKey, "ProgressBar/TitleFailed", out m_szTitleFailed);
            RetrieveText4MultiLanguage(MessageType.PathOfMultiLanguageKey, "ProgressBar/Info", out m_szInfo);

            RetrieveText4MultiLanguage(MessageType.PathOfMultiLanguageKey, "ProgressBar/FlashStatus/Saving", out m_szFlashStatusSaving);
            RetrieveText4MultiLanguage(MessageType.PathOfMultiLanguageKey, "ProgressBar/FlashStatus/Reading", out m_szFlashStatusReading);
            RetrieveText4MultiLanguage(MessageType.PathOfMultiLanguageKey, "ProgressBar/FlashStatus/Writing", out m_szFlashStatusWriting);
            RetrieveText4MultiLanguage(MessageType.PathOfMultiLanguageKey, "ProgressBar/FlashStatus/Erasing", out m_szFlashStatusErasing);
            RetrieveText4MultiLanguage(MessageType.PathOfMultiLanguageKey, "ProgressBar/FlashStatus/Downloading", out m_szFlashStatusDownloading);
            RetrieveText4MultiLanguage(MessageType.PathOfMultiLanguageKey, "ProgressBar/FlashStatus/Verifying", out m_szFlashStatusVerifying);
            RetrieveText4MultiLanguage(MessageType.PathOfMultiLanguageKey, "ProgressBar/FlashStatus/Unknow", out m_szFlashStatusUnknown);

            RetrieveText4MultiLanguage(MessageType.InfoMessage, "Error", out m_szError);
            RetrieveText4MultiLanguage(MessageType.InfoMessage, "ErrPara", out m_szErrPara);
        }

        /// <summary>
        /// Returns an empty string for a blank key or when the lookup throws, so callers only need
        /// an empty check.
        /// </summary>
        private void RetrieveText4MultiLanguage(MessageType messageType, string textNodeName, out string pDisplayText)
        {
            if ((string.IsNullOrEmpty(textNodeName)) || (String.IsNullOrWhiteSpace(textNodeName)))
            {
                pDisplayText = string.Empty;
                return;
            }

            pDisplayText = string.Empty;
            try
            {
                //get multi-language string from xml file
                Norrano.MultiLanguage.MultiLanguageResource theMultiLanguageResource
                    = new Norrano.MultiLanguage.MultiLanguageResource(this,"languageXmlDataProvider", @"FlashBios.xml");

                theMultiLanguageResource.GetString(messageType, textNodeName, out pDisplayText);
            }
            catch
            {
                pDisplayText = string.Empty;
                return;
            }
        }

        /// <summary>
        /// Falls back to the literal "Warning" when no localized text is found.
        /// </summary>
        private void GetWarningString(out string szWarningTitle)
        {
            RetrieveText4MultiLanguage(MessageType.InfoMessage, "Warning", out szWarningTitle);
            if (string.IsNullOrEmpty(szWarningTitle))
            {
                szWarningTitle = "Warning";
            }
        }

        /// <summary>
        /// Shows a non-cancelable progress dialog on the hosting window, then starts the poller, so
        /// ReportOperationProgress never runs before the controller is set.
        /// </summary>
        private async void ShowProgressDialog(object sender)
        {
            string szPleaseWaitTitle = string.Empty;
            RetrieveText4MultiLanguage(MessageType.PathOfMultiLanguageKey, "AskReboot/PleaseWait", out szPleaseWaitTitle);
            // Treats the key coming back unchanged (compared case-insensitively) the same as a
            // missing entry.
            if (String.IsNullOrEmpty(szPleaseWaitTitle) || (String.Compare(szPleaseWaitTitle, @"AskReboot/PleaseWait", true) == 0))
            {
                szPleaseWaitTitle = "Please wait...";
            }
            
            var mySettings = new MahApps.Metro.Controls.Dialogs.MetroDialogSettings()
            {
                ColorScheme = MahApps.Metro.Controls.Dialogs.MetroDialogColorScheme.Accented,
            };
            // The as cast gives null when the host window is not a MetroWindow.
            m_mahProgressController = await MahApps.Metro.Controls.Dialogs.DialogManager.ShowProgressAsync(Window.GetWindow(this) as MahApps.Metro.Controls.MetroWindow, szPleaseWaitTitle, "Progress message", false, mySettings);

            StartWork(sender, null);
        }

        /// <summary>
        /// Safe to call when no dialog is open; it returns early and clears the controller after
        /// closing.
        /// </summary>
        private async void HideProgressDialog(object sender)
        {
            if (m_mahProgressController == null)
            {
                return;
            }

            await m_mahProgressController.CloseAsync();
            m_mahProgressController = null;
        }

        #endregion
    }
}
