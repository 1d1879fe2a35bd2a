namespace FlashBios
{
    public enum AppFeatures
    {
        Unknown = 0,
        BiosInformation = 1,
        UpdateFromServer = 2,
        UpdateFromFile = 3,
        SaveToFie = 4,
        FaceWizard = 5
    }

    public enum FrameIndex
    {
        /// <summary>
        /// Each value is one below the AppFeatures value for the same feature. default(FrameIndex)
        /// is BIOSInformation, not Unknow.
        /// </summary>
        Unknow = -1,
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
}
