/*
 * Shows firmware and flash-chip details in a WPF user control the first time it loads. The Loaded
 * handler defers its work to the dispatcher, creates the shared FlashMgr if needed, and calls
 * UpdateBiosInfo. Only when that returns true does it check the filled fields and call
 * UpdateFlashInfo. Each dialog takes its caption and text from a localized XML resource through
 * RetrieveText4MultiLanguage. It falls back to built-in English when the lookup gives empty text
 * or echoes the key.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Norrano.MultiLanguage;
using Norrano.MetroControls;
using fblib;

namespace FlashBios.Features
{
    public partial class BiosInfoUserControl : UserControl
    {
        /// <summary>
        /// Created lazily during the first deferred load pass and then used by both UpdateBiosInfo
        /// and UpdateFlashInfo. Both dereference it, so neither may run before that creation.
        /// </summary>
        private FlashMgr m_FlashMgr = null;

        public BiosInfoUserControl()
        {
            InitializeComponent();

            HasLoaded = false;
            Loaded += BiosInfoUserControl_Loaded;
            Unloaded += BiosInfoUserControl_Unloaded;
        }

        /// <summary>
        /// Set true on the first Loaded event, so a later Loaded event (WPF raises one again after
        /// the control is unloaded and reloaded) does not query the hardware again.
        /// </summary>
        public Boolean HasLoaded { get; protected set; }

        /// <summary>
        /// Returns false only when the reported vendor differs from the single expected string. An
        /// inactive utility flag or any exception shows a warning, still returns true and leaves
        /// the text boxes unchanged, so true means "no unsupported-board message", not "fields
        /// filled".
        /// </summary>
        private Boolean UpdateBiosInfo()
        {
            string bios_version = string.Empty;
            string bios_date = string.Empty;
            string bios_vendor = string.Empty;
            string ec_version = string.Empty;
            string warningCaption = string.Empty;

            try
            {
                RetrieveText4MultiLanguage(MessageType.MessageBoxText, "Warning", out warningCaption);
                if (string.IsNullOrEmpty(warningCaption))
                {
                    warningCaption = "Warning";
                }

                // When the flag is off, the message for error index 7 is shown instead of reading
                // firmware data.
                if (!m_FlashMgr.GetIsUtilityActiveFlag())
                {
                    GetFlashDllErrorCode(7 , out ec_version);
                    if (string.IsNullOrEmpty(ec_version))
                    {
                         ec_version = "Please update @BIOS to the latest version before updating your BIOS.";
                    }
                    MetroMessageBox.Show(ec_version, warningCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return true;
                }
                else
                {
                    m_FlashMgr.GetBiosInfo(out bios_version, out bios_date, out bios_vendor);
                }
            }
            catch (Exception ex)
            {
                MetroMessageBox.Show(ex.Message, warningCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
                return true;
            }

            // Exact string comparison: any other vendor text, even one differing only in spacing
            // or case, counts as unsupported.
            if (bios_vendor.CompareTo("AMI UEFI BIOS") != 0)
            {
                return false;
            }

            _txtBiosVersion.Text = bios_version;
            _txtBiosVendor.Text = bios_vendor;

            return true;
        }

        /// <summary>
        /// On failure the flash fields keep their previous text, and the caption lookup is done
        /// only on that failure path.
        /// </summary>
        private void UpdateFlashInfo()
        {
            string dev_vendor = "";
            string blockSize = "";

            try
            {
                m_FlashMgr.GetFlashInfo(out dev_vendor, out blockSize);
            }
            catch (Exception ex)
            {
                string warningCaption = string.Empty;

                RetrieveText4MultiLanguage(MessageType.MessageBoxText, "Warning", out warningCaption);
                if (string.IsNullOrEmpty(warningCaption))
                {
                    warningCaption = "Warning";
                }

                MetroMessageBox.Show(ex.Message, warningCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            _txtFlashMemType.Text = dev_vendor;
            _txtFlashMemSize.Text = blockSize;
        }

        private void CloseBiosWindow()
        {
            Process proc = Process.GetCurrentProcess();
            proc.Kill();
        }

        void BiosInfoUserControl_Loaded(object sender, EventArgs e)
        {
            Boolean bIsUefiBiosFlag = false;

            if (!HasLoaded)
            {
                HasLoaded = true;
                // Queued with BeginInvoke, so the hardware queries and any dialogs run after this
                // Loaded handler has returned rather than inside it.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    if (null == m_FlashMgr)
                    {
                        m_FlashMgr = new FlashMgr();
                    }
                    bIsUefiBiosFlag = false;
                    bIsUefiBiosFlag = UpdateBiosInfo();
                    if (!bIsUefiBiosFlag)
                    {
                        string messageBoxContext = string.Empty;
                        string messageBoxCaption = string.Empty;

                        RetrieveText4MultiLanguage(MessageType.MessageBoxText, "Error", out messageBoxCaption);
                        if (string.IsNullOrEmpty(messageBoxCaption))
                        {
                            messageBoxCaption = "Error";
                        }
                        RetrieveText4MultiLanguage(MessageType.MessageBoxText, "ErrOnlySupportUefi", out messageBoxContext);
                        // The lookup may hand back the key itself when no entry exists, so a
                        // case-insensitive match on the key is treated like missing text.
                        if (string.IsNullOrEmpty(messageBoxContext) || string.Compare(messageBoxContext,"ErrOnlySupportUefi",true)==0)
                        {
                            messageBoxContext = "This utility supports EXAMPLEBRAND UEFI BIOS motherboards only.";
                        }

                        MetroMessageBox.Show(messageBoxContext, messageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Warning);

                        return;
                    }

                    // Reached only when UpdateBiosInfo returned true. If both boxes still read
                    // exactly these strings, the process exits with code 0 and flash info is never
                    // read.
                    if ( 0 == _txtBiosVersion.Text.CompareTo("Message") && 0 == _txtBiosVendor.Text.CompareTo("Vendor"))
                    {
                        Environment.Exit(0);
                    }
                    UpdateFlashInfo();
                }));               
            }
        }

        void BiosInfoUserControl_Unloaded(object sender, EventArgs e)
        {
        }

        //根据纯字符标识，检索出对应的多语言文本
        private void RetrieveText4MultiLanguage(Norrano.MultiLanguage.MessageType messageType, string textNodeName, out string pDisplayText)
        {
            // Null, empty or whitespace-only names give empty text without touching the resource.
            if (string.IsNullOrEmpty(textNodeName) || string.IsNullOrWhiteSpace(textNodeName))
            {
                pDisplayText = string.Empty;
                return;
            }

            pDisplayText = string.Empty;

            try
            {
                // A new accessor is built on every call. Any failure while creating it or reading
                // the string yields empty text, so callers rely on their own English fallbacks.
                MultiLanguageResource ResAccessor = new MultiLanguageResource(this, "languageXmlDataProvider", "FlashBios.xml");
                ResAccessor.GetString(messageType, textNodeName, out pDisplayText);
            }
            catch
            {
                pDisplayText = string.Empty;
            }
        }

        /// <summary>
        /// Builds the key "FlashDllError/Err" plus the number, so 7 gives "FlashDllError/Err7".
        /// Indexes outside 1 to 9 skip the lookup and end as the unknown-error text.
        /// </summary>
        private void GetFlashDllErrorCode(int index ,out string status)
        {
            string strKeyword = string.Empty;
            string strDisplayText = string.Empty;

            if (index >= 1 && index < 10)
            {
                strKeyword = "FlashDllError/Err" + index.ToString();
                RetrieveText4MultiLanguage(MessageType.MessageBoxText, strKeyword, out strDisplayText);
            }

            // Only an echoed key for index 7 is swapped for the built-in message. For other
            // indexes an echoed key passes through unchanged, since it is not empty.
            if (strDisplayText.Equals("FlashDllError/Err7"))
            {
                strDisplayText = "Please update @BIOS to the latest version before updating your BIOS.";
            }
            if (string.IsNullOrEmpty(strDisplayText))
            {
                strDisplayText = "Flash Bios unknow error.";
            }

            status  = strDisplayText;
        }
    }
}
