/*
 * Runs a flash update on a page and reports it to the user. The constructor checks the request and
 * starts a dedicated STA thread for either a server or a file update. When the page loads, it
 * opens a MahApps progress dialog and then starts a BackgroundWorker, which keeps reporting
 * progress until the thread sets the shared m_bIsFinishProcess flag or the work is cancelled. The
 * thread procedures reach the UI only through static fields and Dispatcher.BeginInvoke message
 * boxes. When the worker completes, its handler closes the dialog and, depending on the outcome
 * flags, runs the ME flash step, navigates to another page, or shows a success or failure title.
 */
using Norrano;
using Norrano.EnvironmentControl.LowPinCount;
using Norrano.MetroControls;
using Norrano.MultiLanguage;
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using FlashBios.Dialog;
using Norrano.EasyTune;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System.ServiceProcess;

namespace FlashBios.Features
{
    public partial class ProgressBarFrame4Capsule : UserControl
    {
        #region Members

        /// <summary>
        /// Created anew in InitialVariables for each page that passes the constructor's parameter
        /// check.
        /// </summary>
        fblib.FlashMgr m_FlashMgr;
        /// <summary>
        /// Runs UpdateFromServerProc or UpdateFromFileProc. It stays null when the constructor
        /// rejects its input, and OnOperationCompleted clears it.
        /// </summary>
        Thread m_workerThread = null;

        // information
        static private FrameIndex m_MainIndex;
        /// <summary>
        /// These fields are static, so every instance of this page shares them. The worker thread
        /// writes them and the UI thread reads them. A new page resets them in InitialVariables and
        /// again in the constructor.
        /// </summary>
        static private string m_szPicPath;
        static private string m_szBiosPath;
        /// <summary>
        /// Outcome flag. The thread procedures set it true only when neither a flash error text nor
        /// an exception message was produced. PerformLongRunningOperation stops on it, and
        /// OnOperationCompleted and btnNextButton_Click branch on it.
        /// </summary>
        static private bool m_bIsFinishProcess;
        /// <summary>
        /// Reset to false in InitialVariables. OnOperationCompleted reads it to choose the face
        /// warning page for a SaveFile run.
        /// </summary>
        static private bool m_bGo2WarnPage;

        // metro style
        private BackgroundWorker m_backgroundWorker;

        //set to main window
        private System.Windows.Controls.Frame m_frameSettingArea;

        /// <summary>
        /// Set by ShowProgressDialog once the dialog is shown and cleared by HideProgressDialog.
        /// ReportOperationProgress writes through it, so progress reports rely on the dialog having
        /// opened first.
        /// </summary>
        private MahApps.Metro.Controls.Dialogs.ProgressDialogController m_mahProgressController;

        #region MultiLanguage
        //label
        private string m_szTitleFlashing = null;
        private string m_szTitleSaving = null;
        private string m_szTitleSuccess = null;
        private string m_szTitleFailed = null;

        //message
        private string m_szError = null;
        private string m_szErrPara = null;
        private string m_szInfo = null;

        //flash status
        private string m_szFlashStatusSaving = null;
        private string m_szFlashStatusReading = null;
        private string m_szFlashStatusWriting = null;
        private string m_szFlashStatusErasing = null;
        private string m_szFlashStatusDownloading = null;
        private string m_szFlashStatusVerifying = null;
        #endregion
        /// <summary>
        /// Static like the fields above. UpdateFromFileProc resets it on each run and raises it for
        /// return code 10, and OnOperationCompleted reads it to choose the ME message or page.
        /// </summary>
        private static bool m_bDiffMeVer { get; set; }

