/*
 * Chooses the three-letter language code the program uses and builds the path to its language data
 * file. The base class keeps the fixed list of supported codes, checks a code against that list
 * ignoring case, builds a Language\code\data.xml style path under the current directory, and maps
 * the user's culture LCID to a code. The derived class reads the Lang value from a key in the
 * 32-bit view of HKEY_LOCAL_MACHINE and uses it only if it passes that check. Otherwise it falls
 * back to the culture mapping and finally to ENG. It also supplies a WQL query string that watches
 * the same registry value for changes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Win32;
using System.Windows.Threading;
using System.IO;
using System.Globalization;
using System.Management;

namespace FlashBios
{
    public class MultiLanguage
    {
        /// <summary>
        /// Folder and file names for RetrieveLanguageFilePath; ENG is the code used wherever a
        /// lookup fails or gives nothing usable.
        /// </summary>
        protected const string STR_LANGUAGE_FOLDER_NAME = "Language";
        protected const string STR_LANGUAGE_FILE_NAME = "data.xml";
        protected const string STR_DEFAULT_LANGUAGE = "ENG";
        /// <summary>
        /// Codes longer than this are rejected by ExamineLanguageSupport before the list is built;
        /// every supported code below has exactly three letters.
        /// </summary>
        protected const Int32 MAX_LANGUAGE_STRING_LENGTH = 3;
        
        /// <summary>
        /// These are the only codes RetrieveSupportLanguages returns and the only codes
        /// RetrieveUserEnvironmentLanguage can produce besides the default.
        /// </summary>
        private const string STR_LANGUAGE_ENGLISH = "ENG";
        private const string STR_LANGUAGE_SIMPLE_CHINESE = "CHS";
        private const string STR_LANGUAGE_TRADITIONAL_CHINESE = "CHT";
        private const string STR_LANGUAGE_GERMAN = "GER";
        private const string STR_LANGUAGE_JAPANESE = "JAP";
        private const string STR_LANGUAGE_KOREAN = "KOR";
        private const string STR_LANGUAGE_RUSSIAN = "RUS";
        private const string STR_LANGUAGE_SPANISH = "SPA";
        private const string STR_LANGUAGE_FRENCH = "FRA";
        private const string STR_LANGUAGE_SWEDISH = "SWE";
        private const string STR_LANGUAGE_ITALIAN = "ITA";
        private const string STR_LANGUAGE_PORTUGUESE = "POR";
        private const string STR_LANGUAGE_VIETNAMESE = "VIE";
        private const string STR_LANGUAGE_INDONESIAN = "IND";
        private const string STR_LANGUAGE_ARABIC = "ARA";
        private const string STR_LANGUAGE_TURKISH = "TUR";
        private const string STR_LANGUAGE_POLISH = "POL";
        private const string STR_LANGUAGE_THAI = "THA";
        private const string STR_LANGUAGE_PERSIAN = "PER";

        /// <summary>
        /// Returns true when the code matches one of the supported codes ignoring case, so "chs"
        /// matches CHS. An empty string or one longer than three characters returns false without
        /// building the list. A null argument throws on the Length check; in RetrieveLanguage that
        /// exception is caught and the finally block falls back to the culture mapping.
        /// </summary>
        protected bool ExamineLanguageSupport(string language)
        {
            bool isSupport = false;
            List<String> languageList = new List<String>();

            if (0 == language.Length) { return isSupport; }
            if (language.Length > MAX_LANGUAGE_STRING_LENGTH) { return isSupport; }

            // A fresh list is filled on every call, so the check always sees the full set of
            // codes.
            this.RetrieveSupportLanguages(ref languageList);

            foreach (string lang in languageList)
            {
                // The third argument makes the comparison case-insensitive, so "Eng" and "ENG"
                // both match.
                if (0 == string.Compare(language, lang, true))
                {
                    isSupport = true;
                    break;
                }
            }

            return isSupport;
        }

        /// <summary>
        /// Builds currentDirectory\rootFolderName\culture\xmlFileName. For example, a current
        /// directory of C:\App with Language, CHS and data.xml gives C:\App\Language\CHS\data.xml.
        /// Any empty argument leaves pFilePath empty, so callers have to test for an empty result.
        /// The method does not check whether the file exists.
        /// </summary>
        protected void RetrieveLanguageFilePath(
            string rootFolderName,
            string culture,
            string xmlFileName,
            out string pFilePath)
        {
            string strCurrentPath = string.Empty;
            string strLanguagePath = string.Empty;

            // Assigned first so the out parameter is set on every early return below.
            pFilePath = string.Empty;

            if (0 == rootFolderName.Length) { return; }
            if (0 == culture.Length) { return; }
            if (0 == xmlFileName.Length) { return; }

            // Depends on the working directory, which App.Main sets to the executable's folder at
            // startup.
            strCurrentPath = System.IO.Directory.GetCurrentDirectory();
            strLanguagePath = System.IO.Path.Combine(strCurrentPath, rootFolderName);
            strLanguagePath = System.IO.Path.Combine(strLanguagePath, culture);

            pFilePath = System.IO.Path.Combine(strLanguagePath, xmlFileName);
        }

        /// <summary>
        /// Replaces the list's contents with the 19 supported codes, sorted with the default string
        /// comparer, so the list starts with ARA and ends with VIE.
        /// </summary>
        protected void RetrieveSupportLanguages(ref List<String> pLanguageList)
        {
            // Clearing keeps a list that an earlier call already filled from ending up with
            // duplicate codes.
            if (pLanguageList.Count > 0)
            {
                pLanguageList.Clear();
            }
            pLanguageList.Add(STR_LANGUAGE_ENGLISH);
            pLanguageList.Add(STR_LANGUAGE_SIMPLE_CHINESE);
            pLanguageList.Add(STR_LANGUAGE_TRADITIONAL_CHINESE);
            pLanguageList.Add(STR_LANGUAGE_GERMAN);
            pLanguageList.Add(STR_LANGUAGE_JAPANESE);
            pLanguageList.Add(STR_LANGUAGE_KOREAN);
            pLanguageList.Add(STR_LANGUAGE_RUSSIAN);
            pLanguageList.Add(STR_LANGUAGE_SPANISH);
            pLanguageList.Add(STR_LANGUAGE_FRENCH);
            pLanguageList.Add(STR_LANGUAGE_SWEDISH);
            pLanguageList.Add(STR_LANGUAGE_ITALIAN);
            pLanguageList.Add(STR_LANGUAGE_PORTUGUESE);
            pLanguageList.Add(STR_LANGUAGE_VIETNAMESE);
            pLanguageList.Add(STR_LANGUAGE_INDONESIAN);
            pLanguageList.Add(STR_LANGUAGE_ARABIC);
            pLanguageList.Add(STR_LANGUAGE_TURKISH);
            pLanguageList.Add(STR_LANGUAGE_POLISH);
            pLanguageList.Add(STR_LANGUAGE_THAI);
            pLanguageList.Add(STR_LANGUAGE_PERSIAN);
            pLanguageList.Sort();
        }

        /// <summary>
        /// Maps CultureInfo.CurrentCulture.LCID to a code through an exact-match switch. Only the
        /// listed LCIDs are recognised, and any other value yields ENG. Every code the switch can
        /// produce is in the supported list, so the result always passes ExamineLanguageSupport.
        /// </summary>
        protected void RetrieveUserEnvironmentLanguage(
            out string culture)
        {
            string strLanguage = string.Empty;

            Int32 nLocaleID = System.Globalization.CultureInfo.CurrentCulture.LCID;

            // For example, an LCID of 3076 hits the HK case and yields CHT, 2052 yields CHS, and
            // 1031 yields GER.
            switch (nLocaleID)
            {
                case 4: // CHS neutral
                    strLanguage = STR_LANGUAGE_SIMPLE_CHINESE;
                    break;
                case 2052: // PRC
                    strLanguage = STR_LANGUAGE_SIMPLE_CHINESE;
                    break;
                case 1028: // TW
                    strLanguage = STR_LANGUAGE_TRADITIONAL_CHINESE;
                    break;
                case 4100: // SGP
                    strLanguage = STR_LANGUAGE_SIMPLE_CHINESE;
                    break;
                case 3076: // HK
                    strLanguage = STR_LANGUAGE_TRADITIONAL_CHINESE;
                    break;
                case 31748: // CHT neutral
                    strLanguage = STR_LANGUAGE_TRADITIONAL_CHINESE;
                    break;
                case 1025: // KSA
                    strLanguage = STR_LANGUAGE_ARABIC;
                    break;
                case 2049: // IRQ
                    strLanguage = STR_LANGUAGE_ARABIC;
                    break;
                case 3073: // EGY
                    strLanguage = STR_LANGUAGE_ARABIC;
                    break;
                case 4097: // LBY
                    strLanguage = STR_LANGUAGE_ARABIC;
                    break;
                case 5121: // DZA
                    strLanguage = STR_LANGUAGE_ARABIC;
                    break;
                case 6145: // MAR
                    strLanguage = STR_LANGUAGE_ARABIC;
                    break;
                case 7169: // TUN
                    strLanguage = STR_LANGUAGE_ARABIC;
                    break;
                case 8193: // OMN
                    strLanguage = STR_LANGUAGE_ARABIC;
                    break;
                case 9217: // YEM
                    strLanguage = STR_LANGUAGE_ARABIC;
                    break;
                case 10241: // SYR
                    strLanguage = STR_LANGUAGE_ARABIC;
                    break;
                case 11265: // JOR
                    strLanguage = STR_LANGUAGE_ARABIC;
                    break;
                case 12289: // LBN
                    strLanguage = STR_LANGUAGE_ARABIC;
                    break;
                case 13313: // KWT
                    strLanguage = STR_LANGUAGE_ARABIC;
                    break;
                case 14337: // UAE
                    strLanguage = STR_LANGUAGE_ARABIC;
                    break;
                case 15361: // BHR
                    strLanguage = STR_LANGUAGE_ARABIC;
                    break;
                case 16385: // QAT
                    strLanguage = STR_LANGUAGE_ARABIC;
                    break;
                case 7: // GER neutral
                    strLanguage = STR_LANGUAGE_GERMAN;
                    break;
                case 1031: // GER
                    strLanguage = STR_LANGUAGE_GERMAN;
                    break;
                case 2055: // SWI
                    strLanguage = STR_LANGUAGE_GERMAN;
                    break;
                case 3079: // GER_AT
                    strLanguage = STR_LANGUAGE_GERMAN;
                    break;
                case 4103: // GER_LU
                    strLanguage = STR_LANGUAGE_GERMAN;
                    break;
                case 5127: // GER_LI
                    strLanguage = STR_LANGUAGE_GERMAN;
                    break;
                case 10: // SPA neutral
                    strLanguage = STR_LANGUAGE_SPANISH;
                    break;
                case 2058: // SPA_MEX
                    strLanguage = STR_LANGUAGE_SPANISH;
                    break;
                case 3082: // SPA_MDN
                    strLanguage = STR_LANGUAGE_SPANISH;
                    break;
                case 4106: // SPA_GTM
                    strLanguage = STR_LANGUAGE_SPANISH;
                    break;
                case 5130: // SPA_MXC
                    strLanguage = STR_LANGUAGE_SPANISH;
                    break;
                case 6154: // SPA_GTM
                    strLanguage = STR_LANGUAGE_SPANISH;
                    break;
                case 7178: // SPA_CRI
                    strLanguage = STR_LANGUAGE_SPANISH;
                    break;
                case 8202: // SPA_PTR
                    strLanguage = STR_LANGUAGE_SPANISH;
                    break;
                case 9226: // SPA_DOM
                    strLanguage = STR_LANGUAGE_SPANISH;
                    break;
                case 10250: // SPA_CHL
                    strLanguage = STR_LANGUAGE_SPANISH;
                    break;
                case 11274: // SPA_COL
                    strLanguage = STR_LANGUAGE_SPANISH;
                    break;
                case 12298: // SPA_ARG
                    strLanguage = STR_LANGUAGE_SPANISH;
                    break;
                case 13322: // SPA_ECU
                    strLanguage = STR_LANGUAGE_SPANISH;
                    break;
                case 14346: // SPA_URY
                    strLanguage = STR_LANGUAGE_SPANISH;
                    break;
                case 15370: // SPA_PRY
                    strLanguage = STR_LANGUAGE_SPANISH;
                    break;
                case 16394: // SPA_BOL
                    strLanguage = STR_LANGUAGE_SPANISH;
                    break;
                case 17418: // SPA_SLV
                    strLanguage = STR_LANGUAGE_SPANISH;
                    break;
                case 18442: // SPA_HTI
                    strLanguage = STR_LANGUAGE_SPANISH;
                    break;
                case 19466: // SPA_NIC
                    strLanguage = STR_LANGUAGE_SPANISH;
                    break;
                case 20490: // SPA_PRI
                    strLanguage = STR_LANGUAGE_SPANISH;
                    break;
                case 1036: // FRA
                    strLanguage = STR_LANGUAGE_FRENCH;
                    break;
                case 2060: // FRA_BEL
                    strLanguage = STR_LANGUAGE_FRENCH;
                    break;
                case 3084: // FRA_CAN
                    strLanguage = STR_LANGUAGE_FRENCH;
                    break;
                case 4108: // FRA_SWI
                    strLanguage = STR_LANGUAGE_FRENCH;
                    break;
                case 5132: // FRA_LUX
                    strLanguage = STR_LANGUAGE_FRENCH;
                    break;
                case 1040: // ITA
                    strLanguage = STR_LANGUAGE_ITALIAN;
                    break;
                case 2064: // ITA_SWI
                    strLanguage = STR_LANGUAGE_ITALIAN;
                    break;
                case 17: // JAP neutral
                    strLanguage = STR_LANGUAGE_JAPANESE;
                    break;
                case 1041: // JAP
                    strLanguage = STR_LANGUAGE_JAPANESE;
                    break;
                case 18: // KOR neutral
                    strLanguage = STR_LANGUAGE_KOREAN;
                    break;
                case 1042: // KOR
                    strLanguage = STR_LANGUAGE_KOREAN;
                    break;
                case 1045: // POL
                    strLanguage = STR_LANGUAGE_POLISH;
                    break;
                case 1046: // POR
                    strLanguage = STR_LANGUAGE_PORTUGUESE;
                    break;
                case 2070: // POR_POR
                    strLanguage = STR_LANGUAGE_PORTUGUESE;
                    break;
                case 25: // RUS neutral
                    strLanguage = STR_LANGUAGE_RUSSIAN;
                    break;
                case 1049: // RUS
                    strLanguage = STR_LANGUAGE_RUSSIAN;
                    break;
                case 1053: // SWE
                    strLanguage = STR_LANGUAGE_SWEDISH;
                    break;
                case 2077: // SWE_FIN
                    strLanguage = STR_LANGUAGE_SWEDISH;
                    break;
                case 1054: // THA
                    strLanguage = STR_LANGUAGE_THAI;
                    break;
                case 1055: // TUR
                    strLanguage = STR_LANGUAGE_TURKISH;
                    break;
                case 1057: // IND
                    strLanguage = STR_LANGUAGE_INDONESIAN;
                    break;
                case 1066: // VIN
                    strLanguage = STR_LANGUAGE_VIETNAMESE;
                    break;
                case 1065: // PER
                    strLanguage = STR_LANGUAGE_PERSIAN;
                    break;

                // Cultures that are not listed fall back to English, so the out parameter is never
                // left empty.
                default:
                    strLanguage = STR_DEFAULT_LANGUAGE;
                    break;
            }
            culture = strLanguage;
        }
    }

    /// <summary>
    /// Resolves the active language from the registry with fallbacks. The constants below name the
    /// same key twice: once as a normal registry path and once with its backslashes doubled for use
    /// inside a WQL string literal.
    /// </summary>
    public class MultiLanguagePath : MultiLanguage
    {
        const string REG_APP_CENTER_KEY = @"SOFTWARE\NORRANO\AppCenter";
        const string REG_WQL_HIV = "HKEY_LOCAL_MACHINE";
        /// <summary>
        /// WQL string literals treat a backslash as an escape character, so each separator is
        /// doubled here, while REG_APP_CENTER_KEY goes straight to the registry API.
        /// </summary>
        const string REG_WQL_APP_CENTER_KEY = @"SOFTWARE\\NORRANO\\AppCenter";
        const string REG_LANGUAGE_NAME = "Lang";

        public MultiLanguagePath()
        {
        }

        /// <summary>
        /// Produces a WQL event query for RegistryValueChangeEvent that matches changes to the Lang
        /// value under the key above in HKEY_LOCAL_MACHINE. The hive, key path and value name are
        /// inserted through string.Format from the constants.
        /// </summary>
        public void GetWqlSyntaxForRegisterKeyPath(out string pWqlSyntax)
        {
            pWqlSyntax = string.Format("SELECT * FROM RegistryValueChangeEvent " +
                          "WHERE Hive='{0}' " +
                          "AND KeyPath='{1}' " +
                          "AND ValueName='{2}'", REG_WQL_HIV, REG_WQL_APP_CENTER_KEY, REG_LANGUAGE_NAME);
        }

        /// <summary>
        /// Exposes the protected list builder; the passed list is cleared and refilled with the
        /// sorted codes.
        /// </summary>
        public void GetSupportLanguages(ref List<String> pLanguageList)
        {
            this.RetrieveSupportLanguages(ref pLanguageList);
        }

        /// <summary>
        /// Public entry point to RetrieveLanguage. The result is always a supported code, matched
        /// ignoring case, so a registry value written as chs is returned as chs.
        /// </summary>
        public void GetLanguage(out string pLanguage)
        {
            this.RetrieveLanguage(out pLanguage);
        }

        /// <summary>
        /// Returns true only when the key opens in the 32-bit registry view and its Lang value is a
        /// non-empty string. A missing key, a missing value or a value that is not a string raises
        /// an exception inside the try, and the catch leaves the result false.
        /// </summary>
        public bool IsRegisterKeyExist()
        {
            bool res = false;
            String lang = string.Empty;

            try
            {
                using RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                using RegistryKey appCenterKey = localKey.OpenSubKey(REG_APP_CENTER_KEY);
                lang = (string)appCenterKey.GetValue(REG_LANGUAGE_NAME);

                res = (0 < lang.Length) ? true : false;
            }
            catch (Exception)
            {

            }

            return res;
        }

        /// <summary>
        /// Resolves the language in three steps. A registry Lang value that is a supported code is
        /// used as is. A Lang value that exists but is not supported gives ENG. When no Lang string
        /// is read, the current culture's code is used, checked against the list with ENG as the
        /// last fallback. For example, a Lang of XYZ returns ENG and not the culture code, because
        /// the finally block only overrides when the registry string is null or empty.
        /// </summary>
        private void RetrieveLanguage(
           out string pLanguage)
        {
            string strBiosLanguageFromApp = string.Empty;

            // Preset so that the early return for an unsupported registry value still yields ENG.
            pLanguage = MultiLanguage.STR_DEFAULT_LANGUAGE;

            try
            {
                using RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

                using RegistryKey currentUserKey = localKey.OpenSubKey(REG_APP_CENTER_KEY);
                // If the key is missing, the call on the null key object throws. If the value is
                // missing, the string stays null, and ExamineLanguageSupport then throws on it. In
                // both cases strBiosLanguageFromApp ends up null or empty, which sends the finally
                // block to the culture fallback.
                strBiosLanguageFromApp = (string)currentUserKey.GetValue(REG_LANGUAGE_NAME);

                // App setting is illegal. Don't care about the scenario here.
                if (!this.ExamineLanguageSupport(strBiosLanguageFromApp))
                {
                    // The finally block still runs after this return but skips its fallback,
                    // because the string is not empty.
                    return;
                }

                pLanguage = strBiosLanguageFromApp;
            }
            catch (System.Exception)
            {
                // Platform does not support language items... Do nothing.
            }
            finally
            {
                // Runs on every path, including the early return and any caught exception. The
                // test depends on whether a registry string was read, not on whether that string
                // was accepted.
                if (string.IsNullOrEmpty(strBiosLanguageFromApp))
                {
                    string strCulture = string.Empty;
                    this.RetrieveUserEnvironmentLanguage(out strCulture);

                    if (!this.ExamineLanguageSupport(strCulture))
                    {
                        strCulture = STR_DEFAULT_LANGUAGE;
                    }

                    pLanguage = strCulture;
                }
            }
        }
    }
}
