/*
 * Runs one BIOS save, flash or logo job on an STA thread that the chosen constructor starts at
 * once, while a BackgroundWorker polls FlashMgr and feeds a MahApps progress dialog. Loaded opens
 * the dialog, and only then is the poller started. The job and the poller coordinate through the
 * static m_bIsFinishProcess flag, the thread's IsAlive state and the CancelAsync calls the job
 * makes when it fails. OnOperationCompleted then closes the dialog, and either navigates the frame
 * given to InitialWindowFrame or shows a result title, before deleting temp images. When a decoder
 * is found, each job holds a named mutex and the Port70 decoder setting around its hardware
 * access.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
 // Add this for BackgroundWorker
using System.ComponentModel;
using System.Threading;
using Norrano;
using Norrano.EnvironmentControl.LowPinCount;
using Norrano.MultiLanguage;
using Norrano.MetroControls;
using Norrano.Xml;
using fblib;
using System.Text;
using System.Collections.Generic;
using System.IO;
using picker;



namespace FlashBios.Features
{
    public partial class ProgressBarFrame : UserControl
    {
        /// <summary>
        /// Image file name in the application base directory. The logo-based update, face wizard
        /// upload and face wizard backup procs read or write it. DeleteBiosTempFile removes it
        /// after every completion except a SaveFile run that continues to the warning page.
        /// </summary>
        private const string FB_FLASH_BIOS_TEMP_BIN = "FlashBiosTemp.bin";
        /// <summary>
        /// Target of the SaveFile run that the face wizard constructor starts. A completed run
        /// hands this path to WarnMsgFrame; in every other case DeleteBiosTempFile removes the
        /// file.
        /// </summary>
        private const string FB_CURR_BIOS_BIN = "CurrBios.bin";
        /// <summary>
        /// Extension-less base name for the extracted logo. FaceWizardBackupProc first deletes a
        /// file of exactly this name, and afterwards looks for TempBiosLogo.* in the same folder
        /// and expects exactly one match.
        /// </summary>
        private const string FB_TEMP_BIOS_LOGO = "TempBiosLogo";

        private const string STR_MESSAGEBOX_TITLE = "@BIOS";

        /// <summary>
        /// GetBiosRuleVersion reads this from the process working directory, not from the
        /// application base directory that the temp image names use.
        /// </summary>
        private const string FB_BIOS_RULE_XML = "BiosRule.xml";

        /// <summary>
        /// StartWork creates this only after the progress dialog is shown, and OnOperationCompleted
        /// sets it back to null. A work proc that fails early can therefore find it null, which is
        /// why the procs wait for it before calling CancelAsync.
        /// </summary>
        private BackgroundWorker m_backgroundWorker;
        /// <summary>
        /// InitialVariables replaces this with a new instance. The work thread calls its save and
        /// flash methods, while the poller calls GetProgressStatus on the same instance from the
        /// worker's own thread.
        /// </summary>
        private FlashMgr m_FlashMgr;
        /// <summary>
        /// Thread running the chosen work proc. The poller reads IsAlive on it to notice a proc
        /// that ended without success, and OnOperationCompleted drops the reference.
        /// </summary>
        private Thread m_workerThread;
        /// <summary>
        /// These fields are static, so every ProgressBarFrame shares them. InitialVariables resets
        /// only some of them. The others keep whatever the previous frame left.
        /// </summary>
        private static string m_szPicPath;
        /// <summary>
        /// Path of the image the procs flash or save. For UpdatefromServer, DeleteBiosTempFile also
        /// deletes this file once the run completes.
        /// </summary>
        private static string m_szBiosPath;
        /// <summary>
        /// Special case method that the server and logo-based update procs read from CommonFlash.
        /// Only a value other than SC_UNKNOWN replaces it. After a successful server update,
        /// OnOperationCompleted checks it for SC_MELOCK.
        /// </summary>
        private static SpecialCaseValue m_UpdMethod { get; set; }
        /// <summary>
        /// AskSaveCurrentBios sets this, and it is cleared again when no folder is picked.
        /// SaveCurrentBiosProc backs up the current BIOS to m_szSaveCurrentBiosPath only while it
        /// is true.
        /// </summary>
        private static bool m_bSaveCurrentBiosFlag;
        private static string m_szSaveCurrentBiosPath;
        /// <summary>
        /// Passed as the load-default argument of every FlashBios call. Each constructor sets it
        /// false, and InitialKeepPassword may change it afterwards.
        /// </summary>
        private static bool m_bLoadDefaultFlag;
        /// <summary>
        /// Neither the constructors nor InitialVariables reset this, so it keeps the last value
        /// given to InitialUpdateBkBios. The update procs pass it to SetBiosConditionFlag as 1 or
        /// 0.
        /// </summary>
        private static bool m_bUpdateBkBiosFlag;
        /// <summary>
        /// Set when FlashBios returns 10. On a failed UpdatefromFile run it makes
        /// OnOperationCompleted navigate to MeFlashMsgFrame instead of showing the failed title.
        /// </summary>
        private static bool m_bDiffMeVer { get; set; }
        /// <summary>
        /// Operation this frame runs; OnOperationCompleted and DeleteBiosTempFile both branch on
        /// it.
        /// </summary>
        public static FrameIndex m_MainIndex;
        /// <summary>
        /// Success flag. InitialVariables sets it false, and the work proc writes it only when it
        /// reaches its own end. The poller, OnOperationCompleted and the Next button all read it,
        /// so a proc that returns early leaves it false.
        /// </summary>
        private static bool m_bIsFinishProcess;
        /// <summary>
        /// True only for the SaveFile run of the face wizard constructor. It sends a successful run
        /// to WarnMsgFrame and keeps CurrBios.bin from being deleted.
        /// </summary>
        private static bool m_bGo2WarnPage;

        /// <summary>
        /// Name of the mutex each work proc takes when a decoder exists. Because the mutex is
        /// named, another thread or process opening the same name blocks until the holder releases
        /// it.
        /// </summary>
        public string MutexName = "ITH2RamBaseMutex";
        /// <summary>
        /// Kept when LPCBIOSDecode.Find reports neither Buffered nor Unbuffered; in that case the
        /// procs create no decoder and take no mutex. Otherwise each proc overwrites it with PCH
        /// for Buffered and LPC for Unbuffered.
        /// </summary>
        public LPCBIOSDecodeDeviceTypes DeviceSelection = LPCBIOSDecodeDeviceTypes.LPCBIOSDecodeDeviceTypeLPC;

        /// <summary>
        /// Localized texts that LoadResource fills at the start of each constructor. A lookup that
        /// throws, or that gets a blank node name, leaves the empty string.
        /// </summary>
        private string m_szTitleFlashing;
        private string m_szTitleSaving;
        private string m_szTitleSuccess;
        private string m_szTitleFailed;

        private string m_szError;
        private string m_szErrPara;

        private string m_szInfo;
        private string m_szAskSaveCurrBios;

        private string m_szFlashStatusSaving;
        private string m_szFlashStatusReading;
        private string m_szFlashStatusWriting;
        private string m_szFlashStatusErasing;
        private string m_szFlashStatusDownloading;
        private string m_szFlashStatusVerifying;
        private string m_szFlashStatusUnknown;

        /// <summary>
        /// Host frame supplied by InitialWindowFrame. OnOperationCompleted navigates it to the next
        /// page, so it must be set before the run completes on any branch that navigates.
        /// </summary>
        private Frame m_frameSettingArea;
        /// <summary>
        /// Controller of the dialog opened by ShowProgressDialog. ReportOperationProgress writes
        /// progress to it, and HideProgressDialog closes it and clears the field.
        /// </summary>
        private ProgressDialogController m_mahProgressController;

        /// <summary>
        /// Sent as the last FlashBios argument: UpdateFromServerProc passes UPDATE_WEB (2) and the
        /// other flashing procs pass UPDATE_LOCAL (1). UPDATE_UNKNOWN takes the next value, 3, and
        /// nothing here passes it.
        /// </summary>
        private enum UpdateType : uint
        {
            UPDATE_LOCAL = 1,
            UPDATE_WEB = 2,
            UPDATE_UNKNOWN
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public ProgressBarFrame(FrameIndex mainIndex, string initialValue)
        {
            // Initialize window
            InitializeComponent();

            // Cleared first so that a keep-password choice from an earlier frame does not carry
            // over. InitialKeepPassword, called after construction, can still change it while the
            // started proc has not yet reached FlashBios.
            m_bLoadDefaultFlag = false;
            // Loaded before the parameter check because the error box below uses m_szErrPara and
            // m_szError.
            LoadResource();

            // On bad input the constructor returns before registering Loaded or starting a thread.
            // No dialog or poller runs, and the static state left by the previous frame stays
            // untouched.
            if (mainIndex == FrameIndex.Unknown || string.IsNullOrEmpty(initialValue))
            {
                MetroMessageBox.Show(m_szErrPara, m_szError,
                                      MessageBoxButton.OK,
                                      MessageBoxImage.Stop);
                return;
            }

            // Must run before the thread starts. It creates the FlashMgr the proc uses and clears
            // m_bIsFinishProcess, which the poller treats as not yet done.
            InitialVariables();

            // Loaded opens the progress dialog and then starts the poller. Unloaded only cancels
            // the poller; the flashing thread keeps running.
            this.Loaded += new RoutedEventHandler(ProgressWindow_Loaded);
            this.Unloaded += new RoutedEventHandler(ProgressWindow_Unloaded);

            m_MainIndex = mainIndex;
            if (mainIndex == FrameIndex.UpdatefromServer || mainIndex == FrameIndex.UpdatefromFile)
            {
                // Asked modally on the UI thread during construction, so the backup choice and
                // path are fixed before the work thread can reach SaveCurrentBiosProc.
                AskSaveCurrentBios();
            }

            if (mainIndex == FrameIndex.UpdatefromServer)
            {
                // initialValue is the image path in both update cases. For UpdatefromServer,
                // DeleteBiosTempFile deletes that file after the run.
                m_szBiosPath = initialValue;
                m_workerThread = new Thread(UpdateFromServerProc);
            }
            else if (mainIndex == FrameIndex.UpdatefromFile)
            {
                m_szBiosPath = initialValue;
                m_workerThread = new Thread(UpdateFromFileProc);
            }
            else if (mainIndex == FrameIndex.SaveFile)
            {
                m_szBiosPath = initialValue;
                // Without the warning page, a successful save ends on this frame with a Close
                // button, and the temp images are cleaned up as usual.
                m_bGo2WarnPage = false;
                m_workerThread = new Thread(SaveCurrentBiosToFileProc);
            }

            // Flashing runs show the flashing title with the warning visible. A save only reads
            // the chip, so the warning is hidden.
            if (mainIndex != FrameIndex.SaveFile)
            {
                SetFlashingTitleContext();
            }
            else
            {
                _txtSecTitle.Text = m_szTitleSaving;
                _txtWarnMessage.Visibility = Visibility.Hidden;
            }

            // Start the worker thread
            m_workerThread.SetApartmentState(ApartmentState.STA);
            // The thread starts before the control is loaded, so the proc can call FlashMgr, and
            // even fail, before the poller exists. The procs wait for m_backgroundWorker to cover
            // that gap.
            m_workerThread.Start();
        }
        
        /// <summary>
        /// Constructor for face wizard.
        /// </summary>
        public ProgressBarFrame(FrameIndex mainIndex, bool bFlag, string szPicPath)
        {
            // Initialize window
            InitializeComponent();

            m_bLoadDefaultFlag = false;
            LoadResource();

            // Here the picture path is the required argument; an empty one stops the frame just as
            // in the first constructor.
            if (mainIndex == FrameIndex.Unknown || string.IsNullOrEmpty(szPicPath))
            {
                MetroMessageBox.Show(m_szErrPara, m_szError,
                                      MessageBoxButton.OK,
                                      MessageBoxImage.Stop);
                return;
            }

            InitialVariables();

            this.Loaded += new RoutedEventHandler(ProgressWindow_Loaded);
            this.Unloaded += new RoutedEventHandler(ProgressWindow_Unloaded);

            m_MainIndex = mainIndex;
            // A face wizard backup (bFlag true) and a SaveFile run only read the flash, so both
            // get the saving title. A face wizard upload gets the flashing title.
            if (mainIndex == FrameIndex.SaveFile || (mainIndex == FrameIndex.FaceWizard && bFlag == true))
            {
                _txtSecTitle.Text = m_szTitleSaving;
                _txtWarnMessage.Visibility = Visibility.Hidden;
            }
            else
            {
                SetFlashingTitleContext();
            }

            if (mainIndex == FrameIndex.FaceWizard)
            {
                // Destination for the extracted logo in a backup run. The upload proc does not
                // read it and flashes FlashBiosTemp.bin instead.
                m_szPicPath = szPicPath;
                if (bFlag == true)
                {
                    m_workerThread = new Thread(FaceWizardBackupProc);
                }
                else
                {
                    m_workerThread = new Thread(FaceWizardUploadProc);
                }
            }
            else if (mainIndex == FrameIndex.SaveFile)
            {
                // This SaveFile variant ignores any caller path and saves to CurrBios.bin in the
                // application base directory, keeping the picture path for the warning page.
                string szCurrPath = string.Empty;
                GetCurrentPath(out szCurrPath);
                m_szBiosPath = System.IO.Path.Combine(szCurrPath, FB_CURR_BIOS_BIN);
                m_szPicPath = szPicPath;
                // A successful save then continues to WarnMsgFrame with m_szPicPath and
                // m_szBiosPath. DeleteBiosTempFile is not run, so CurrBios.bin survives for that
                // page.
                m_bGo2WarnPage = true;
                m_workerThread = new Thread(SaveCurrentBiosToFileProc);
            }

            // Start the worker thread
            m_workerThread.SetApartmentState(ApartmentState.STA);
            m_workerThread.Start();
            
        }

        /// <summary>
        /// Constructor for update from server.
        /// </summary>
        public ProgressBarFrame(FrameIndex mainIndex, string szPicPath, string szBiosPath)
        {
            // Initialize window
            InitializeComponent();

            m_bLoadDefaultFlag = false;
            LoadResource();

            // Both paths are required here; an empty one stops the frame before any thread starts.
            if (mainIndex == FrameIndex.Unknown || string.IsNullOrEmpty(szPicPath) || string.IsNullOrEmpty(szBiosPath))
            {
                MetroMessageBox.Show(m_szErrPara, m_szError,
                                      MessageBoxButton.OK,
                                      MessageBoxImage.Stop);
                return;
            }

            InitialVariables();

            this.Loaded += new RoutedEventHandler(ProgressWindow_Loaded);
            this.Unloaded += new RoutedEventHandler(ProgressWindow_Unloaded);

            m_MainIndex = mainIndex;
            if (mainIndex == FrameIndex.UpdatefromServer || mainIndex == FrameIndex.UpdatefromFile)
            {
                AskSaveCurrentBios();
            }

            // The proc below flashes FlashBiosTemp.bin, so m_szBiosPath is used only for cleanup:
            // for UpdatefromServer, DeleteBiosTempFile deletes this file after the run.
            m_szPicPath = szPicPath;
            m_szBiosPath = szBiosPath;

            // Server and file updates run the same proc here. The two indices differ only in the
            // completion and cleanup steps that read m_MainIndex, such as the SC_MELOCK check that
            // applies to server updates alone.
            if (mainIndex == FrameIndex.UpdatefromServer)
            {
                m_workerThread = new Thread(UpdateFromFileWithLogoProc);
            }
            else if (mainIndex == FrameIndex.UpdatefromFile)
            {
                m_workerThread = new Thread(UpdateFromFileWithLogoProc);
            }

            SetFlashingTitleContext();

            // Start the worker thread
            m_workerThread.SetApartmentState(ApartmentState.STA);
            m_workerThread.Start();
        }

        /// <summary>
        /// Must be called before the run completes on a navigating branch, since
        /// OnOperationCompleted navigates through this frame directly.
        /// </summary>
        public void InitialWindowFrame(Frame areaFrame)
        {
            m_frameSettingArea = areaFrame;
        }

        /// <summary>
        /// Both branches set the load-default flag to the inverse of bkeepPwFlag: true gives false
        /// and false gives true. FlashBios receives the result.
        /// </summary>
        public void InitialKeepPassword(bool bkeepPwFlag)
        {
            if (bkeepPwFlag == true)
            {
                m_bLoadDefaultFlag = !bkeepPwFlag;
            }
            else
            {
                m_bLoadDefaultFlag = !bkeepPwFlag;
            }
        }

        /// <summary>
        /// Stored in a static field that no constructor resets, so the choice also applies to later
        /// frames until this is called again.
        /// </summary>
        public void InitialUpdateBkBios(bool bUpdateBkBiosFlag)
        {
            m_bUpdateBkBiosFlag = bUpdateBkBiosFlag;
        }

        // Deconstructor
        ~ProgressBarFrame()
        {
        }

        #region BackgroundWdorker

        /// <summary>
        /// The handler already runs on the UI thread, so Invoke runs ShowProgressDialog at once.
        /// That method is async void and returns at its first await, so the poller starts only
        /// after the dialog appears.
        /// </summary>
        private void ProgressWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                ShowProgressDialog(sender);
            }));
        }

        /// <summary>
        /// CancelAsync only asks the poller to stop at its next pass. The work thread, and any
        /// FlashMgr call in progress, continue.
        /// </summary>
        private void ProgressWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            CancelWork(sender, e);
        }

        #endregion

        #region BackgroundWorker

        /// <summary>
        /// BackgroundWorker raises this on the UI thread, because RunWorkerAsync was called there,
        /// so the controls below can be changed directly.
        /// </summary>
        private void OnOperationCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Dropped first so that a proc still running sees a null worker and skips CancelAsync;
            // the poller itself has already ended.
            m_backgroundWorker = null;
            m_workerThread = null;

            // HideProgressDialog is async void, so the dialog may still be closing when navigation
            // below starts.
            HideProgressDialog(sender);

            if (m_bIsFinishProcess == true)
            {
                if (m_MainIndex == FrameIndex.UpdatefromServer || m_MainIndex == FrameIndex.UpdatefromFile)
                {
                    // Only a successful server update whose special case is SC_MELOCK runs the ME
                    // flash. It extracts the package first and flashes only when extraction
                    // returns true, all before the reboot page is shown.
                    if (m_UpdMethod == SpecialCaseValue.SC_MELOCK && m_MainIndex == FrameIndex.UpdatefromServer)
                    {
                        IntelMeFlash meFlash = new IntelMeFlash();
                        if (true == meFlash.ExtractZip())
                        {
                            meFlash.ExecuteFlash();
                        }
                    }
                    else if (m_bDiffMeVer == true && m_MainIndex == FrameIndex.UpdatefromFile)
                    {
                        string errString = "Due to different ME version, please choose 'Update from Server' or use Q-Flash to update.";
                        this.Dispatcher.BeginInvoke(
                            (Action)(() =>
                            {
                                MetroMessageBox.Show(errString, "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            }), null);
                    }

                    // Every successful server or file update ends on the reboot prompt for the
                    // same index.
                    AskRebootFrame askRebootFrame = new AskRebootFrame(m_MainIndex);
                    m_frameSettingArea.NavigationService.Navigate(askRebootFrame);
                }
                else if (m_MainIndex == FrameIndex.SaveFile && m_bGo2WarnPage == true)
                {
                    WarnMsgFrame warnMsgFrame = new WarnMsgFrame(FrameIndex.FaceWizard, false, m_szPicPath, m_szBiosPath);
                    warnMsgFrame.InitialWindowFrame(m_frameSettingArea);
                    m_frameSettingArea.NavigationService.Navigate(warnMsgFrame);
                }
                else
                {
                    // The remaining successes stay on this page: a SaveFile run without the
                    // warning page, a face wizard backup and a face wizard upload. The title shows
                    // success, the warning is hidden, and the Next button becomes an enabled Close
                    // button whose click exits the process.
                    _txtSecTitle.Text = m_szTitleSuccess;
                    _txtWarnMessage.Visibility = Visibility.Hidden;
                    string pDisplayText = string.Empty;
                    RetrieveText4MultiLanguage(MessageType.Button, "Close", out pDisplayText);
                    _btnNextSetting.Content = pDisplayText;
                    _btnNextSetting.IsEnabled = true;
                }
            }
            else
            {
                // A failed file update whose FlashBios returned 10 goes to the ME message page
                // instead of the failed title.
                if (m_bDiffMeVer == true && m_MainIndex == FrameIndex.UpdatefromFile)
                {
                    MeFlashMsgFrame meFlashFrame = new MeFlashMsgFrame(m_MainIndex);
                    m_frameSettingArea.NavigationService.Navigate(meFlashFrame);
                }
                else
                {
                    // Other failures keep the Next and Back buttons disabled as InitialVariables
                    // left them, so the page offers no button to go on.
                    _txtSecTitle.Text = m_szTitleFailed;
                    _txtProgressStatus.Text = "";
                }
            }

            // Skipped only for a SaveFile run bound for the warning page, successful or not, so
            // CurrBios.bin stays for WarnMsgFrame. Every other run loses both temp images and, for
            // server updates, the downloaded image as well.
            if (m_MainIndex != FrameIndex.SaveFile || m_bGo2WarnPage != true)
            {
                DeleteBiosTempFile();
            }
        }


        /// <summary>
        /// Raised on the UI thread for each poll. A ProgressPercentage of 0 to 100 becomes the 0 to
        /// 1 fraction the dialog takes; for example, 45 gives 0.45. UserState is the stage text
        /// from GetFlashStatusText, or null for the poller's final ReportProgress(100).
        /// </summary>
        private void ReportOperationProgress(object sender, ProgressChangedEventArgs e)
        {
            // The raw int becomes the control's DataContext, so any binding on it sees the
            // percentage.
            this.DataContext = e.ProgressPercentage;
            _txtUpdateStatus.Text = (string)e.UserState;
            double dPercentage = (double)((double)e.ProgressPercentage / 100);
            string.Format("ProgressPercentage : {0}", dPercentage);
            m_mahProgressController.SetProgress(dPercentage);
            m_mahProgressController.SetMessage((string)e.UserState);
        }

        /// <summary>
        /// Polls FlashMgr every 10 ms until it is cancelled or finished. Finished means progress
        /// 100, device 0, status 0 and the work proc has reported success. A failing proc cancels
        /// instead, because success is never set, and polling also stops once it has ended.
        /// </summary>
        private void PerformLongRunningOperation(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            // Counts completed polling passes; only its value at loop exit matters, for the final
            // report below.
            int nDlgCount = 0;

            try
            {
                nDlgCount = 0;
                while (true)
                {
                    if (worker.CancellationPending)
                    {   // The CancellationPending will set true while calling the "CancelAsync" function.
                        // Means cancele the current thread process.
                        break;
                    }

                    // Flash Bios working
                    int nDeviceId = 1;
                    int nStatus = 0;
                    int nProgress = 0;
                    // nDeviceId comes back as the stage index that GetFlashStatusText maps (0 idle
                    // through 6 verifying). nProgress comes back as a percentage, and nStatus as
                    // the code that the exit test compares with 0.
                    m_FlashMgr.GetProgressStatus(ref nDeviceId, ref nProgress, ref nStatus);
                    string szStatusText = string.Empty;
                    GetFlashStatusText(nDeviceId, out szStatusText);
                    // ReportProgress can be called from this thread; BackgroundWorker raises
                    // ProgressChanged on the UI thread.
                    worker.ReportProgress(nProgress, szStatusText);

                    // Ten milliseconds between passes gives up to about a hundred progress reports
                    // a second while the flash runs.
                    System.Threading.Thread.Sleep(10);
                    if ((nProgress == 100) && (nDeviceId == 0) && (nStatus == 0) && (m_bIsFinishProcess == true))
                    {
                        break;
                    }
                    // A proc that has ended without success ends the polling too, whether or not
                    // it reached a worker to cancel.
                    if ((m_workerThread.IsAlive == false) && (m_bIsFinishProcess == false))
                    {
                        break;
                    }

                    nDlgCount++;
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Release resource if necessary
            }
            // Sends a final 100 unless the loop broke in exactly its 101st pass, which leaves
            // nDlgCount at 100. For example, a break on the 251st pass leaves it at 250, so 100 is
            // reported once more. The count tracks passes, not flash progress.
            if (nDlgCount != 100)
            {
                worker.ReportProgress(100);
            }

        }
        #endregion

        #region BackgroundWorkerControll
        /// <summary>
        /// Called from ShowProgressDialog once the dialog is open. Each call creates a new worker,
        /// and starting it on the UI thread is what routes ProgressChanged and RunWorkerCompleted
        /// back there.
        /// </summary>
        private void StartWork(object sender, RoutedEventArgs e)
        {
            m_backgroundWorker = new BackgroundWorker();
            m_backgroundWorker.WorkerSupportsCancellation = true;
            m_backgroundWorker.WorkerReportsProgress = true;

            m_backgroundWorker.DoWork += new DoWorkEventHandler(PerformLongRunningOperation);
            m_backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(ReportOperationProgress);
            m_backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnOperationCompleted);
            m_backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// The worker is null when the poller never started or has already completed, and then
        /// nothing is cancelled.
        /// </summary>
        private void CancelWork(object sender, RoutedEventArgs e)
        {
            if (m_backgroundWorker != null)
            {
                m_backgroundWorker.CancelAsync();
            }
        }

        #endregion

        /// <summary>
        /// Acts only after success. The button is enabled only on the success branch of
        /// OnOperationCompleted that relabels it Close, and the click ends the whole process with
        /// exit code 0.
        /// </summary>
        private void btnNextButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_bIsFinishProcess == true)
            {
                System.Environment.Exit(0);
            }
        }

        private void btnBackButton_Click(object sender, RoutedEventArgs e)
        {
        }

        #region  WorkProc

        private void UpdateFromServerProc()
        {
            byte retVal = 0;
            bool bFindSC = false;
            string szReOrgSC = string.Empty;
            string expErrTxt = string.Empty;
            string errString = string.Empty;
            bool bMutexCreated = false;
            System.Threading.Mutex mutex = null;
            LPCBIOSDecodeUsages bd_usage = LPCBIOSDecodeUsages.Unknown;
            LPCBIOSDecode biosDecoder = null;
            SpecialCaseValue specialCaseVal = SpecialCaseValue.SC_UNKNOWN;
            // Read before any flashing and kept in the static m_UpdMethod for
            // OnOperationCompleted. SC_UNKNOWN leaves the previous value in place.
            if (GetSpecialCaseInfo(out specialCaseVal) == true)
            {
                m_UpdMethod = specialCaseVal;
            }
 
            // Buffered selects the PCH decoder and Unbuffered the LPC one. Any other result leaves
            // biosDecoder null, which skips the mutex and the Port70/Port72 switches while the
            // save and flash still run.
            LPCBIOSDecode.Find(out bd_usage);
            switch (bd_usage)
            {
                case LPCBIOSDecodeUsages.Buffered:
                    DeviceSelection = LPCBIOSDecodeDeviceTypes.LPCBIOSDecodeDeviceTypePCH;
                    biosDecoder = LPCBIOSDecode.CreateInstance(DeviceSelection);
                    break;
                case LPCBIOSDecodeUsages.Unbuffered:
                    DeviceSelection = LPCBIOSDecodeDeviceTypes.LPCBIOSDecodeDeviceTypeLPC;
                    biosDecoder = LPCBIOSDecode.CreateInstance(DeviceSelection);
                    break;
            }

            try
            {
                // The mutex is requested as initially owned. If the name already existed,
                // bMutexCreated is false and WaitOne blocks, with no timeout, until the other
                // holder releases it.
                if (null != biosDecoder && !string.IsNullOrEmpty(MutexName) && !string.IsNullOrWhiteSpace(MutexName))
                {
                    // Attempt to create the mutex.
                    mutex = new Mutex(true, MutexName, out bMutexCreated);
                    if (bMutexCreated == false) mutex.WaitOne();
                }

                // Switched before the first FlashMgr access. The finally block switches back to
                // Port72 on every exit, including early returns and exceptions.
                if (null != biosDecoder) biosDecoder.Active(LPCBIOSDecodeAddressActionTypes.AddressActionTypePort70);

                // The optional backup comes before anything is written. On failure it has already
                // shown the error and cancelled the poller, so this proc only returns.
                SaveCurrentBiosProc(out retVal);
                
                if (retVal != 0)
                {
                    // Returning here skips the m_bIsFinishProcess write at the end, so the flag
                    // stays false and the poller ends through its IsAlive check.
                    return;
                }

                // Passes on the rule version matched to this board's part number, together with
                // whether a match was found; no match passes false and an empty string.
                bFindSC = GetBiosRuleVersion(out szReOrgSC);
                m_FlashMgr.CheckBiosSpecialCase(bFindSC, szReOrgSC);

                // The static backup-BIOS flag becomes 1 or 0 for the library.
                int nBkCondFlag = (m_bUpdateBkBiosFlag == true)? 1 : 0;
                m_FlashMgr.SetBiosConditionFlag((uint)nBkCondFlag);

                // Same call as the file procs except the last argument, which is UPDATE_WEB here
                // and UPDATE_LOCAL there.
                retVal = m_FlashMgr.FlashBios((int)FlashMode.Flash_Update, m_szBiosPath, m_bLoadDefaultFlag, (uint)UpdateType.UPDATE_WEB);
                
                if (retVal != 0)
                {
                    // The text is fetched before the waits below, so only the UI call remains
                    // after them.
                    GetFlashDllErrorCode(retVal, out errString);

                    // Waits up to 20 × 100 ms = 2 s for StartWork to create the worker, then up to
                    // another 2 s for it to be busy, so that CancelAsync reaches a running poller.
                    // If the worker never appears, the cancel is skipped and the poller, once
                    // started, stops through the IsAlive check.
                    for (int i = 0; i < 20; i++)
                    {
                        if (m_backgroundWorker != null) break;
                        Thread.Sleep(100);
                    }
                    if (m_backgroundWorker != null)
                    {
                        for (int i = 0; i < 20; i++)
                        {
                            if (m_backgroundWorker.IsBusy) break;
                            Thread.Sleep(100);
                        }
                    }
                    // This thread is not the UI thread, so the message box is queued with
                    // BeginInvoke and the proc carries on without waiting for the user.
                    this.Dispatcher.BeginInvoke(
                            (Action)(() =>
                            {
                                MetroMessageBox.Show(errString, m_szError, MessageBoxButton.OK, MessageBoxImage.Stop);
                            }), null);
                    if (m_backgroundWorker != null) m_backgroundWorker.CancelAsync();
                    // As with the backup failure, m_bIsFinishProcess stays false.
                    return;
                }
            }
            catch (System.Exception ex)
            {
                // Any exception from the decoder, the mutex or FlashMgr is kept as text and shown
                // after cleanup. The proc then reaches the flag write below with a non-empty
                // expErrTxt and records failure.
                expErrTxt = ex.Message;
            }
            finally
            {
                // A Mutex must be released by the thread that owns it, so releasing it here on the
                // acquiring thread is required. The decoder is switched back before the release.
                if (null != biosDecoder) biosDecoder.Active(LPCBIOSDecodeAddressActionTypes.AddressActionTypePort72);
                if (null != mutex) { mutex.ReleaseMutex(); mutex.Dispose(); }

                if (!string.IsNullOrEmpty(expErrTxt) || !string.IsNullOrWhiteSpace(expErrTxt))
                {
                    this.Dispatcher.BeginInvoke(
                            (Action)(() =>
                            {
                                MetroMessageBox.Show(expErrTxt, m_szError, MessageBoxButton.OK, MessageBoxImage.Stop);
                            }), null);
                }
            }

            // This is the only place success is recorded. The poller's normal exit needs it true
            // together with progress 100, device 0 and status 0.
            if (string.IsNullOrEmpty(errString) && string.IsNullOrEmpty(expErrTxt))
            {
                m_bIsFinishProcess = true;
            }
            else
            {
                m_bIsFinishProcess = false;
            }
            return;
        }

        private void UpdateFromServerWithLogoProc()
        {
            return;
        }
        
        private void UpdateFromFileProc()
        {
            byte retVal = 0;
            bool bFindSC = false;
            string szReOrgSC = string.Empty;
            string expErrTxt = string.Empty;
            string errString = string.Empty;
            bool bMutexCreated = false;
            System.Threading.Mutex mutex = null;
            LPCBIOSDecodeUsages bd_usage = LPCBIOSDecodeUsages.Unknown;
            LPCBIOSDecode biosDecoder = null;

            // Cleared at the start so that a value from an earlier run cannot send this run to the
            // ME page.
            m_bDiffMeVer = false;

            LPCBIOSDecode.Find(out bd_usage);
            switch (bd_usage)
            {
                case LPCBIOSDecodeUsages.Buffered:
                    DeviceSelection = LPCBIOSDecodeDeviceTypes.LPCBIOSDecodeDeviceTypePCH;
                    biosDecoder = LPCBIOSDecode.CreateInstance(DeviceSelection);
                    break;
                case LPCBIOSDecodeUsages.Unbuffered:
                    DeviceSelection = LPCBIOSDecodeDeviceTypes.LPCBIOSDecodeDeviceTypeLPC;
                    biosDecoder = LPCBIOSDecode.CreateInstance(DeviceSelection);
                    break;
            }

            try
            {
                if (null != biosDecoder && !string.IsNullOrEmpty(MutexName) && !string.IsNullOrWhiteSpace(MutexName))
                {
                    // Attempt to create the mutex.
                    mutex = new Mutex(true, MutexName, out bMutexCreated);
                    if (bMutexCreated == false) mutex.WaitOne();
                }

                if (null != biosDecoder) biosDecoder.Active(LPCBIOSDecodeAddressActionTypes.AddressActionTypePort70);

                // Backup and flash are ordered as in UpdateFromServerProc. A failed backup returns
                // before the flash with m_bIsFinishProcess still false.
                SaveCurrentBiosProc(out retVal);
                if (retVal != 0)
                {
                    return;
                }

                bFindSC = GetBiosRuleVersion(out szReOrgSC);
                m_FlashMgr.CheckBiosSpecialCase(bFindSC, szReOrgSC);

                int nBkCondFlag = (m_bUpdateBkBiosFlag == true) ? 1 : 0;
                m_FlashMgr.SetBiosConditionFlag((uint)nBkCondFlag);

                // Flashes the file chosen by the caller, which the constructor stored in
                // m_szBiosPath, with UPDATE_LOCAL.
                retVal = m_FlashMgr.FlashBios((int)FlashMode.Flash_Update, m_szBiosPath, m_bLoadDefaultFlag, (uint)UpdateType.UPDATE_LOCAL);
                
                if (retVal != 0)
                {
                    for (int i = 0; i < 20; i++)
                    {
                        if (m_backgroundWorker != null) break;
                        Thread.Sleep(100);
                    }
                    if (m_backgroundWorker != null)
                    {
                        for (int i = 0; i < 20; i++)
                        {
                            if (m_backgroundWorker.IsBusy) break;
                            Thread.Sleep(100);
                        }
                    }

                    // Return value 10 is handled apart from the other codes. No message box is
                    // shown; errString is set only so the final test records failure, and
                    // m_bDiffMeVer routes OnOperationCompleted to MeFlashMsgFrame.
                    if (retVal == 10)
                    {
                        errString = "Me fail!!";
                        m_bDiffMeVer = true;
                        if (m_backgroundWorker != null) m_backgroundWorker.CancelAsync();
                    }
                    else
                    {
                        // Every other nonzero code is shown with its localized text, with a
                        // generic fallback for codes outside 1 to 9.
                        GetFlashDllErrorCode(retVal, out errString);
                        this.Dispatcher.BeginInvoke(
                            (Action)(() =>
                            {
                                MetroMessageBox.Show(errString, m_szError, MessageBoxButton.OK, MessageBoxImage.Stop);
                            }), null);
                        if (m_backgroundWorker != null)
                        {
                            m_backgroundWorker.CancelAsync();
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                expErrTxt = ex.Message;
            }
            finally
            {
                if (null != biosDecoder) biosDecoder.Active(LPCBIOSDecodeAddressActionTypes.AddressActionTypePort72);
                if (null != mutex) { mutex.ReleaseMutex(); mutex.Dispose(); }

                if (!string.IsNullOrEmpty(expErrTxt) || !string.IsNullOrWhiteSpace(expErrTxt))
                {
                    this.Dispatcher.BeginInvoke(
                            (Action)(() =>
                            {
                                MetroMessageBox.Show(expErrTxt, m_szError, MessageBoxButton.OK, MessageBoxImage.Stop);
                            }), null);
                }
            }
           
            // Same success rule as the other procs: success only when both error strings are
            // empty.
            if (string.IsNullOrEmpty(errString) && string.IsNullOrEmpty(expErrTxt))
            {
                m_bIsFinishProcess = true;
            }
            else
            {
                m_bIsFinishProcess = false;
            }
            return;
        }

        private void UpdateFromFileWithLogoProc()
        {
            byte retVal = 0;
            string szCurrPath = string.Empty;
            string szBiosPath = string.Empty;
            string expErrTxt = string.Empty;
            string szBiosRuleVer = string.Empty;
            string errString = string.Empty;
            bool bFindSC = false;
            bool bMutexCreated = false;
            System.Threading.Mutex mutex = null;
            LPCBIOSDecodeUsages bd_usage = LPCBIOSDecodeUsages.Unknown;
            LPCBIOSDecode biosDecoder = null;
            SpecialCaseValue specialCaseVal = SpecialCaseValue.SC_UNKNOWN;
            // Read here as UpdateFromServerProc does: after a server update OnOperationCompleted
            // reads m_UpdMethod to decide on the ME flash.
            if (GetSpecialCaseInfo(out specialCaseVal) == true)
            {
                m_UpdMethod = specialCaseVal;
            }

            // Cleared here too, since a return value of 10 below sets it for OnOperationCompleted.
            m_bDiffMeVer = false;

            LPCBIOSDecode.Find(out bd_usage);
            switch (bd_usage)
            {
                case LPCBIOSDecodeUsages.Buffered:
                    DeviceSelection = LPCBIOSDecodeDeviceTypes.LPCBIOSDecodeDeviceTypePCH;
                    biosDecoder = LPCBIOSDecode.CreateInstance(DeviceSelection);
                    break;
                case LPCBIOSDecodeUsages.Unbuffered:
                    DeviceSelection = LPCBIOSDecodeDeviceTypes.LPCBIOSDecodeDeviceTypeLPC;
                    biosDecoder = LPCBIOSDecode.CreateInstance(DeviceSelection);
                    break;
            }

            // Flashes the temp image in the application base directory rather than m_szBiosPath.
            // When that file is missing, the proc returns before taking the mutex, shows nothing
            // and leaves m_bIsFinishProcess false.
            GetCurrentPath(out szCurrPath);
            szBiosPath = System.IO.Path.Combine(szCurrPath, FB_FLASH_BIOS_TEMP_BIN);
            if (!System.IO.File.Exists(szBiosPath))
            {
                return;
            }

            try
            {
                if (null != biosDecoder && !string.IsNullOrEmpty(MutexName) && !string.IsNullOrWhiteSpace(MutexName))
                {
                    // Attempt to create the mutex.
                    mutex = new Mutex(true, MutexName, out bMutexCreated);
                    if (bMutexCreated == false) mutex.WaitOne();
                }

                if (null != biosDecoder) biosDecoder.Active(LPCBIOSDecodeAddressActionTypes.AddressActionTypePort70);

                // The optional backup runs inside the locked Port70 section, ahead of the checksum
                // step and the flash.
                SaveCurrentBiosProc(out retVal);
                if (retVal != 0)
                {
                    return;
                }

                // The file's checksum is recalculated before flashing. Any nonzero result is
                // reported with error entry 9 rather than with the returned code.
                retVal = m_FlashMgr.ReCalculateChecksumInFile(szBiosPath);
                if (retVal != 0)
                {
                    GetFlashDllErrorCode(9, out errString);
                    this.Dispatcher.BeginInvoke(
                            (Action)(() =>
                            {
                                MetroMessageBox.Show(errString, m_szError, MessageBoxButton.OK, MessageBoxImage.Stop);
                            }), null);
                    if (m_backgroundWorker != null) m_backgroundWorker.CancelAsync();
                    return;
                }

                bFindSC = GetBiosRuleVersion(out szBiosRuleVer);
                m_FlashMgr.CheckBiosSpecialCase(bFindSC, szBiosRuleVer);

                int nBkCondFlag = (m_bUpdateBkBiosFlag == true) ? 1 : 0;
                m_FlashMgr.SetBiosConditionFlag((uint)nBkCondFlag);

                // Same call as in UpdateFromFileProc, but with the temp image path.
                retVal = m_FlashMgr.FlashBios((int)FlashMode.Flash_Update, szBiosPath, m_bLoadDefaultFlag, (uint)UpdateType.UPDATE_LOCAL);

                if (retVal != 0)
                {
                    for (int i = 0; i < 20; i++)
                    {
                        if (m_backgroundWorker != null) break;
                        Thread.Sleep(100);
                    }
                    if (m_backgroundWorker != null)
                    {
                        for (int i = 0; i < 20; i++)
                        {
                            if (m_backgroundWorker.IsBusy) break;
                            Thread.Sleep(100);
                        }
                    }

                    // As in UpdateFromFileProc, a return of 10 sets m_bDiffMeVer without showing a
                    // message box.
                    if (retVal == 10)
                    {
                        errString = "Me fail!!";
                        m_bDiffMeVer = true;
                        if (m_backgroundWorker != null) m_backgroundWorker.CancelAsync();
                    }
                    else
                    {
                        GetFlashDllErrorCode(retVal, out errString);
                        this.Dispatcher.BeginInvoke(
                            (Action)(() =>
                            {
                                MetroMessageBox.Show(errString, m_szError, MessageBoxButton.OK, MessageBoxImage.Stop);
                            }), null);
                        if (m_backgroundWorker != null)
                        {
                            m_backgroundWorker.CancelAsync();
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                expErrTxt = ex.Message;
            }
            finally
            {
                if (null != biosDecoder) biosDecoder.Active(LPCBIOSDecodeAddressActionTypes.AddressActionTypePort72);
                if (null != mutex) { mutex.ReleaseMutex(); mutex.Dispose(); }

                if (!string.IsNullOrEmpty(expErrTxt) || !string.IsNullOrWhiteSpace(expErrTxt))
                {
                    this.Dispatcher.BeginInvoke(
                            (Action)(() =>
                            {
                                MetroMessageBox.Show(expErrTxt, m_szError, MessageBoxButton.OK, MessageBoxImage.Stop);
                            }), null);
                }
            }

            if (string.IsNullOrEmpty(errString) && string.IsNullOrEmpty(expErrTxt))
            {
                m_bIsFinishProcess = true;
            }
            else
            {
                m_bIsFinishProcess = false;
            }
            return;
        }

        private void SaveCurrentBiosToFileProc()
        {
            byte retVal = 0;
            string expErrTxt = string.Empty;
            string errString = string.Empty;
            bool bMutexCreated = false;
            System.Threading.Mutex mutex = null;
            LPCBIOSDecodeUsages bd_usage = LPCBIOSDecodeUsages.Unknown;
            LPCBIOSDecode biosDecoder = null;

            LPCBIOSDecode.Find(out bd_usage);
            switch (bd_usage)
            {
                case LPCBIOSDecodeUsages.Buffered:
                    DeviceSelection = LPCBIOSDecodeDeviceTypes.LPCBIOSDecodeDeviceTypePCH;
                    biosDecoder = LPCBIOSDecode.CreateInstance(DeviceSelection);
                    break;
                case LPCBIOSDecodeUsages.Unbuffered:
                    DeviceSelection = LPCBIOSDecodeDeviceTypes.LPCBIOSDecodeDeviceTypeLPC;
                    biosDecoder = LPCBIOSDecode.CreateInstance(DeviceSelection);
                    break;
            }

            try
            {
                if (null != biosDecoder && !string.IsNullOrEmpty(MutexName) && !string.IsNullOrWhiteSpace(MutexName))
                {
                    // Attempt to create the mutex.
                    mutex = new Mutex(true, MutexName, out bMutexCreated);
                    if (bMutexCreated == false) mutex.WaitOne();
                }

                if (null != biosDecoder) biosDecoder.Active(LPCBIOSDecodeAddressActionTypes.AddressActionTypePort70);

                // Reads the current flash contents into m_szBiosPath. This path has no backup
                // prompt and no special case lookup.
                retVal = m_FlashMgr.SaveBios((int)FlashMode.Flash_Save, m_szBiosPath);
            }
            catch (System.Exception ex)
            {
                expErrTxt = ex.Message;
            }
            finally
            {
                if (null != biosDecoder) biosDecoder.Active(LPCBIOSDecodeAddressActionTypes.AddressActionTypePort72);
                if (null != mutex) { mutex.ReleaseMutex(); mutex.Dispose(); }

                if (!string.IsNullOrEmpty(expErrTxt) || !string.IsNullOrWhiteSpace(expErrTxt))
                {
                    this.Dispatcher.BeginInvoke(
                            (Action)(() =>
                            {
                                MetroMessageBox.Show(expErrTxt, m_szError, MessageBoxButton.OK, MessageBoxImage.Stop);
                            }), null);
                }
            }

            // The return code is checked after the finally block, so the error box comes after the
            // mutex is released. An exception leaves retVal at 0 and is reported only through
            // expErrTxt.
            if (retVal != 0)
            {
                GetFlashDllErrorCode(retVal, out errString);
                this.Dispatcher.BeginInvoke(
                            (Action)(() =>
                            {
                                MetroMessageBox.Show(errString, m_szError, MessageBoxButton.OK, MessageBoxImage.Stop);
                            }), null);
                if (m_backgroundWorker != null) m_backgroundWorker.CancelAsync();
                // m_bIsFinishProcess stays false, and the poller ends through cancellation or the
                // IsAlive check.
                return;
            }

            if (string.IsNullOrEmpty(errString) && string.IsNullOrEmpty(expErrTxt))
            {
                m_bIsFinishProcess = true;
            }
            else
            {
                m_bIsFinishProcess = false;
            }

            return;
        }

        private void FaceWizardUploadProc()
        {
            byte retVal = 0;
            string szCurrPath = string.Empty;
            string szBiosPath = string.Empty;
            string expErrTxt = string.Empty;
            string errString = string.Empty;
            bool bMutexCreated = false;
            System.Threading.Mutex mutex = null;
            LPCBIOSDecodeUsages bd_usage = LPCBIOSDecodeUsages.Unknown;
            LPCBIOSDecode biosDecoder = null;
            LPCBIOSDecode.Find(out bd_usage);
            switch (bd_usage)
            {
                case LPCBIOSDecodeUsages.Buffered:
                    DeviceSelection = LPCBIOSDecodeDeviceTypes.LPCBIOSDecodeDeviceTypePCH;
                    biosDecoder = LPCBIOSDecode.CreateInstance(DeviceSelection);
                    break;
                case LPCBIOSDecodeUsages.Unbuffered:
                    DeviceSelection = LPCBIOSDecodeDeviceTypes.LPCBIOSDecodeDeviceTypeLPC;
                    biosDecoder = LPCBIOSDecode.CreateInstance(DeviceSelection);
                    break;
            }

            // Flashes FlashBiosTemp.bin from the base directory. A missing file returns at once,
            // with no message and no success recorded.
            GetCurrentPath(out szCurrPath);
            szBiosPath = System.IO.Path.Combine(szCurrPath, FB_FLASH_BIOS_TEMP_BIN);
            if (!System.IO.File.Exists(szBiosPath))
            {
                return;
            }

            // Unlike in UpdateFromFileWithLogoProc, the checksum is recalculated here before the
            // mutex is taken and the decoder is switched to Port70.
            retVal = m_FlashMgr.ReCalculateChecksumInFile(szBiosPath);
            if (retVal != 0)
            {
                GetFlashDllErrorCode(9, out errString);
                this.Dispatcher.BeginInvoke(
                            (Action)(() =>
                            {
                                MetroMessageBox.Show(errString, m_szError, MessageBoxButton.OK, MessageBoxImage.Stop);
                            }), null);
                if (m_backgroundWorker != null) m_backgroundWorker.CancelAsync();
                return;
            }

            try
            {
                if (null != biosDecoder && !string.IsNullOrEmpty(MutexName) && !string.IsNullOrWhiteSpace(MutexName))
                {
                    // Attempt to create the mutex.
                    mutex = new Mutex(true, MutexName, out bMutexCreated);
                    if (bMutexCreated == false) mutex.WaitOne();
                }

                if (null != biosDecoder) biosDecoder.Active(LPCBIOSDecodeAddressActionTypes.AddressActionTypePort70);

                // m_bLoadDefaultFlag applies here as in the update procs, and the backup-BIOS
                // condition flag is not set on this path.
                retVal = m_FlashMgr.FlashBios((int)FlashMode.Flash_Update, szBiosPath, m_bLoadDefaultFlag, (uint)UpdateType.UPDATE_LOCAL);

                if (retVal != 0)
                {
                    for (int i = 0; i < 20; i++)
                    {
                        if (m_backgroundWorker != null) break;
                        Thread.Sleep(100);
                    }
                    if (m_backgroundWorker != null)
                    {
                        for (int i = 0; i < 20; i++)
                        {
                            if (m_backgroundWorker.IsBusy) break;
                            Thread.Sleep(100);
                        }
                    }

                    // m_bDiffMeVer is set on 10, but this run's index is FaceWizard, so
                    // OnOperationCompleted sees the failure only through m_bIsFinishProcess.
                    if (retVal == 10)
                    {
                        errString = "Me fail!!";
                        m_bDiffMeVer = true;
                        if (m_backgroundWorker != null) m_backgroundWorker.CancelAsync();
                    }
                    else
                    {
                        GetFlashDllErrorCode(retVal, out errString);
                        this.Dispatcher.BeginInvoke(
                            (Action)(() =>
                            {
                                MetroMessageBox.Show(errString, m_szError, MessageBoxButton.OK, MessageBoxImage.Stop);
                            }), null);
                        if (m_backgroundWorker != null)
                        {
                            m_backgroundWorker.CancelAsync();
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                expErrTxt = ex.Message;
            }
            finally
            {
                if (null != biosDecoder) biosDecoder.Active(LPCBIOSDecodeAddressActionTypes.AddressActionTypePort72);
                if (null != mutex) { mutex.ReleaseMutex(); mutex.Dispose(); }

                if (!string.IsNullOrEmpty(expErrTxt) || !string.IsNullOrWhiteSpace(expErrTxt))
                {
                    this.Dispatcher.BeginInvoke(
                            (Action)(() =>
                            {
                                MetroMessageBox.Show(expErrTxt, m_szError, MessageBoxButton.OK, MessageBoxImage.Stop);
                            }), null);
                }
            }

            if (string.IsNullOrEmpty(errString) && string.IsNullOrEmpty(expErrTxt))
            {
                m_bIsFinishProcess = true;
            }
            else
            {
                m_bIsFinishProcess = false;
            }
            return;
        }

        private void FaceWizardBackupProc()
        {
            byte retVal = 0;
            string szCurrPath = string.Empty;
            string szBiosPath = string.Empty;
            string szTempPicPath = string.Empty;
            string expErrTxt = string.Empty;
            string errString = string.Empty;
            bool bMutexCreated = false;
            System.Threading.Mutex mutex = null;
            LPCBIOSDecodeUsages bd_usage = LPCBIOSDecodeUsages.Unknown;
            LPCBIOSDecode biosDecoder = null;
            LPCBIOSDecode.Find(out bd_usage);
            switch (bd_usage)
            {
                case LPCBIOSDecodeUsages.Buffered:
                    DeviceSelection = LPCBIOSDecodeDeviceTypes.LPCBIOSDecodeDeviceTypePCH;
                    biosDecoder = LPCBIOSDecode.CreateInstance(DeviceSelection);
                    break;
                case LPCBIOSDecodeUsages.Unbuffered:
                    DeviceSelection = LPCBIOSDecodeDeviceTypes.LPCBIOSDecodeDeviceTypeLPC;
                    biosDecoder = LPCBIOSDecode.CreateInstance(DeviceSelection);
                    break;
            }

            // The current flash is saved to FlashBiosTemp.bin and the logo is extracted next to
            // it. DeleteBiosTempFile removes the image after completion.
            GetCurrentPath(out szCurrPath);
            szBiosPath = System.IO.Path.Combine(szCurrPath, FB_FLASH_BIOS_TEMP_BIN);
            szTempPicPath = System.IO.Path.Combine(szCurrPath, FB_TEMP_BIOS_LOGO);

            try
            {
                if (null != biosDecoder && !string.IsNullOrEmpty(MutexName) && !string.IsNullOrWhiteSpace(MutexName))
                {
                    // Attempt to create the mutex.
                    mutex = new Mutex(true, MutexName, out bMutexCreated);
                    if (bMutexCreated == false) mutex.WaitOne();
                }

                if (null != biosDecoder) biosDecoder.Active(LPCBIOSDecodeAddressActionTypes.AddressActionTypePort70);

                // The save runs inside the locked Port70 section. A nonzero code shows its text,
                // cancels the poller and returns with success unset.
                retVal = m_FlashMgr.SaveBios((int)FlashMode.Flash_Save, szBiosPath);
                if (retVal != 0)
                {
                    GetFlashDllErrorCode(retVal, out errString);
                    this.Dispatcher.BeginInvoke(
                            (Action)(() =>
                            {
                                MetroMessageBox.Show(errString, m_szError, MessageBoxButton.OK, MessageBoxImage.Stop);
                            }), null);
                    if (m_backgroundWorker != null) m_backgroundWorker.CancelAsync();
                    return;
                }
            }
            catch(System.Exception ex)
            {
                expErrTxt = ex.Message;
            }
            finally
            {
                if (null != biosDecoder) biosDecoder.Active(LPCBIOSDecodeAddressActionTypes.AddressActionTypePort72);
                if (null != mutex) { mutex.ReleaseMutex(); mutex.Dispose(); }

                if (!string.IsNullOrEmpty(expErrTxt) || !string.IsNullOrWhiteSpace(expErrTxt))
                {
                    this.Dispatcher.BeginInvoke(
                            (Action)(() =>
                            {
                                MetroMessageBox.Show(expErrTxt, m_szError, MessageBoxButton.OK, MessageBoxImage.Stop);
                            }), null);
                }
            }

            // A save that threw leaves no fresh image to take the logo from.
            if (!string.IsNullOrEmpty(expErrTxt))
            {
                return;
            }
            
            // A leftover file with the exact temp logo name is removed before extraction.
            if (System.IO.File.Exists(szTempPicPath))
            {
                System.IO.File.Delete(szTempPicPath);
            }

            // The logo library's return code is narrowed to a byte and reported through
            // GetChangeLogoErrorCode.
            retVal = (byte)new ChangeLogoMgr().ExtractLogo(szBiosPath, szTempPicPath);
            if (retVal != 0)
            {
                GetChangeLogoErrorCode(retVal, out errString);
                this.Dispatcher.BeginInvoke(
                            (Action)(() =>
                            {
                                MetroMessageBox.Show(errString, m_szError, MessageBoxButton.OK, MessageBoxImage.Stop);
                            }), null);
                if (m_backgroundWorker != null) m_backgroundWorker.CancelAsync();
                return;
            }

            // The extracted file is found by pattern; all matches are counted and the last one is
            // kept. Exactly one must exist: two files such as TempBiosLogo.bmp and
            // TempBiosLogo.png give a count of 2, so error entry 2 is shown and both files are
            // deleted.
            string[] szTempFile = Directory.GetFiles(szCurrPath, FB_TEMP_BIOS_LOGO + ".*");
            int nFileCount = 0;
            foreach (string fn in szTempFile)
            {
                if (!String.IsNullOrEmpty(fn))
                {
                    szTempPicPath = fn;
                    ++nFileCount;
                }
            }

            if (nFileCount != 1)
            {
                GetChangeLogoErrorCode(2, out errString);
                this.Dispatcher.BeginInvoke(
                            (Action)(() =>
                            {
                                MetroMessageBox.Show(errString, m_szError, MessageBoxButton.OK, MessageBoxImage.Stop);
                            }), null);
                foreach (string fn in szTempFile)
                {
                    System.IO.File.Delete(fn);
                }
                if (m_backgroundWorker != null) m_backgroundWorker.CancelAsync();
                return;
            }

            // File.Move throws when the destination exists, so an old picture at m_szPicPath is
            // deleted first.
            if (System.IO.File.Exists(m_szPicPath))
            {
                System.IO.File.Delete(m_szPicPath);
            }

            System.IO.File.Move(szTempPicPath, m_szPicPath);

            if (System.IO.File.Exists(szTempPicPath))
            {
                System.IO.File.Delete(szTempPicPath);
            }

            // Every path that reaches this point has both strings empty, since each error branch
            // above returned, so a backup that gets here is recorded as a success.
            if (string.IsNullOrEmpty(errString) && string.IsNullOrEmpty(expErrTxt))
            {
                m_bIsFinishProcess = true;
            }
            else
            {
                m_bIsFinishProcess = false;
            }

            return;
        }

        /// <summary>
        /// Returns 0 without touching the flash when no backup was requested. On failure it shows
        /// the error and cancels the poller itself, so callers only check retVal and return. Unlike
        /// the flash failures in the procs, it does not wait for the worker first, so a failure
        /// before StartWork skips the cancel.
        /// </summary>
        private void SaveCurrentBiosProc(out byte retVal)
        {
            string errString;

            retVal = 0;
            if (m_bSaveCurrentBiosFlag)
            {
                retVal = m_FlashMgr.SaveBios((int)FlashMode.Flash_Save, m_szSaveCurrentBiosPath);
                if (retVal != 0)
                {
                    errString = string.Empty;
                    GetFlashDllErrorCode(retVal, out errString);
                    this.Dispatcher.BeginInvoke(
                            (Action)(() =>
                            {
                                MetroMessageBox.Show(errString, m_szError, MessageBoxButton.OK, MessageBoxImage.Stop);
                            }), null);
                    if (m_backgroundWorker != null) m_backgroundWorker.CancelAsync();
                    return;
                }
            }
        }

        /// <summary>
        /// Asks with a modal Yes/No box on the UI thread. Only Yes goes on to the folder picker,
        /// which can still turn the flag off again.
        /// </summary>
        private void AskSaveCurrentBios()
        {
            if (MetroMessageBox.Show(m_szAskSaveCurrBios, m_szInfo
                                                        , MessageBoxButton.YesNo, MessageBoxImage.Question)
                == MessageBoxResult.Yes)
            {
                m_bSaveCurrentBiosFlag = true;
                DisplaySaveFileDialog();
            }
            else
            {
                m_bSaveCurrentBiosFlag = false;
            }
        }

        /// <summary>
        /// Picks the folder for the backup image bios.bin. A false result cancels the backup; any
        /// other result builds the path and deletes an existing file there. An exception shows a
        /// warning box and leaves the flag and path as they were.
        /// </summary>
        private void DisplaySaveFileDialog()
        {
            pathPicker pPicker = new pathPicker();
            try
            {
                var result = pPicker.ShowDialog();
                if (result == false)
                {
                    // No folder was chosen, so no backup is made.
                    m_bSaveCurrentBiosFlag = false;
                    return;
                }
                else
                {
                    if (!string.IsNullOrEmpty(pPicker.SelectFolder))
                    {
                        m_szSaveCurrentBiosPath = System.IO.Path.Combine(pPicker.SelectFolder, "bios.bin");
                    }
                    else if (string.IsNullOrEmpty(pPicker.SelectFolder))
                    {
                        // With an empty selection, the backup falls back to bios.bin at the root
                        // of drive C.
                        m_szSaveCurrentBiosPath = @"C:\bios.bin";
                    }
                    if (System.IO.File.Exists(m_szSaveCurrentBiosPath))
                    {
                        System.IO.File.Delete(m_szSaveCurrentBiosPath);
                    }
                }

                return;
            }
            catch (System.Exception ex1)
            {
                string warningStr = string.Empty;
                GetWarningString(out warningStr);
                MetroMessageBox.Show(ex1.Message, warningStr, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            finally
            {
                pPicker = null;
            }

            return;
        }

        /// <summary>
        /// Reads SpecialCaseValMethod from the CommonFlash singleton and returns true unless it is
        /// SC_UNKNOWN. The out value is set in both cases.
        /// </summary>
        private bool GetSpecialCaseInfo(out SpecialCaseValue updmethod)
        {
            bool rtval = false;
            CommonFlash flashObj = CommonFlash.Instance;
            
            updmethod = SpecialCaseValue.SC_UNKNOWN;
            updmethod = flashObj.SpecialCaseValMethod;

            if (updmethod != SpecialCaseValue.SC_UNKNOWN)
            {
                rtval = true;
            }
            return rtval;
        }

        /// <summary>
        /// Resets the state that the poller and the completion logic read. m_UpdMethod,
        /// m_bDiffMeVer, the backup choice and the backup-BIOS flag are left alone.
        /// </summary>
        private void InitialVariables()
        {
            _btnBackSetting.IsEnabled = false;
            _btnNextSetting.IsEnabled = false;
            m_bIsFinishProcess = false;
            m_bGo2WarnPage = false;
            m_szPicPath = string.Empty;
            m_szBiosPath = string.Empty;
            // Each frame gets its own FlashMgr; the poller and the work thread share this one.
            m_FlashMgr = new FlashMgr();
        }

        private void SetFlashingTitleContext()
        {
            _txtSecTitle.Text = m_szTitleFlashing;
            _txtWarnMessage.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Returns the application base directory, where the temp images live; GetBiosRuleVersion
        /// uses the working directory instead.
        /// </summary>
        private void GetCurrentPath(out string currPath)
        {
            string szCurrPath = string.Empty;
            szCurrPath = System.AppDomain.CurrentDomain.BaseDirectory;
            currPath = szCurrPath;
        }

        /// <summary>
        /// Maps the stage index from GetProgressStatus to localized text. An index of 0 gives an
        /// empty line, and any index outside 0 to 6 gets a fixed English string rather than
        /// m_szFlashStatusUnknown.
        /// </summary>
        private void GetFlashStatusText(int index, out string status)
        {
            switch (index)
            {
                case 0:
                    // Idle
                    status = "";
                    break;
                case 1:
                    // Save ROM
                    status = m_szFlashStatusSaving;
                    break;
                case 2:
                    // Read ROM
                    status = m_szFlashStatusReading;
                    break;
                case 3:
                    // Write ROM
                    status = m_szFlashStatusWriting;
                    break;
                case 4:
                    // Erase ROM
                    status = m_szFlashStatusErasing;
                    break;
                case 5:
                    // Download ROM
                    status = m_szFlashStatusDownloading;
                    break;
                case 6:
                    // Verify ROM
                    status = m_szFlashStatusVerifying;
                    break;
                default:
                    // Unknown
                    status = "Unknow ...";
                    break;
            }
        }

        /// <summary>
        /// Deletes FlashBiosTemp.bin and CurrBios.bin from the base directory when they are
        /// present. For server updates it also deletes the image at m_szBiosPath.
        /// </summary>
        private void DeleteBiosTempFile()
        {
            string szCurrPath = string.Empty;
            string szBiosPath = string.Empty;
            GetCurrentPath(out szCurrPath);
            szBiosPath = System.IO.Path.Combine(szCurrPath, FB_FLASH_BIOS_TEMP_BIN);
            if (System.IO.File.Exists(szBiosPath))
            {
                System.IO.File.Delete(szBiosPath);
            }
            szBiosPath = System.IO.Path.Combine(szCurrPath, FB_CURR_BIOS_BIN);
            if (System.IO.File.Exists(szBiosPath))
            {
                System.IO.File.Delete(szBiosPath);
            }

            if (m_MainIndex == FrameIndex.UpdatefromServer && System.IO.File.Exists(m_szBiosPath))
            {
                System.IO.File.Delete(m_szBiosPath);
            }
        }

        /// <summary>
        /// Codes 1 to 9 look up node FlashDllError/ErrN; for example, 4 gives FlashDllError/Err4. A
        /// code of 0, 10 or higher, or an empty lookup, gives the fixed English fallback. Callers
        /// pass byte return codes, which widen to int.
        /// </summary>
        private void GetFlashDllErrorCode(int index, out string status)
        {
            string szNodeName = string.Empty;
            string szDisplayText = string.Empty;

            if (index >= 1 && index < 10)
            {
                szNodeName = "FlashDllError/Err" + index.ToString();
                RetrieveText4MultiLanguage(MessageType.Error, szNodeName, out szDisplayText);
            }
            if (string.IsNullOrEmpty(szDisplayText))
            {
                szDisplayText = "Flash Bios unknow error.";
            }
            status = szDisplayText;
        }

        /// <summary>
        /// Codes 1 to 17 look up ChangeLogoError/ErrN, except that 3, 4 and 10 through 13 all share
        /// Err15. So 11 gives Err15, 7 gives Err7, and 0 or 18 fall back to a fixed string.
        /// </summary>
        private void GetChangeLogoErrorCode(byte dwErrCode, out string status)
        {
            string szNodeName = string.Empty;
            string szDisplayText = string.Empty;

            if (dwErrCode >= 1 && dwErrCode < 18)
            {
                if (dwErrCode == 3 || dwErrCode == 4 || dwErrCode == 10 || dwErrCode == 11 || dwErrCode == 12 || dwErrCode == 13)
                {
                    szNodeName = "ChangeLogoError/Err15";
                }
                else
                {
                    szNodeName = "ChangeLogoError/Err" + dwErrCode.ToString();
                }
                RetrieveText4MultiLanguage(MessageType.Error, szNodeName, out szDisplayText);
            }

            if (string.IsNullOrEmpty(szDisplayText))
            {
                szDisplayText = "Unknow ...";
            }
            status = szDisplayText;
        }

        /// <summary>
        /// Reads the BIOS part number, loads the rule list from BiosRule.xml and returns the
        /// version of the first rule whose part number matches. Both sides are upper-cased, so the
        /// match ignores case. No match returns false with an empty version.
        /// </summary>
        private bool GetBiosRuleVersion(out string ruleVersion)
        {
            bool bRet = false;
            string szMbPartNumber = string.Empty;
            string szBiosPartNumber = string.Empty;

            ruleVersion = string.Empty;
            GetBiosPartNumber(out szBiosPartNumber);

            string szBiosRuleFilePath = Path.Combine(Directory.GetCurrentDirectory(), FB_BIOS_RULE_XML);
            List<BiosRuleConfiguration> biosRules = new List<BiosRuleConfiguration>();
            List<BiosRuleConfiguration> candidates = new List<BiosRuleConfiguration>();
            GenericConfigurationFile<List<BiosRuleConfiguration>> xmlBiosRules = new GenericConfigurationFile<List<BiosRuleConfiguration>>(szBiosRuleFilePath);
            xmlBiosRules.Read(ref biosRules);

            string szBiosPartNum = szBiosPartNumber.ToUpper();
            foreach (BiosRuleConfiguration brc in biosRules)
            {
                string szXmlBiosPartNum = brc.PartNumber.ToUpper();
                if (szBiosPartNum.Equals(szXmlBiosPartNum) == true)
                {
                    bRet = true;
                    ruleVersion = brc.Version;
                    break;
                }
            }
            return bRet;
        }

        /// <summary>
        /// Uses a separate FlashMgr from m_FlashMgr and takes the second of the three strings that
        /// GetBiosInfo returns.
        /// </summary>
        private void GetBiosPartNumber(out string szBiosPartNumber)
        {
            FlashMgr flasher = new FlashMgr();
            string pszKeyword1 = string.Empty;
            string pszKeyword2 = string.Empty;
            string pszKeyword3 = string.Empty;
            flasher.GetBiosInfo(out pszKeyword1, out pszKeyword2, out pszKeyword3);
            szBiosPartNumber = pszKeyword2;
        }

        private void BiosFuncUsingDll( int mode, string path1, string path2)
        {
        }
        #endregion

        #region Resource
        /// <summary>
        /// Called at the start of every constructor, before the parameters are checked. Each entry
        /// gets its own lookup, and a failed lookup leaves an empty string.
        /// </summary>
        private void LoadResource()
        {
            RetrieveText4MultiLanguage(MessageType.Common, "ProgressBar/TitleFlashing", out m_szTitleFlashing);
            RetrieveText4MultiLanguage(MessageType.Common, "ProgressBar/TitleSaving", out m_szTitleSaving);
            RetrieveText4MultiLanguage(MessageType.Common, "ProgressBar/TitleSuccess", out m_szTitleSuccess);
            RetrieveText4MultiLanguage(MessageType.Common, "ProgressBar/TitleFailed", out m_szTitleFailed);

            RetrieveText4MultiLanguage(MessageType.Common, "ProgressBar/Info", out m_szInfo);
            RetrieveText4MultiLanguage(MessageType.Common, "ProgressBar/AskSaveCurrBios", out m_szAskSaveCurrBios);

            RetrieveText4MultiLanguage(MessageType.Common, "ProgressBar/FlashStatus/Saving", out m_szFlashStatusSaving);
            RetrieveText4MultiLanguage(MessageType.Common, "ProgressBar/FlashStatus/Reading", out m_szFlashStatusReading);
            RetrieveText4MultiLanguage(MessageType.Common, "ProgressBar/FlashStatus/Writing", out m_szFlashStatusWriting);
            RetrieveText4MultiLanguage(MessageType.Common, "ProgressBar/FlashStatus/Erasing", out m_szFlashStatusErasing);
            RetrieveText4MultiLanguage(MessageType.Common, "ProgressBar/FlashStatus/Downloading", out m_szFlashStatusDownloading);
            RetrieveText4MultiLanguage(MessageType.Common, "ProgressBar/FlashStatus/Verifying", out m_szFlashStatusVerifying);
            RetrieveText4MultiLanguage(MessageType.Common, "ProgressBar/FlashStatus/Unknow", out m_szFlashStatusUnknown);

            RetrieveText4MultiLanguage(MessageType.Error, "Error", out m_szError);
            RetrieveText4MultiLanguage(MessageType.Error, "ErrPara", out m_szErrPara);
        }

        // This method is to retrieve text content by node name
        private void RetrieveText4MultiLanguage(MessageType messageType, string textNodeName, out string pDisplayText)
        {
            // A blank or whitespace-only name returns the empty string without loading the
            // language file.
            if (string.IsNullOrEmpty(textNodeName) || string.IsNullOrWhiteSpace(textNodeName))
            {
                pDisplayText = string.Empty;
                return;
            }

            pDisplayText = string.Empty;
            try
            {
                // A new resource object is built for each lookup. Any exception from loading or
                // from the lookup yields the empty string.
                MultiLanguageResource lagResource = new MultiLanguageResource(this, "languageXmlDataProvider", "FlashBios.xml");
                lagResource.GetString(messageType, textNodeName, out pDisplayText);
            }
            catch
            {
                pDisplayText = string.Empty;
            }
        }

        /// <summary>
        /// Falls back to the English word when the localized entry is empty.
        /// </summary>
        private void GetWarningString(out string szWarningTitle)
        {
            RetrieveText4MultiLanguage(MessageType.Error, "Warning", out szWarningTitle);
            if (string.IsNullOrEmpty(szWarningTitle))
            {
                szWarningTitle = "Warning";
            }
        }

        #endregion

        /// <summary>
        /// Builds the wait text, falling back to English when the lookup is empty or returns the
        /// node name itself, compared ignoring case. The dialog opens without a cancel button.
        /// StartWork runs only after the dialog is shown, so m_mahProgressController is set before
        /// any progress report arrives.
        /// </summary>
        private async void ShowProgressDialog(object sender)
        {
            string t = string.Empty;

            RetrieveText4MultiLanguage(MessageType.Common, "AskReboot/PleaseWait", out t);
            if (string.IsNullOrEmpty(t) || string.Compare(t, "AskReboot/PleaseWait", true) == 0)
            {
                t = "Please wait...";
            }

            MetroDialogSettings settings = new MetroDialogSettings()
            {
                ColorScheme = MetroDialogColorScheme.Accented
            };
            m_mahProgressController = await DialogManager.ShowProgressAsync(Window.GetWindow(this) as MetroWindow, t, "Progress message", false, settings);
            StartWork(sender, null);
        }

        /// <summary>
        /// Returns at once when no dialog is open; otherwise it clears the controller after the
        /// close finishes.
        /// </summary>
        private async void HideProgressDialog(object sender)
        {
            if (m_mahProgressController == null)
                return;

            await m_mahProgressController.CloseAsync();
            m_mahProgressController = null;
        }
    }
}