        #endregion
        #region Constructors
        /// <summary>
        /// mainIndex picks the update path, and initialValue is stored as m_szBiosPath. For
        /// example, UpdatefromFile with a non-empty path selects UpdateFromFileProc, while SaveFile
        /// or an empty string shows the parameter error box and leaves the page inert.
        /// </summary>
        public ProgressBarFrame4Capsule(FrameIndex mainIndex, string initialValue)
        {
            InitializeComponent();
            LoadResource();

            // Strings are loaded before this check because the error box below needs m_szError and
            // m_szErrPara. On bad input (an empty value, or an index this page has no worker thread
            // for) the constructor returns early, so no Loaded/Unloaded handlers are attached and
            // no worker thread is started.
            if ((mainIndex == FrameIndex.Unknown) ||
                (string.IsNullOrEmpty(initialValue)) ||
                ((mainIndex != FrameIndex.UpdatefromServer) && (mainIndex != FrameIndex.UpdatefromFile)))
            {
                MetroMessageBox.Show(m_szErrPara, m_szError,
                                     MessageBoxButton.OK,
                                     MessageBoxImage.Error);
                return;
            } // end if ((mainIndex == FrameIndex.Unknown) ||
              //    (string.IsNullOrEmpty(initialValue)) )
              //    {

            InitialVariables();

            // Loaded opens the progress dialog and starts the BackgroundWorker. Unloaded cancels
            // it, so leaving the page ends the progress loop.
            this.Loaded += ProgressWindow_Loaded;
            this.Unloaded += ProgressWindow_Unloaded;

            // initial original bios and support functions
            m_MainIndex = mainIndex;
            if (mainIndex == FrameIndex.UpdatefromServer)
            {
                m_szBiosPath = initialValue;
                m_workerThread = new Thread(UpdateFromServerProc);
            }
            else if (mainIndex == FrameIndex.UpdatefromFile)
            {
                m_szBiosPath = initialValue;
                m_workerThread = new Thread(UpdateFromFileProc);
            } // end else if (mainIndex == FrameIndex.UpdatefromFile) {
            // Both indexes that pass the check above differ from SaveFile, so the flashing title
            // and warning text are set here for every started run.
            if (mainIndex != FrameIndex.SaveFile)
            {
                SetFlashingTitleContext();
            } // end if (mainIndex != FrameIndex.SaveFile) {

            // The worker thread is started from the constructor, before Loaded fires, so it may
            // run before m_backgroundWorker exists. The thread procedures poll for the worker for
            // that reason. m_workerThread is set only for UpdatefromServer and UpdatefromFile, the
            // only indexes the check above lets through.
            m_workerThread.SetApartmentState(ApartmentState.STA);
            m_workerThread.Start();
        }
        #endregion

        #region public function
        /// <summary>
        /// Gives the page the frame it navigates in. It must be called before the work completes,
        /// because OnOperationCompleted navigates through m_frameSettingArea on the update, ME
        /// failure and warning paths.
        /// </summary>
        public void InitialWindowFrame(System.Windows.Controls.Frame areaFrame)
        {
            m_frameSettingArea = areaFrame;
        }
        #endregion
        #region Private Functions

        private void ProgressWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // ShowProgressDialog is async void, so this call returns once the dialog request is
            // made. StartWork runs later, after the dialog has been shown.
            Dispatcher.Invoke(() => ShowProgressDialog(sender));
        }

