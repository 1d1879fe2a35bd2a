/*
 * Runs one BIOS flash, BIOS save or logo backup job on its own STA thread while a BackgroundWorker
 * polls the flash library for progress and shows it on this page. Each constructor loads localized
 * strings, validates its arguments, resets the shared state, picks a job method from the page tag
 * and starts the job thread at once. The polling worker starts only when the page raises Loaded,
 * and Unloaded cancels it. Job and poller meet through the static m_bIsFinishProcess flag and the
 * job thread's IsAlive state: a job sets the flag only on success. The completion handler then
 * navigates onward, shows success or shows failure, and deletes the temporary image.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Threading;

using System.IO;

using System.Management;

using Norrano.EnvironmentControl.Memory;

using ctrllib;
using fblib;

namespace FlashBios.PageFunctions
{
    /// <summary>
    /// ProgressBarFrame.xaml 的互動邏輯
    /// </summary>
    public partial class ProgressBarFrame : PageFunction<string>
    {
        /// <summary>
        /// File name joined to the application base directory by GetCurrentPath callers: the logo
        /// backup and save-for-logo jobs write the current BIOS there, the upload and with-logo
        /// jobs flash it, and DeleteBiosTempFile removes it.
        /// </summary>
        private const string            FB_FLASH_BIOS_TEMP_BIN    = "FlashBiosTemp.bin";
        /// <summary>
        /// Base name given to the logo extractor; the backup job then searches for this name with
        /// any extension and expects exactly one match.
        /// </summary>
        private const string            FB_TEMP_BIOS_LOGO         = "TempBiosLogo";

        private const string            STR_MESSAGEBOX_TITLE      = "@BIOS";
	
	    /// <summary>
	    /// Created in StartWork on Loaded and set back to null by OnOperationCompleted; job methods
	    /// call CancelAsync on it when they fail so the polling loop stops.
	    /// </summary>
	    private BackgroundWorker        m_backgroundWorker        = null;
        /// <summary>
        /// One instance per page, created in InitialVariables and used from two threads: the job
        /// thread runs FlashBios or SaveBios while the polling thread calls GetProgressStatus.
        /// </summary>
        private FlashMgr                m_FlashMgr                = null;
        /// <summary>
        /// The poller reads IsAlive on this thread to notice a job that ended without success.
        /// </summary>
        private Thread                  m_workerThread            = null;


	    /// <summary>
	    /// Static, so these paths are shared by every instance of the page; InitialVariables clears
	    /// both before each constructor sets them.
	    /// </summary>
	    private static  string          m_szPicPath;
        private static  string          m_szBiosPath;

        /// <summary>
        /// Set only by AskSaveCurrentBios and DisplaySaveFileDialog on the UI thread and read by
        /// SaveCurrentBiosProc on the job thread; InitialVariables does not reset them.
        /// </summary>
        private static  Boolean         m_bSaveCurrentBiosFlag;
        private static  string          m_szSaveCurrentBiosPath;

        /// <summary>
        /// Page tag of the running job; the completion handler and DeleteBiosTempFile branch on it
        /// after the job ends.
        /// </summary>
        public  static  int             m_iMainIndex;

        /// <summary>
        /// Becomes true only at the end of a successful job; the poller needs it to exit normally,
        /// and its false value after the job thread ends is what marks failure.
        /// </summary>
        private static  Boolean         m_bIsFinishProcess;

        /// <summary>
        /// After a save-for-logo job, true sends the user on to WarnMsgFrame and keeps the
        /// temporary image for that next step.
        /// </summary>
        private static  Boolean         m_bGo2WarnPage;

        /// <summary>
        /// Registry watcher made by InitCultureNotification; the finalizer and dispatcher shutdown
        /// stop it.
        /// </summary>
        private ManagementEventWatcher  m_cultureWatcher;


        /// <summary>
        /// Every string field from here on is filled by LoadResource, and HandleCultureChangeEvent
        /// refills them.
        /// </summary>
        private string                  m_szTitleFlashing;
        private string                  m_szTitleSaving;

        private string                  m_szTitleSuccess;
        private string                  m_szTitleFailed;

        private string                  m_szError;
        private string                  m_szErrPara;

        private string                  m_szInfo;
        private string                  m_szAskSaveCurrBios;

        private string                  m_szFlashStatusSaving;
        private string                  m_szFlashStatusReading;
        private string                  m_szFlashStatusWriting;
        private string                  m_szFlashStatusErasing;
        private string                  m_szFlashStatusDownloading;
        private string                  m_szFlashStatusVerifying;
        private string                  m_szFlashStatusUnknown;

        /// <summary>
        /// Takes a BIOS image path for the server-no-record, file and save-logo tags. With a
        /// negative index or an empty path it shows an error and returns before hooking Loaded or
        /// starting a thread, so the page stays idle.
        /// </summary>
        public ProgressBarFrame(Int32 iMainIndex, String initialValue)
        {
            InitializeComponent();

            LoadResource();

            if (iMainIndex < 0 || String.IsNullOrEmpty(initialValue))
            {
                CustomMessageBox.Show(m_szError, m_szErrPara, CustomMessageBoxButton.OK);
                return;
            }

            InitialVariables();

            Loaded   += new RoutedEventHandler(ProgressWindow_Loaded);
            Unloaded += new RoutedEventHandler(ProgressWindow_Unloaded);

            m_iMainIndex = iMainIndex;

            // The question and file dialog are modal on the UI thread, so the backup flag and path
            // are settled before the job thread that reads them is created.
            if (iMainIndex == (int)FB_PAGE_TAG.UPDATE_SERVER_NO_RECORD_PAGE || iMainIndex == (int)FB_PAGE_TAG.UPDATE_FILE_PAGE)
            {
                AskSaveCurrentBios();
            }

            if (iMainIndex == (int)FB_PAGE_TAG.UPDATE_SERVER_NO_RECORD_PAGE)
            {
                m_szBiosPath = initialValue;
                m_workerThread = new Thread(new ThreadStart(UpdateFromServerProc));
            }
            else if (iMainIndex == (int)FB_PAGE_TAG.UPDATE_FILE_PAGE)
            {
                m_szBiosPath = initialValue;
                m_workerThread = new Thread(new ThreadStart(UpdateFromFileProc));
            }
            else if (iMainIndex == (int)FB_PAGE_TAG.UPDATE_SERVER_SAVE_LOGO)
            {
                m_szBiosPath = initialValue;
                // Saving through this constructor finishes on the success title instead of moving
                // to the warning page.
                m_bGo2WarnPage = false;
                m_workerThread = new Thread(new ThreadStart(SaveCurrentBiosToFileProc));
            }

            // Saving shows the saving title and hides the flash warning; every other job shows the
            // flashing title with the warning.
            if (iMainIndex != (int)FB_PAGE_TAG.UPDATE_SERVER_SAVE_LOGO)
            {
                SetFlashingTitleContext();
            }
            else
            {
                this._txtSecTitle.Text = m_szTitleSaving;
                this._txtWarnMessage.Visibility = System.Windows.Visibility.Collapsed;
            }

            // The apartment state can only be set before Start; the job shows message boxes from
            // this thread.
            m_workerThread.SetApartmentState(ApartmentState.STA);
            m_workerThread.Start();
        }

        /// <summary>
        /// For UPDATE_SERVER_PAGE, bFlag true backs up the current BIOS logo into szPicPath and
        /// false flashes the temporary image. For UPDATE_SERVER_SAVE_LOGO it saves the current BIOS
        /// to the temporary image and then heads to the warning page.
        /// </summary>
        public ProgressBarFrame(Int32 iMainIndex, Boolean bFlag, String szPicPath)
        {
            InitializeComponent();

            LoadResource();

            if (iMainIndex < 0 || String.IsNullOrEmpty(szPicPath))
            {
                CustomMessageBox.Show(m_szError, m_szErrPara, CustomMessageBoxButton.OK);
                return;
            }

            InitialVariables();

            Loaded   += new RoutedEventHandler(ProgressWindow_Loaded);
            Unloaded += new RoutedEventHandler(ProgressWindow_Unloaded);

            m_iMainIndex = iMainIndex;

            if (iMainIndex == (int)FB_PAGE_TAG.UPDATE_SERVER_SAVE_LOGO || (iMainIndex == (int)FB_PAGE_TAG.UPDATE_SERVER_PAGE && bFlag == true))
            {
                this._txtSecTitle.Text = m_szTitleSaving;
                this._txtWarnMessage.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                SetFlashingTitleContext();
            }

            if (iMainIndex == (int)FB_PAGE_TAG.UPDATE_SERVER_PAGE)
            {
			    m_szPicPath = szPicPath;
                if (bFlag == true)
                {
                    m_workerThread = new Thread(new ThreadStart(FaceWizardBackupProc));
                }
                else 
                {
                    m_workerThread = new Thread(new ThreadStart(FaceWizardUploadProc));
                }
            }
            else if (iMainIndex == (int)FB_PAGE_TAG.UPDATE_SERVER_SAVE_LOGO)
            {
                String szCurrentPath = String.Empty;
                GetCurrentPath(out szCurrentPath);

                // Joined by plain concatenation, so the path is right only when the base directory
                // ends with a separator.
                m_szBiosPath = szCurrentPath + FB_FLASH_BIOS_TEMP_BIN;
                m_szPicPath = szPicPath;
		        // WarnMsgFrame later receives the picture path and this temporary image, so
		        // OnOperationCompleted does not delete the image in this case.
		        m_bGo2WarnPage = true;
                m_workerThread = new Thread(new ThreadStart(SaveCurrentBiosToFileProc));
            }

            m_workerThread.SetApartmentState(ApartmentState.STA);
            m_workerThread.Start();
        }

        /// <summary>
        /// Both paths are required. The two tags run the same job, which flashes the temporary
        /// image under the base directory rather than szBiosPath; szBiosPath is kept for
        /// DeleteBiosTempFile.
        /// </summary>
        public ProgressBarFrame(Int32 iMainIndex, String szPicPath, String szBiosPath)
        {
            InitializeComponent();

            LoadResource();

            if (iMainIndex < 0 || String.IsNullOrEmpty(szPicPath) || String.IsNullOrEmpty(szBiosPath))
            {
                CustomMessageBox.Show(m_szError, m_szErrPara, CustomMessageBoxButton.OK);
                return;
            }

            InitialVariables();

            Loaded   += new RoutedEventHandler(ProgressWindow_Loaded);
            Unloaded += new RoutedEventHandler(ProgressWindow_Unloaded);

            m_iMainIndex = iMainIndex;

            if (iMainIndex == (int)FB_PAGE_TAG.UPDATE_SERVER_NO_RECORD_PAGE || iMainIndex == (int)FB_PAGE_TAG.UPDATE_FILE_PAGE)
            {
                AskSaveCurrentBios();
            }

            m_szPicPath = szPicPath;
            m_szBiosPath = szBiosPath;
            if (iMainIndex == (int)FB_PAGE_TAG.UPDATE_SERVER_NO_RECORD_PAGE)
            {
                m_workerThread = new Thread(new ThreadStart(UpdateFromFileWithLogoProc));
            }
            else if (iMainIndex == (int)FB_PAGE_TAG.UPDATE_FILE_PAGE)
            {
                m_workerThread = new Thread(new ThreadStart(UpdateFromFileWithLogoProc));
            }

            SetFlashingTitleContext();

            m_workerThread.SetApartmentState(ApartmentState.STA);
            m_workerThread.Start();
        }

        /// <summary>
        /// Runs on the finalizer thread when the page is collected and stops the registry watcher
        /// if one was made.
        /// </summary>
        ~ProgressBarFrame()
        {
            DestroyCultureNotification();
        }

        /// <summary>
        /// The poller starts only once the page is shown, after the job thread is already running.
        /// </summary>
        void ProgressWindow_Loaded(object sender, RoutedEventArgs e)
        {
            StartWork(sender, e);
        }

        void ProgressWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            CancelWork(sender, e);
        }

        /// <summary>
        /// Runs on the UI thread after the polling loop ends. Success on an update tag navigates to
        /// the reboot question. Success on save-logo with m_bGo2WarnPage navigates to the warning
        /// page. Any other success shows the success title. Failure shows the failed title and
        /// clears the status line.
        /// </summary>
        private void OnOperationCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            m_backgroundWorker = null;
            m_workerThread = null;

            if (m_bIsFinishProcess)
            {
                if (m_iMainIndex == (int)FB_PAGE_TAG.UPDATE_SERVER_NO_RECORD_PAGE || m_iMainIndex == (int)FB_PAGE_TAG.UPDATE_FILE_PAGE)
                {
                    AskRebootFrame askRebootFrame = new AskRebootFrame();
                    this.NavigationService.Navigate(askRebootFrame);
                }
                else if (m_iMainIndex == (int)FB_PAGE_TAG.UPDATE_SERVER_SAVE_LOGO && m_bGo2WarnPage)
                {
                    WarnMsgFrame warnMsgFrame = new WarnMsgFrame((int)FB_PAGE_TAG.UPDATE_SERVER_PAGE, false, m_szPicPath, m_szBiosPath);
                    this.NavigationService.Navigate(warnMsgFrame);
                }
                else
                {
                    this._txtSecTitle.Text = m_szTitleSuccess;
                    this._txtWarnMessage.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            else
            {
                this._txtSecTitle.Text = m_szTitleFailed;
                this._txtProgressStatus.Text = "";
            }

            // The temporary image is kept only on the save-logo path that goes on to the warning
            // page, because that page flashes it next.
            if (m_iMainIndex != (int)FB_PAGE_TAG.UPDATE_SERVER_SAVE_LOGO || !m_bGo2WarnPage)
            {
                DeleteBiosTempFile();
            }
        }

        /// <summary>
        /// Runs on the UI thread; the percentage becomes the page's DataContext, so XAML bindings
        /// read it directly.
        /// </summary>
        private void ReportOperationProgress(object sender, ProgressChangedEventArgs e)
        {
            this.DataContext = e.ProgressPercentage;
	        // The closing ReportProgress(100) passes no state, so the status text is cleared at
	        // the end.
	        this._txtUpdateStatus.Text = (string)e.UserState;
        }

        /// <summary>
        /// Polls the flash library from a pool thread about every 10 ms and relays each reading to
        /// ReportOperationProgress. The loop ends on cancellation, on a finished reading after the
        /// job succeeded, or when the job thread has died without success. Exceptions are rethrown,
        /// so they reach OnOperationCompleted through e.Error.
        /// </summary>
        private void PerformLongRunningOperation(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            int i = 0;

            try
            {
                for (i = 0; ; i++)
                {
                    if (worker.CancellationPending)
                    {
                        break;
                    }

                    // Seed values passed by reference; GetProgressStatus overwrites them with the
                    // current status type, percentage and verify state.
                    int Flash_Status_Type = 1;
                    int ProgressStatus = 0;
                    int Verify_Status = 0;
                    m_FlashMgr.GetProgressStatus(ref Flash_Status_Type, ref ProgressStatus, ref Verify_Status);
                    //取得狀態
                    string status = string.Empty;
                    GetFlashStatusText(Flash_Status_Type, out status);
                    worker.ReportProgress(ProgressStatus, status);      

                    Thread.Sleep(10);

                    // Normal exit needs all four at once: 100 percent, status type 0, verify state
                    // 0 and the job's success flag.
                    if (ProgressStatus == 100 && Flash_Status_Type == 0 && Verify_Status == 0 && m_bIsFinishProcess == true)
                    {
                        break;
                    }
                    // A job thread that has ended without setting m_bIsFinishProcess failed, so
                    // polling ends too, whether or not the job cancelled it.
                    if (m_workerThread.IsAlive == false && m_bIsFinishProcess == false)
                    {
                        break;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            // i counts polling passes, not percent; a final 100 percent report is sent unless the
            // loop broke on pass index 100.
            if (i != 100)
            {
                worker.ReportProgress(100);
            }
        }

        /// <summary>
        /// Both Worker properties must be true before RunWorkerAsync, because CancelAsync and
        /// ReportProgress throw InvalidOperationException otherwise. Handlers are attached before
        /// the start so no event is missed.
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

        private void CancelWork(object sender, RoutedEventArgs e)
        {
            // The worker is null before Loaded and after completion, so cancelling then does
            // nothing.
            if (m_backgroundWorker != null)
            {
                m_backgroundWorker.CancelAsync();
            }
        }

        private void btnNextButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnBackButton_Click(object sender, RoutedEventArgs e)
        {
        }


        /// <summary>
        /// Sets the busy indicator, takes the optional backup of the current BIOS, then flashes
        /// m_szBiosPath. Each exit clears the busy indicator, and only the full path sets
        /// m_bIsFinishProcess.
        /// </summary>
        private void UpdateFromServerProc()
        {
            byte btRtn = 0;

            EnableH2RamRegistry();

            SaveCurrentBiosProc(out btRtn);
            // SaveCurrentBiosProc has already shown the error and cancelled the poller; the
            // success flag stays false.
            if (btRtn != 0)
            {
                DisableH2RamRegistry();
                return;
            }

            btRtn = m_FlashMgr.FlashBios((int)FlashMode.Flash_Update, m_szBiosPath);
            if (btRtn != 0)
            {
                String szErrMessage = string.Empty;
                GetFlashDllErrorCode(btRtn, out szErrMessage);
                CustomMessageBox.Show(m_szError, szErrMessage, CustomMessageBoxButton.OK);
                // Cancelling stops the poller on its next pass, and the completion handler then
                // shows the failed title.
                m_backgroundWorker.CancelAsync();
                DisableH2RamRegistry();
                return;
            }
            m_bIsFinishProcess = true;

            DisableH2RamRegistry();
        }

        private void UpdateFromServerWithLogoProc()
        {
        }

        /// <summary>
        /// Same steps as UpdateFromServerProc; the two tags differ only in what DeleteBiosTempFile
        /// removes afterwards.
        /// </summary>
        private void UpdateFromFileProc()
        {
            byte btRtn = 0;

            EnableH2RamRegistry();

            SaveCurrentBiosProc(out btRtn);
            if (btRtn != 0)
            {
                DisableH2RamRegistry();
                return;
            }

            btRtn = m_FlashMgr.FlashBios((int)FlashMode.Flash_Update, m_szBiosPath);
            if (btRtn != 0)
            {
                String szErrMessage = string.Empty;
                GetFlashDllErrorCode(btRtn, out szErrMessage);
                CustomMessageBox.Show(m_szError, szErrMessage, CustomMessageBoxButton.OK);
                m_backgroundWorker.CancelAsync();
                DisableH2RamRegistry();
                return;
            }
            m_bIsFinishProcess = true;

            DisableH2RamRegistry();
        }

        /// <summary>
        /// Like UpdateFromFileProc, but after the optional backup it flashes the temporary image
        /// under the base directory instead of m_szBiosPath.
        /// </summary>
        private void UpdateFromFileWithLogoProc()
        {
            byte btRtn = 0;
            String szCurrentPath = String.Empty;
            String szNewBinPath = String.Empty;
            String szErrMessage = String.Empty;

            EnableH2RamRegistry();

            SaveCurrentBiosProc(out btRtn);
            if (btRtn != 0)
            {
                DisableH2RamRegistry();
                return;
            }

            GetCurrentPath(out szCurrentPath);
            szNewBinPath = szCurrentPath + FB_FLASH_BIOS_TEMP_BIN;
		    // A missing temporary image ends the job silently, and polling stops with it.
		    if (File.Exists(szNewBinPath) == false) 
		    {
			    DisableH2RamRegistry();
			    return;
		    }

            btRtn = m_FlashMgr.FlashBios((int)FlashMode.Flash_Update, szNewBinPath);
            if (btRtn != 0)
            {
                GetFlashDllErrorCode(btRtn, out szErrMessage);
                CustomMessageBox.Show(m_szError, szErrMessage, CustomMessageBoxButton.OK);
                m_backgroundWorker.CancelAsync();
                DisableH2RamRegistry();
                return;
            }
            m_bIsFinishProcess = true;

            DisableH2RamRegistry();
        }

        /// <summary>
        /// Saves the current BIOS to m_szBiosPath without any backup step; the constructors point
        /// that path either at a caller path or at the temporary image.
        /// </summary>
        private void SaveCurrentBiosToFileProc()
        {
            byte btRtn = 0;

            EnableH2RamRegistry();

            btRtn = m_FlashMgr.SaveBios((int)FlashMode.Flash_Save, m_szBiosPath);
            if (btRtn != 0)
            {
                String szErrMessage = string.Empty;
                GetFlashDllErrorCode(btRtn, out szErrMessage);
                CustomMessageBox.Show(m_szError, szErrMessage, CustomMessageBoxButton.OK);
                m_backgroundWorker.CancelAsync();
                DisableH2RamRegistry();
                return;
            }
            m_bIsFinishProcess = true;

            DisableH2RamRegistry();
        }

        /// <summary>
        /// Flashes the temporary image under the base directory. A missing image returns before the
        /// busy indicator is set, so no cleanup is needed, and the poller stops when this thread
        /// ends.
        /// </summary>
        private void FaceWizardUploadProc()
        {
            byte btRtn = 0;
            String szCurrentPath = String.Empty;
            String szNewBinPath = String.Empty;
            String szErrMessage = string.Empty;

            GetCurrentPath(out szCurrentPath);
            szNewBinPath = szCurrentPath + FB_FLASH_BIOS_TEMP_BIN;
            if (File.Exists(szNewBinPath) == false)
            {
                return;
            }

            EnableH2RamRegistry();

            btRtn = m_FlashMgr.FlashBios((int)FlashMode.Flash_Update, szNewBinPath);
            if (btRtn != 0)
            {
                GetFlashDllErrorCode(btRtn, out szErrMessage);
                CustomMessageBox.Show(m_szError, szErrMessage, CustomMessageBoxButton.OK);
                m_backgroundWorker.CancelAsync();
                DisableH2RamRegistry();
                return;
            }
            m_bIsFinishProcess = true;

            DisableH2RamRegistry();
        }

        /// <summary>
        /// Saves the current BIOS to the temporary image, extracts its logo next to it, then moves
        /// the single extracted file to m_szPicPath. Each failure shows a localized message,
        /// cancels the poller and clears the busy indicator.
        /// </summary>
        private void FaceWizardBackupProc()
        {
            byte btRtn = 0;
            String szCurrentPath = String.Empty;

            String szSavedBinPath = String.Empty;
            String szTempBiosLogoPath = String.Empty;
            String szErrMessage = String.Empty;

            GetCurrentPath(out szCurrentPath);
            szSavedBinPath = szCurrentPath + FB_FLASH_BIOS_TEMP_BIN;
            szTempBiosLogoPath = szCurrentPath + FB_TEMP_BIOS_LOGO;

            EnableH2RamRegistry();

            btRtn = m_FlashMgr.SaveBios((int)FlashMode.Flash_Save, szSavedBinPath);
            if (btRtn != 0)
            {
                GetFlashDllErrorCode(btRtn, out szErrMessage);
                CustomMessageBox.Show(m_szError, szErrMessage, CustomMessageBoxButton.OK);
                m_backgroundWorker.CancelAsync();
                DisableH2RamRegistry();
                return;
            }

            // Removes an earlier file with exactly this name before extraction writes a new one.
            if (File.Exists(szTempBiosLogoPath))
            {
                File.Delete(szTempBiosLogoPath);
            }

            ChangeLogoMgr clm = new ChangeLogoMgr();

            // The extractor's status is narrowed to a byte and then translated by
            // GetChangeLogoErrorCode.
            btRtn = (byte)clm.ExtractLogo(szSavedBinPath, szTempBiosLogoPath);
            if (btRtn != 0)
            {
                GetChangeLogoErrorCode(btRtn, out szErrMessage);
                CustomMessageBox.Show(m_szError, szErrMessage, CustomMessageBoxButton.OK);
                m_backgroundWorker.CancelAsync();
                DisableH2RamRegistry();
                return;
            }

            // The extractor picks the extension, so the result is found by pattern.
            // Directory.GetFiles returns full paths, which are never empty, so iCount ends equal
            // to the number of matches.
            string[] files = System.IO.Directory.GetFiles(szCurrentPath, FB_TEMP_BIOS_LOGO + ".*");
            int iCount = 0;
            foreach (string f in files)
            {
                if (!String.IsNullOrEmpty(f))
                {
                    szTempBiosLogoPath = f;
                    iCount = iCount + 1;
                }
            }

            // Zero or several matches count as an error with code 2, and every match is deleted.
            if (iCount != 1)
            {
                GetChangeLogoErrorCode(2, out szErrMessage);
                CustomMessageBox.Show(m_szError, szErrMessage, CustomMessageBoxButton.OK);
                foreach (string f in files)
                {
                    File.Delete(f);
                }
                m_backgroundWorker.CancelAsync();
                DisableH2RamRegistry();
                return;
            }

            // File.Move throws when the destination exists, so any old picture is deleted first.
            if (File.Exists(m_szPicPath))
            {
                File.Delete(m_szPicPath);
            }

            File.Move(szTempBiosLogoPath, m_szPicPath);

            if (File.Exists(szTempBiosLogoPath))
            {
                File.Delete(szTempBiosLogoPath);
            }

            m_bIsFinishProcess = true;

            DisableH2RamRegistry();
        }

        /// <summary>
        /// Runs on the job thread. retVal stays 0 when no backup was requested; a non-zero SaveBios
        /// result is returned after its message is shown and the poller is cancelled.
        /// </summary>
        private void SaveCurrentBiosProc(out byte retVal)
        {
            retVal = 0;
            if (m_bSaveCurrentBiosFlag == true)
            {
                retVal = m_FlashMgr.SaveBios((int)FlashMode.Flash_Save, m_szSaveCurrentBiosPath);
                if (retVal != 0)
                {
                    String szErrMessage = string.Empty;
                    GetFlashDllErrorCode(retVal, out szErrMessage);
                    CustomMessageBox.Show(m_szError, szErrMessage, CustomMessageBoxButton.OK);
                    m_backgroundWorker.CancelAsync();
                    return;
                }
            }
        }

        /// <summary>
        /// OK leads to the file dialog; any other answer turns the backup off.
        /// </summary>
        private void AskSaveCurrentBios()
        {
            if (CustomMessageBoxResult.OK != CustomMessageBox.Show(m_szInfo, m_szAskSaveCurrBios, CustomMessageBoxButton.OKCancel))
            {
                m_bSaveCurrentBiosFlag = false;
            }
            else
            {
                m_bSaveCurrentBiosFlag = true;
                DisplaySaveFileDialog();
            }
        }

        /// <summary>
        /// Cancelling the dialog turns the backup off and clears its path; an accepted name becomes
        /// the backup target.
        /// </summary>
        private void DisplaySaveFileDialog()
        {
            try
            {
                var win = Window.GetWindow(this);

                CustomSaveFileDialog dlg = new CustomSaveFileDialog(win);
                dlg.Title = STR_MESSAGEBOX_TITLE;
                // Suggests a file named bios with the .bin extension added by default.
                dlg.FileName = "bios";
                dlg.DefaultExt = ".bin";
                dlg.Filter = "*.bin|*.rom |*.dat|*.*";
                

                Nullable<bool> result = dlg.ShowDialog();
                if (result == false)
                {
                    m_bSaveCurrentBiosFlag = false;
                    m_szSaveCurrentBiosPath = "";
                    return;
                }

                m_szSaveCurrentBiosPath = dlg.FileName;
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Runs after validation and before the job thread is created: it locks the navigation
        /// buttons and resets the shared statics left over from any earlier page.
        /// </summary>
        private void InitialVariables()
        {
            this._btnBackSetting.IsEnabled = false;
            this._btnNextSetting.IsEnabled = false;

            m_bIsFinishProcess = false;
            m_bGo2WarnPage = false;

            m_szPicPath = String.Empty;
            m_szBiosPath = String.Empty;


            // A new FlashMgr per page, so progress readings come from this page's job.
            m_FlashMgr = new FlashMgr();
        }

        private void SetFlashingTitleContext()
        {
            this._txtSecTitle.Text = m_szTitleFlashing;
            this._txtWarnMessage.Visibility = System.Windows.Visibility.Visible;
        }

        private void GetCurrentPath(out string currPath)
        {
            currPath = AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// Maps a status code from GetProgressStatus to localized text: Idle gives an empty line,
        /// and an unlisted code gives the literal "Unknow ..." rather than m_szFlashStatusUnknown.
        /// </summary>
        private void GetFlashStatusText(int index, out string status)
        {
            switch (index)
            {
                case (int)FlashStatus.Idle:
                    {
                        status = "";
                    }
                    break;
                case (int)FlashStatus.Saving:
                    {
                        status = m_szFlashStatusSaving;
                    }
                    break;
                case (int)FlashStatus.Reading:
                    {
                        status = m_szFlashStatusReading;
                    }
                    break;
                case (int)FlashStatus.Writing:
                    {
                        status = m_szFlashStatusWriting;
                    }
                    break;
                case (int)FlashStatus.Erasing:
                    {
                        status = m_szFlashStatusErasing;
                    }
                    break;
                case (int)FlashStatus.Downloading:
                    {
                        status = m_szFlashStatusDownloading;
                    }
                    break;
                case (int)FlashStatus.Verifying:
                    {
                        status = m_szFlashStatusVerifying;
                    }
                    break;
                default:
                    {
                        status = "Unknow ...";
                    }
                    break;
            }
        }

        /// <summary>
        /// Removes the temporary image under the base directory, and for the server-no-record tag
        /// also the image at m_szBiosPath.
        /// </summary>
        private void DeleteBiosTempFile()
        {
            String szCurrentPath = String.Empty;
            String szTempBiosPath = String.Empty;

            GetCurrentPath(out szCurrentPath);
            szTempBiosPath = szCurrentPath + FB_FLASH_BIOS_TEMP_BIN;

            if (File.Exists(szTempBiosPath))
            {
                File.Delete(szTempBiosPath);
            }
            if (m_iMainIndex == (int)FB_PAGE_TAG.UPDATE_SERVER_NO_RECORD_PAGE && File.Exists(m_szBiosPath))
            {
                File.Delete(m_szBiosPath);
            }
        }

        /// <summary>
        /// Codes 1 through 8 map to a resource key, e.g. 3 becomes "FlashDllError/Err3"; any other
        /// code, or a key with no text, yields "Unknow ...".
        /// </summary>
        private void GetFlashDllErrorCode(int index, out string status)
        {
            string rpath = string.Empty;
            string val = string.Empty;

            MultiLanguageResource ml = new MultiLanguageResource(this);

            if (index >= 1 && index < 9)
            {
                rpath = "FlashDllError/Err" + index.ToString();
                ml.GetString(MessageType.Errors, rpath, out val);
            }

            if (String.IsNullOrEmpty(val))
            {
                val = "Unknow ...";
            }

            status = val;
        }


        /// <summary>
        /// Only codes from I_CL_ERR_NO_CHANGE up to but not including I_CL_ERR_MAX are looked up.
        /// The six listed codes share the key ChangeLogoError/Err15, and any other code in range
        /// uses ChangeLogoError/Err plus its decimal value; a missing text becomes "Unknow ...".
        /// </summary>
        private void GetChangeLogoErrorCode(byte dwErrCode, out string status)
        {
            string rpath = string.Empty;
            string val = string.Empty;

            MultiLanguageResource ml = new MultiLanguageResource(this);

            if (dwErrCode >= (byte)ChangeLogoMgr.ChangeLogoInternalErr.I_CL_ERR_NO_CHANGE && dwErrCode < (byte)ChangeLogoMgr.ChangeLogoInternalErr.I_CL_ERR_MAX)
            {
                if(dwErrCode == (byte)ChangeLogoMgr.ChangeLogoInternalErr.I_CL_ERR_INVALID_PFAT ||
                    dwErrCode == (byte)ChangeLogoMgr.ChangeLogoInternalErr.I_CL_ERR_INVALID_LOGO ||
                    dwErrCode == (byte)ChangeLogoMgr.ChangeLogoInternalErr.I_CL_ERR_README_FILE ||
                    dwErrCode == (byte)ChangeLogoMgr.ChangeLogoInternalErr.I_CL_ERR_INSTL_FILE ||
                    dwErrCode == (byte)ChangeLogoMgr.ChangeLogoInternalErr.I_CL_ERR_CFG_FILE ||
                    dwErrCode == (byte)ChangeLogoMgr.ChangeLogoInternalErr.I_CL_ERR_CTD_FILE)
                {
                    rpath = "ChangeLogoError/Err15";
                }else{
                    rpath = "ChangeLogoError/Err" + dwErrCode.ToString();
                }

                ml.GetString(MessageType.Errors, rpath, out val);
            }

            if (String.IsNullOrEmpty(val))
            {
                val = "Unknow ...";
            }

            status = val;
        }


        /// <summary>
        /// Returns at once if a watcher already exists. Otherwise it watches a single registry
        /// value through WMI and reloads the strings when it changes; a ManagementException is
        /// swallowed, so the page then runs without these notifications.
        /// </summary>
        private void InitCultureNotification()
        {
            // bullet proof
            if (m_cultureWatcher != null)
                return;

            try
            {
                WqlEventQuery q;

                //WMI event query to look for a change of the language value
                q = new WqlEventQuery("SELECT * FROM RegistryValueChangeEvent WHERE " + "Hive='HKEY_LOCAL_MACHINE' AND " + @"KeyPath='SOFTWARE\\NORRANO\\AppCenter' AND " + "ValueName='Lang'");
                
                //Initialize the object searcher with the query it is supposed to execute
                m_cultureWatcher = new ManagementEventWatcher(q);

                Console.WriteLine("Waiting for an event...");

                // Set up the delegate that will handle the change event.
                m_cultureWatcher.EventArrived += new EventArrivedEventHandler(HandleCultureChangeEvent);
                // Stops the watcher when the UI dispatcher shuts down, as well as in the
                // finalizer.
                this.Dispatcher.ShutdownStarted += this.Dispatcher_ShutdownStarted;
                
                // Start listening for change events
                m_cultureWatcher.Start();
            }
            catch (ManagementException)
            {
            }
        }

        private void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            DestroyCultureNotification();
        }

        /// <summary>
        /// Stops the watcher but keeps the reference, so a later InitCultureNotification call
        /// returns early without restarting it.
        /// </summary>
        private void DestroyCultureNotification()
        {
            if (m_cultureWatcher != null)
                m_cultureWatcher.Stop();
        }

        /// <summary>
        /// Runs on a WMI thread. It refills only the string fields; text already on screen keeps
        /// its old language, and any failure is ignored.
        /// </summary>
        private void HandleCultureChangeEvent(object sender, EventArrivedEventArgs e)
        {
            try
            {
                // re-read resources.
                LoadResource();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Called first in every constructor, so m_szError and m_szErrPara exist before argument
        /// validation may need them.
        /// </summary>
        private void LoadResource()
        {
            MultiLanguageResource ml = new MultiLanguageResource(this);
            ml.GetString(MessageType.Notifications, "ProgressBar/TitleFlashing", out m_szTitleFlashing);
            ml.GetString(MessageType.Notifications, "ProgressBar/TitleSaving", out m_szTitleSaving);
            ml.GetString(MessageType.Notifications, "ProgressBar/TitleSuccess", out m_szTitleSuccess);
            ml.GetString(MessageType.Notifications, "ProgressBar/TitleFailed", out m_szTitleFailed);
            ml.GetString(MessageType.Notifications, "ProgressBar/Info", out m_szInfo);
            ml.GetString(MessageType.Notifications, "ProgressBar/AskSaveCurrBios", out m_szAskSaveCurrBios);
            ml.GetString(MessageType.Notifications, "ProgressBar/FlashStatus/Saving", out m_szFlashStatusSaving);
            ml.GetString(MessageType.Notifications, "ProgressBar/FlashStatus/Reading", out m_szFlashStatusReading);
            ml.GetString(MessageType.Notifications, "ProgressBar/FlashStatus/Writing", out m_szFlashStatusWriting);
            ml.GetString(MessageType.Notifications, "ProgressBar/FlashStatus/Erasing", out m_szFlashStatusErasing);
            ml.GetString(MessageType.Notifications, "ProgressBar/FlashStatus/Downloading", out m_szFlashStatusDownloading);
            ml.GetString(MessageType.Notifications, "ProgressBar/FlashStatus/Verifying", out m_szFlashStatusVerifying);
            ml.GetString(MessageType.Notifications, "ProgressBar/FlashStatus/Unknow", out m_szFlashStatusUnknown);
            ml.GetString(MessageType.Errors, "Error", out m_szError);
            ml.GetString(MessageType.Errors, "ErrPara", out m_szErrPara);
        }

        /// <summary>
        /// Sets the busy flag only when it already exists, and does nothing otherwise; every job
        /// that calls this calls DisableH2RamRegistry on each later exit.
        /// </summary>
        private void EnableH2RamRegistry()
        {
            FlashBiosBusyIndicator flashBusy = new FlashBiosBusyIndicator();
            if (flashBusy.IsFlagExist())
            {
                flashBusy.EnableFlag(true);
            }
        }

        /// <summary>
        /// Mirror of EnableH2RamRegistry: clears the flag only when it exists.
        /// </summary>
        private void DisableH2RamRegistry()
        {
            FlashBiosBusyIndicator flashBusy = new FlashBiosBusyIndicator();
            if (flashBusy.IsFlagExist())
            {
                flashBusy.EnableFlag(false);
            }
        }

        /// <summary>
        /// After the user confirms, kills every process with the fixed name compared below. Returns
        /// true only if at least one was killed; cancelling returns false. rpath holds message text
        /// here, not a path.
        /// </summary>
        private bool AskCloseOtherProcess()
        {
            string rpath = string.Empty;
            string val = string.Empty;
            string msgTitle = String.Empty;
            bool bRet = false;

            MultiLanguageResource ml = new MultiLanguageResource(this);
            ml.GetString(MessageType.Errors, "Warning", out msgTitle);
            ml.GetString(MessageType.Errors, "AskKillProcess", out rpath);

            if (CustomMessageBoxResult.OK == CustomMessageBox.Show(msgTitle, rpath, CustomMessageBoxButton.OKCancel))
            {
                Process[] processes = Process.GetProcesses();
                foreach(Process p in processes)
                {
                    string processName = p.ProcessName;
                    // CompareTo is culture-sensitive; a zero result means the names match exactly.
                    if (processName.CompareTo("ThermalConsole") == 0)
                    {
                        p.Kill();
                        bRet = true;
                    }
                }
            }
            else
            {
                bRet = false;
            }
            return bRet;
        }
    }
}
