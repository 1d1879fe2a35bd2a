namespace FlashBios
{
    public enum AppFeatures
    {
        Unknown = 0,
        BiosInformation = 1,
        UpdateFromServer = 2,
        UpdateFromFile = 3,
        SaveToFile = 4,
        FaceWizard = 5
    }

    public enum FrameIndex
    {
        /// <summary>
        /// Each value is one below the AppFeatures value for the same feature. default(FrameIndex)
        /// is BIOSInformation, not Unknown.
        /// </summary>
        Unknown = -1,
        BIOSInformation = 0,
        UpdatefromServer = 1,
        UpdatefromFile = 2,
        SaveFile = 3,
        FaceWizard = 4
    }

    public enum SpecialCaseValue
    {
        SC_UNKNOWN = 0,
        SC_AMDB550 = 1,
        SC_MELOCK = 2,
        /// <summary>
        /// WarnMsgFrame sends values 3, 4 and 5 to the capsule progress frame.
        /// </summary>
        SC_CAPSULE_BIOS = 3,
        SC_CAPSULE_BIOS_REALTIME_FLASH = 4, 
        SC_CAPSULE_BIOS_AMD32M = 5
    }

    /// <summary>
    /// The flow a wizard page belongs to, passed from page to page as iMainIndex.
    /// </summary>
    public enum FB_PAGE_TAG
    {
        UPDATE_SERVER_NO_RECORD_PAGE = 1,
        UPDATE_FILE_PAGE = 2,
        UPDATE_SERVER_SAVE_LOGO = 3,
        UPDATE_SERVER_PAGE = 4
    }

    public enum MessageBoxMode
    {
        MSBMF_ASK_REBOOT = 3
    }

    /// <summary>
    /// The mode FlashMgr.FlashBios and FlashMgr.SaveBios are called with.
    /// </summary>
    public enum FlashMode
    {
        Flash_Update = 2,
        Flash_Save = 3
    }

    /// <summary>
    /// The action FlashMgr.GetProgressStatus reports.
    /// </summary>
    public enum FlashStatus
    {
        Idle = 0,
        Saving = 1,
        Reading = 2,
        Writing = 3,
        Erasing = 4,
        Downloading = 5,
        Verifying = 6
    }
}