        private void ProgressWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            // Only requests cancellation, so PerformLongRunningOperation leaves its loop at its
            // next check. A page whose worker was never created is left alone.
            CancelWork(sender, e);
        }

        /// <summary>
        /// Fills every label, status and message string once, from the constructor. A lookup that
        /// throws leaves its field empty instead of failing the page.
        /// </summary>
        private void LoadResource()
        {
            RetrieveText4MultiLanguage(MessageType.Information, "ProgressBar/TitleFlashing", out m_szTitleFlashing);
            RetrieveText4MultiLanguage(MessageType.Information, "ProgressBar/TitleSaving", out m_szTitleSaving);
            RetrieveText4MultiLanguage(MessageType.Information, "ProgressBar/TitleSuccess", out m_szTitleSuccess);
            RetrieveText4MultiLanguage(MessageType.Information, "ProgressBar/TitleFailed", out m_szTitleFailed);
            RetrieveText4MultiLanguage(MessageType.Information, "ProgressBar/Info", out m_szInfo);

            RetrieveText4MultiLanguage(MessageType.Information, "ProgressBar/FlashStatus/Saving", out m_szFlashStatusSaving);
            RetrieveText4MultiLanguage(MessageType.Information, "ProgressBar/FlashStatus/Reading", out m_szFlashStatusReading);
            RetrieveText4MultiLanguage(MessageType.Information, "ProgressBar/FlashStatus/Writing", out m_szFlashStatusWriting);
            RetrieveText4MultiLanguage(MessageType.Information, "ProgressBar/FlashStatus/Erasing", out m_szFlashStatusErasing);
            RetrieveText4MultiLanguage(MessageType.Information, "ProgressBar/FlashStatus/Downloading", out m_szFlashStatusDownloading);
            RetrieveText4MultiLanguage(MessageType.Information, "ProgressBar/FlashStatus/Verifying", out m_szFlashStatusVerifying);

            RetrieveText4MultiLanguage(MessageType.Error, "Error", out m_szError);
            RetrieveText4MultiLanguage(MessageType.Error, "ErrPara", out m_szErrPara);
        }

        /// <summary>
        /// Looks up one localised string. A blank key gives empty text at once. Otherwise a new
        /// MultiLanguageResource bound to this control, the languageXmlDataProvider resource and
        /// FlashBios.xml is built for each call and asked for the node. Any exception is swallowed
        /// and yields empty text, so callers test for empty and supply their own fallback.
        /// </summary>
        private void RetrieveText4MultiLanguage(MessageType messageType,
                                                    string textNodeName,
                                                    out string pDisplayText)
        {
            if (string.IsNullOrEmpty(textNodeName) ||
                string.IsNullOrWhiteSpace(textNodeName))
            {
                pDisplayText = string.Empty;
                return;
            } // end if (string.IsNullOrEmpty(textNodeName) ||
              //    string.IsNullOrWhiteSpace(textNodeName))

            pDisplayText = string.Empty;

            try
            {
                MultiLanguageResource multiLangRes = new MultiLanguageResource(this,
                                                                               "languageXmlDataProvider",
                                                                               "FlashBios.xml");

                multiLangRes.GetString(messageType,
                                       textNodeName,
                                       out pDisplayText);
            }
            catch
            {
                pDisplayText = string.Empty;
            } // catch
        }

        /// <summary>
        /// Returns the localised Warning title, or the literal "Warning" when the lookup gives
        /// nothing.
        /// </summary>
        private void GetWarningString(out string szWarningTitle)
        {
            RetrieveText4MultiLanguage(MessageType.Error,
                                       "Warning",
                                       out szWarningTitle);
            if (string.IsNullOrEmpty(szWarningTitle))
            {
                szWarningTitle = "Warning";
            } // end if (string.IsNullOrEmpty (szWarningTitle)) 
        }

        #region Progress Dialog function
        /// <summary>
        /// Builds the accented MahApps progress dialog on the window hosting this page. The
        /// BackgroundWorker is started only after the dialog is shown, so m_mahProgressController
        /// is set before the first progress report reaches ReportOperationProgress.
        /// </summary>
        private async void ShowProgressDialog(object sender)
        {
            string szProgMsg = string.Empty;
            RetrieveText4MultiLanguage(MessageType.Information, "AskReboot/PleaseWait", out szProgMsg);
            // The fallback also covers a lookup that hands back the key itself, compared
            // case-insensitively, so the raw key path is not shown as the dialog title.
            if ((string.IsNullOrEmpty(szProgMsg)) ||
                (string.Compare(szProgMsg, "AskReboot/PleaseWait", true) == 0))
            {
                szProgMsg = "Please wait...";
            } // end if ((string.IsNullOrEmpty(szProgMsg)) ||
              //    (string.Compare(szProgMsg, "AskReboot/PleaseWait", true) == 0))

            MahApps.Metro.Controls.Dialogs.MetroDialogSettings metroSetting = new MahApps.Metro.Controls.Dialogs.MetroDialogSettings
            {
                ColorScheme = MahApps.Metro.Controls.Dialogs.MetroDialogColorScheme.Accented,
            };

            // The localised text becomes the title and "Progress message" the first message, which
            // ReportOperationProgress replaces. false makes the dialog non-cancelable, so only
            // HideProgressDialog closes it.
            m_mahProgressController = await DialogManager.ShowProgressAsync(
                                                    Window.GetWindow(this) as MetroWindow,
                                                    szProgMsg, "Progress message",
                                                    false,
                                                    metroSetting);

            StartWork(sender, null);
        }

        /// <summary>
        /// Closes the dialog and clears the controller. When no controller is set, for instance on
        /// a second call, it returns at once.
        /// </summary>
        private async void HideProgressDialog(object sender)
        {
            if (m_mahProgressController == null)
            {
                return;
            } // end if (m_mahProgressController == null)

            await m_mahProgressController.CloseAsync();
            m_mahProgressController = null;
        }
        #endregion
        #region BackgroundWorker
        /// <summary>
        /// Runs on the UI thread, because the worker was started from it. It clears both worker
        /// references, closes the dialog without awaiting it, then branches on the static flags. A
        /// successful server or file update goes to AskRebootFrame, a failed file update caused by
        /// an ME version difference goes to MeFlashMsgFrame, and other outcomes change the titles
        /// on this page.
        /// </summary>
        private void OnOperationCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            m_backgroundWorker = null;
            m_workerThread = null;
            HideProgressDialog(sender);

            // good process
            if (m_bIsFinishProcess)
            {
                // Server and file runs share the reboot page; only the step before navigation
                // differs.
                if ((m_MainIndex == FrameIndex.UpdatefromServer) ||
                   (m_MainIndex == FrameIndex.UpdatefromFile))
                {
                    if (m_MainIndex == FrameIndex.UpdatefromServer)
                    {
                        // For a server update, the ME flash runs only if ExtractZip reports true;
                        // the reboot page follows either way.
                        IntelMeFlash executeMeObj = new IntelMeFlash();
                        if (executeMeObj.ExtractZip() == true)
                        {
                            executeMeObj.ExecuteFlash();
                        }
                    }
                    else
                    {
                        if (m_bDiffMeVer)
                        {
                            // BeginInvoke only queues the box, so the navigation below happens
                            // before the box appears rather than waiting for it.
                            this.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                MetroMessageBox.Show("Due to different ME version, please choose 'Update from Server' or use Q-Flash to update.", "Warning",
                                                     MessageBoxButton.OK,
                                                     MessageBoxImage.Exclamation);
                            }));
                        }

                    }


                    AskRebootFrame askReboot = new AskRebootFrame(m_MainIndex);
                    m_frameSettingArea.NavigationService.Navigate(askReboot);
                }
                else
                {
                    // A SaveFile run that asked for the warning step goes to WarnMsgFrame with the
                    // stored picture and BIOS paths. Any other successful run stays here, shows
                    // the success title, hides the warning line and turns the Next button into an
                    // enabled Close button.
                    if ((m_MainIndex == FrameIndex.SaveFile) &&
                        (m_bGo2WarnPage))
                    {
                        #region jump to Face Warn page
                        WarnMsgFrame modelWarn = new WarnMsgFrame(FrameIndex.FaceWizard, false, m_szPicPath, m_szBiosPath);
                        modelWarn.InitialWindowFrame(m_frameSettingArea);
                        m_frameSettingArea.NavigationService.Navigate(modelWarn);
                        #endregion
                    }
                    else
                    {
                        _txtSecTitle.Text = m_szTitleSuccess;

                        _txtWarnMessage.Visibility = Visibility.Hidden;

                        string szStatus = string.Empty;
                        RetrieveText4MultiLanguage(MessageType.Button, "Close", out szStatus);
                        _btnNextSetting.Content = szStatus;
                        _btnNextSetting.IsEnabled = true;
                    }

                } // end else if ( (m_MainIndex == FrameIndex.UpdatefromServer) || 
                  //               (m_MainIndex == FrameIndex.UpdatefromFile) )                
            } // end if (m_bIsFinishProcess) 
            else
            {
                // On failure, the ME version case flagged by UpdateFromFileProc gets its own page.
                // Other failures show the failed title and clear the status line.
                if (m_bDiffMeVer && m_MainIndex == FrameIndex.UpdatefromFile)
                {
                    MeFlashMsgFrame meFailMsg = new MeFlashMsgFrame(m_MainIndex);
                    m_frameSettingArea.NavigationService.Navigate(meFailMsg);
                }
                else
                {
                    _txtSecTitle.Text = m_szTitleFailed;
                    _txtProgressStatus.Text = "";
                }

            } // end else if (m_bIsFinishProcess)
        }

        /// <summary>
        /// Runs on the UI thread for each ReportProgress call. The percentage goes to DataContext
        /// and, scaled to 0–1, to the dialog; 100 becomes 1.0. UserState is the status text and can
        /// be null, as in the final ReportProgress(100) call, which the string casts accept.
        /// </summary>
        private void ReportOperationProgress(object sender, ProgressChangedEventArgs e)
        {
            // ProgressBar
            DataContext = e.ProgressPercentage;
            _txtUpdateStatus.Text = (string)e.UserState;
            double value = (double)e.ProgressPercentage / 100.0;
            string tmpstr = string.Format("ProgressPercentage : {0}", value);
            m_mahProgressController.SetProgress(value);
            m_mahProgressController.SetMessage((string)e.UserState);
        }

        /// <summary>
        /// Runs on a pool thread and does no flashing itself. Each cycle reports 100 percent with
        /// an empty status and sleeps 100 ms, so the bar stays full while the flash thread works.
        /// The loop ends only when cancellation is requested or m_bIsFinishProcess has become true.
        /// </summary>
        private void PerformLongRunningOperation(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            int iCycle = 0;

            try
            {
                for (iCycle = 0; ; iCycle++)
                {
                    if (worker.CancellationPending == true)
                    {
                        break;
                    } // end if (worker.CancellationPending == true)

                    int iProgress = 0;
                    int iOverall_Prog = 100;
                    int iFlashStatus = 0;

                    string szTitleStatus = string.Empty;

                    worker.ReportProgress(iOverall_Prog, szTitleStatus);
                    Thread.Sleep(100);

                    // The first three values are constants set just above, so this test depends
                    // only on m_bIsFinishProcess.
                    if ((iOverall_Prog == 100) &&
                        (iProgress == 0) &&
                        (iFlashStatus == 0) &&
                        (m_bIsFinishProcess))
                    {
                        break;
                    } // end if ( (iOverall_Prog == 100) &&
                      //           (iProgress == 0) &&
                      //           (iFlashStatus == 0) &&
                      //           (m_bIsFinishProcess) )
                } // end for (iCycle = 0; ; iCycle++) 
            } // end try
            catch (Exception)
            {
                throw;
            } // end catch (Exception)
            finally
            {
                // do nothing ...
            } // end finally

            // After the loop, a last 100 percent report is sent unless exactly 100 cycles ran. For
            // example, a loop that stopped at cycle 7 sends one more report with no status text.
            if (iCycle != 100)
            {
                worker.ReportProgress(100);
            } // end if (iCycle != 100)
        }

        /// <summary>
        /// Builds a fresh worker for each run, with cancellation and progress enabled. Because it
        /// is created and started on the UI thread, ProgressChanged and RunWorkerCompleted are
        /// raised there, so their handlers can touch controls directly. Storing it in
        /// m_backgroundWorker is also what the thread procedures poll for.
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
        /// Cancellation only sets CancellationPending. RunWorkerCompleted still fires once DoWork
        /// returns, so OnOperationCompleted runs after a cancel as well.
        /// </summary>
        private void CancelWork(object sender, RoutedEventArgs e)
        {
            if (m_backgroundWorker != null)
            {
                m_backgroundWorker.CancelAsync();
            } // end if (m_backgroundWorker != null) 
        }
        #endregion
        #endregion

        #region EventHandler
        /// <summary>
        /// Closes the whole application with exit code 0, but only after a successful run; before
        /// that the click does nothing.
        /// </summary>
        private void btnNextButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_bIsFinishProcess)
            {
                Environment.Exit(0);
            }
        }

        private void btnBackButton_Click(object sender, RoutedEventArgs e)
        {
        }
        #endregion


        #region Flash Bios Function
        /// <summary>
        /// thread function only...
        /// </summary>
        private void UpdateFromServerProc()
        {
            // byRet holds the flash return code. Zero counts as success; a nonzero value takes the
            // error branch below.
            byte byRet = 0;
            string szErrTxt = string.Empty;
            string szErrOrg = string.Empty;
            string szUpdateErrString = string.Empty;

            try
            {

                if (byRet != 0)
                {
                    GetFlashDllErrorCode(byRet, out szUpdateErrString);

                    // Waits up to 20 × 100 ms, about two seconds, for Loaded to create the
                    // BackgroundWorker, then up to another two seconds for it to become busy. This
                    // thread starts in the constructor, before either exists.
                    for (int i = 0; i < 20; ++i)
                    {
                        if (m_backgroundWorker != null)
                        {
                            break;
                        } // end if (m_backgroundWorker != null)

                        System.Threading.Thread.Sleep(100);
                    } // end for (int i = 0; i < 20; ++i)

                    if (m_backgroundWorker != null)
                    {
                        for (int i = 0; i < 20; ++i)
                        {
                            if (m_backgroundWorker.IsBusy)
                            {
                                break;
                            } // end if (m_backgroundWorker.IsBusy)

                            System.Threading.Thread.Sleep(100);
                        }
                    } // end if (m_backgroundWorker != null)

                    // The box is queued to the UI thread with BeginInvoke, because this thread
                    // cannot touch controls.
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        MetroMessageBox.Show(szUpdateErrString, m_szError,
                                             MessageBoxButton.OK,
                                             MessageBoxImage.Error);
                    }));

                    // Cancelling ends the progress loop, which would otherwise keep waiting for
                    // m_bIsFinishProcess.
                    m_backgroundWorker.CancelAsync();
                    return;
                } // end if (byRet != 0) {
            } // end try
            catch (Exception ex)
            {
                szErrTxt = ex.Message;
            } // end catch (Exception ex)
            finally
            {
                // Shows the exception message whenever one was caught. As above, the box is queued
                // rather than shown from this thread.
                if ((!string.IsNullOrEmpty(szErrTxt)) ||
                    (!string.IsNullOrWhiteSpace(szErrTxt)))
                {
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        MetroMessageBox.Show(szErrTxt, m_szError,
                                             MessageBoxButton.OK,
                                             MessageBoxImage.Error);
                    }));
                } // end if ( (!string.IsNullOrEmpty(szErrTxt)) ||
                  //           (!string.IsNullOrWhiteSpace(szErrTxt)) )
            } // end finally

            // Success needs both an empty flash error text and no exception message. The result
            // goes to the shared flag that the progress loop is polling.
            if ((string.IsNullOrEmpty(szUpdateErrString)) &&
                (string.IsNullOrEmpty(szErrTxt)))
            {
                m_bIsFinishProcess = true;
            } // end if ( (string.IsNullOrEmpty(szUpdateErrString)) &&
              //           (string.IsNullOrEmpty(szErrTxt)) )
            else
            {
                m_bIsFinishProcess = false;
            } // end if ( (string.IsNullOrEmpty(szUpdateErrString)) &&
              //           (string.IsNullOrEmpty(szErrTxt)) )
        }

        private void UpdateFromFileProc()
        {

            byte byRet = 0;
            string szErrTxt = string.Empty;
            string szErrOrg = string.Empty;
            string szUpdateErrString = string.Empty;
            // Cleared first, because the flag is static and an earlier page could have left it
            // set.
            m_bDiffMeVer = false;
            try
            {

                if (byRet != 0)
                {
                    for (int i = 0; i < 20; ++i)
                    {
                        if (m_backgroundWorker != null)
                        {
                            break;
                        } // end if (m_backgroundWorker != null)

                        System.Threading.Thread.Sleep(100);
                    } // end for (int i = 0; i < 20; ++i)

                    if (m_backgroundWorker != null)
                    {
                        for (int i = 0; i < 20; ++i)
                        {
                            if (m_backgroundWorker.IsBusy)
                            {
                                break;
                            } // end if (m_backgroundWorker.IsBusy)

                            System.Threading.Thread.Sleep(100);
                        }
                    } // end if (m_backgroundWorker != null)

                    // Return code 10 marks an ME version difference. It sets an error text so the
                    // run counts as failed, raises m_bDiffMeVer and shows no box;
                    // OnOperationCompleted then navigates to MeFlashMsgFrame.
                    if (byRet == 10)
                    {
                        szUpdateErrString = "Me fail!!";
                        m_bDiffMeVer = true;
                        m_backgroundWorker.CancelAsync();
                    }
                    else
                    {
                        // Codes other than 10 are turned into localised text and shown in an error
                        // box before the worker is cancelled.
                        GetFlashDllErrorCode(byRet, out szUpdateErrString);

                        this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            MetroMessageBox.Show(szUpdateErrString, m_szError,
                                                 MessageBoxButton.OK,
                                                 MessageBoxImage.Error);
                        }));

                        if (m_backgroundWorker != null)
                        {
                            m_backgroundWorker.CancelAsync();
                        }
                    }

                } // end if (byRet != 0) 
            } // end try
            catch (Exception ex)
            {
                szErrTxt = ex.Message;
            } // end catch (Exception ex)
            finally
            {
                if ((!string.IsNullOrEmpty(szErrTxt)) ||
                    (!string.IsNullOrWhiteSpace(szErrTxt)))
                {
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        MetroMessageBox.Show(szErrTxt, m_szError,
                                             MessageBoxButton.OK,
                                             MessageBoxImage.Error);
                    }));
                } // end if( (!string.IsNullOrEmpty(szErrTxt)) ||
                  //  (!string.IsNullOrWhiteSpace(szErrTxt)) ) {
            } // end finally

            // Same rule as the server path: any flash error text, including the ME case, or any
            // exception marks the run as failed.
            if (string.IsNullOrEmpty(szUpdateErrString) &&
                string.IsNullOrEmpty(szErrTxt))
            {
                m_bIsFinishProcess = true;
            } // end if (string.IsNullOrEmpty(szUpdateErrString))
            else
            {
                m_bIsFinishProcess = false;
            } // end if (string.IsNullOrEmpty(szUpdateErrString))
        }

        #region Initial
        /// <summary>
        /// Sets the in-progress title and shows the warning text; OnOperationCompleted hides that
        /// text again on a plain success.
        /// </summary>
        private void SetFlashingTitleContext()
        {
            _txtSecTitle.Text = m_szTitleFlashing;
            _txtWarnMessage.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Disables both navigation buttons until a run finishes and resets the shared static
        /// state, which a previous page may have left set. The constructor assigns m_szBiosPath
        /// again right after this.
        /// </summary>
        private void InitialVariables()
        {
            _btnBackSetting.IsEnabled = false;
            _btnNextSetting.IsEnabled = false;
            m_bIsFinishProcess = false;
            m_bGo2WarnPage = false;
            m_szPicPath = string.Empty;
            m_szBiosPath = string.Empty;

            m_FlashMgr = new fblib.FlashMgr();
        }
        #endregion

        #region common function

        /// <summary>
        /// Maps a flash return code to a localised message. Only codes 1 to 9 are looked up, as
        /// FlashDllError/Err1 to FlashDllError/Err9; for example, 4 reads FlashDllError/Err4. Zero,
        /// negative values, 10 and above, and any code whose lookup comes back empty all get the
        /// fixed unknown-error text.
        /// </summary>
        private void GetFlashDllErrorCode(int index, out string status)
        {
            string szKey = string.Empty;
            string szValue = string.Empty;

            if ((index >= 1) && (index < 10))
            {
                szKey = "FlashDllError/Err" + index.ToString();
                RetrieveText4MultiLanguage(MessageType.Error,
                                      szKey,
                                      out szValue);
            } // end if ( (index >= 1) && (index < 10) )

            if (string.IsNullOrEmpty(szValue))
            {
                szValue = "Flash Bios unknow error.";
            } // end if (string.IsNullOrEmpty(szValue))

            status = szValue;

        }
        #endregion

        #endregion
    }
}
