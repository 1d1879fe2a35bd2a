/*
 * Reads, writes, checks and deletes registry keys and values under a given hive, always opening
 * the base key through the instance's View, so one handle stays in one registry view. Each method
 * first looks at its string arguments and quietly does nothing, or returns false, zero or an empty
 * string, when subKey or valueName is empty; a null argument fails on the Length check instead.
 * Readers open keys read-only and treat a missing key or value as "not there". Writers create the
 * subkey path when it is missing. Registry exceptions are passed on to the caller unchanged by the
 * bare rethrows.
 */
using System;
using System.Linq;
using System.Windows;
using Microsoft.Win32;


namespace Norrano.WinRegistry
{
        /// <summary>
        /// To Generate A Handle For Reading and Writing the registry store values.
        /// </summary>
        public class RegistryKeyHandle
        {
                /// <summary>
                /// RegistryView.Default follows the bitness of the running process, so a 32-bit
                /// process on 64-bit Windows sees the 32-bit view.
                /// </summary>
                public RegistryKeyHandle()
                {
                        View = RegistryView.Default;
                }

                /// <summary>
                /// Pass RegistryView.Registry64 or RegistryView.Registry32 to reach one view
                /// whatever the process bitness; View can also be changed later and affects every
                /// following call.
                /// </summary>
                public RegistryKeyHandle(RegistryView view)
                {
                        View = view;
                }

                /// <summary>
                /// To Open The Current Registry View 
                /// when access Windows registry keys (Whether If The Operating System Is The 32-Bits).
                /// </summary>
                public RegistryView View { get; set; }

                /// <summary>
                /// Determines whether the specified value name is existed in key.
                /// </summary>

                public bool IsValueNameExist(RegistryHive hKey, string subKey, string valueName)
                {
                        // Result stays false unless the subkey opens and one of its value names
                        // matches.
                        bool
                            bRetValue = false;

                        // An empty subKey would name the hive root itself, so it is treated as
                        // "not found" rather than searched.
                        if ( subKey.Length == 0 )
                        {
                                return bRetValue; //do nothing
                        }

                        if ( valueName.Length == 0 )
                        {
                                return bRetValue; //do nothing
                        }

                        try
                        {
                                using RegistryKey rootRegKey = RegistryKey.OpenBaseKey(hKey, View);

                                using RegistryKey subRegKey = rootRegKey.OpenSubKey(subKey);

                                // OpenSubKey gives null for a missing key, so a missing path
                                // answers false instead of throwing.
                                if ( subRegKey == null )
                                {
                                        return bRetValue;
                                }

                                string[] subValueNames = subRegKey.GetValueNames();

                                if ( subValueNames.Count() != 0 )
                                {
                                        foreach ( string szValueName in subValueNames )
                                        {
                                                // The match ignores case, so asking for
                                                // "biosversion" finds a value stored as
                                                // "BiosVersion"; the loop stops at the first hit.
                                                if ( String.Compare(szValueName, valueName, true) == 0 )
                                                {
                                                        bRetValue = true;
                                                        break;
                                                }
                                        }
                                }
                        }
                        catch ( Exception ex )
                        {
                                // A bare throw keeps the original stack trace, so callers see the
                                // registry error as raised.
                                throw;
                        }

                        return bRetValue;
                }

                /// <summary>
                /// Determines whether the specified subkey is existed in key.
                /// </summary>

                public bool IsSubkeyExist(RegistryHive hKey, string subKey)
                {
                        // Only checks that the key can be opened for reading; it says nothing
                        // about its values or subkeys.
                        bool
                            bRetValue = false;

                        if ( subKey.Length == 0 )
                        {
                                return bRetValue; //do nothing
                        }

                        try
                        {
                                using RegistryKey
                                    rootRegKey = RegistryKey.OpenBaseKey(hKey, View);

                                using RegistryKey
                                    subRegKey = rootRegKey.OpenSubKey(subKey);

                                // A null from OpenSubKey means the path is absent, giving false;
                                // any key object gives true.
                                bRetValue = ( subRegKey == null ? false : true );
                        }
                        catch ( Exception ex )
                        {
                                throw;
                        }

                        return bRetValue;
                }

                /// <summary>
                /// Deletes value of input subkey.
                /// </summary>

                public void DeleteValue(RegistryHive hKey, string subKey, string valueName)
                {
                        // Both names must be non-empty, otherwise the call returns without
                        // touching the registry.
                        if ( subKey.Length == 0 )
                        {
                                return; //do nothing
                        }

                        if ( valueName.Length == 0 )
                        {
                                return; //do nothing
                        }

                        try
                        {
                                RegistryKey
                                    rootRegKey = RegistryKey.OpenBaseKey(hKey, View);

                                // The key is opened writable but not created, so a missing key
                                // is left alone. DeleteValue throws ArgumentException when the
                                // value is not there.
                                RegistryKey subRegKey = rootRegKey.OpenSubKey(subKey, true);

                                // Unlike IsValueNameExist, no name lookup is done first, so the
                                // delete relies on the registry's own matching.
                                if ( subRegKey == null )
                                {
                                        return;
                                }

                                subRegKey.DeleteValue(valueName);
                        }
                        catch ( Exception ex )
                        {
                                throw;
                        }
                }

                /// <summary>
                /// Deletes for the specified key.
                /// </summary>

                public void DeleteSubKey(RegistryHive hKey, string subKey)
                {
                        // Returns without action on an empty path, which keeps the whole hive root
                        // from being passed to the tree delete.
                        if ( subKey.Length == 0 )
                        {
                                return; //do nothing
                        }

                        try
                        {
                                RegistryKey rootRegKey = RegistryKey.OpenBaseKey(hKey, View);
                                // DeleteSubKeyTree removes the key together with all its subkeys
                                // and values; a path that does not exist makes it throw
                                // ArgumentException.
                                rootRegKey.DeleteSubKeyTree(subKey);
                        }
                        catch ( Exception ex )
                        {
                                throw;
                        }
                }

                /// <summary>
                /// Creates the specified subkey. 
                /// </summary>

                public void CreateSubKey(RegistryHive hKey, string subKey)
                {
                        // Empty paths are ignored, so nothing is created at the hive root.
                        if ( subKey.Length == 0 )
                        {
                                return; //do nothing
                        }

                        try
                        {
                                RegistryKey
                                    rootRegKey = RegistryKey.OpenBaseKey(hKey, View);

                                // CreateSubKey makes every missing key along a path such as
                                // "A\\B\\C" and just opens keys that already exist.
                                rootRegKey.CreateSubKey(subKey);
                        }
                        catch ( Exception ex )
                        {
                                throw;
                        }
                }

                /// <summary>
                /// Reads the value for given key.
                /// </summary>

                public void ReadStringValue(RegistryHive hKey, string subKey, string valueName, out string pValueText)
                {
                        // The out value is set before any early return, so callers always get an
                        // empty string rather than an unset value when the key or value is
                        // missing.
                        pValueText = String.Empty; //initialized

                        if ( subKey.Length == 0 )
                        {
                                return;  //do nothing
                        }

                        if ( valueName.Length == 0 )
                        {
                                return;  //do nothing
                        }

                        try
                        {
                                using RegistryKey
                                    rootRegKey = RegistryKey.OpenBaseKey(hKey, View);

                                using RegistryKey
                                    subRegKey = rootRegKey.OpenSubKey(subKey);

                                // A missing subkey leaves pValueText empty without raising an
                                // error.
                                if ( subRegKey == null )
                                {
                                        return;
                                }

                                bool
                                        bValueNameMatch = false;

                                string[]
                                        subValueNames = subRegKey.GetValueNames();

                                // Value names are scanned here so that a missing value yields the
                                // empty default instead of a null from GetValue.
                                if ( subValueNames.Count() != 0 )
                                {
                                        foreach ( string szValueName in subValueNames )
                                        {
                                                if ( String.Compare(szValueName, valueName, true) == 0 )
                                                {
                                                        bValueNameMatch = true;
                                                        break;
                                                }
                                        }
                                }

                                if ( bValueNameMatch == false )
                                {
                                        return;
                                }

                                // The stored data is cast straight to string, so a value of
                                // another type, such as a DWORD, throws InvalidCastException.
                                pValueText = (string)subRegKey.GetValue(valueName);
                        }
                        catch ( Exception ex )
                        {
                                throw;
                        }
                }

                /// <summary>
                /// Writes a new value for given key.
                /// </summary>

                public void WriteStringValue(RegistryHive hKey, string subKey, string valueName, string valueText)
                {
                        // Empty names make the write a no-op; no key is created in that case.
                        if ( subKey.Length == 0 )
                        {
                                return;  //do nothing
                        }

                        if ( valueName.Length == 0 )
                        {
                                return;  //do nothing
                        }

                        try
                        {
                                using RegistryKey
                                    rootRegKey = RegistryKey.OpenBaseKey(hKey, View);

                                using RegistryKey
                                    subRegKey = rootRegKey.CreateSubKey(subKey);

                                // CreateSubKey opens the key writable, creating it if needed;
                                // SetValue stores the text as REG_SZ and overwrites any value of
                                // that name, whatever its type; a null valueText throws.
                                subRegKey.SetValue(valueName, valueText, RegistryValueKind.String);
                        }
                        catch ( Exception ex )
                        {
                                throw;
                        }
                }

                /// <summary>
                /// Read the DWORD value for a given key.
                /// </summary>

                public void ReadDwordValue(RegistryHive hKey, string subKey, string valueName, out uint pDwordValue)
                {
                        // Zero is the result for empty arguments, a missing key or a missing
                        // value, so callers cannot tell a stored 0 from "not there".
                        pDwordValue = 0;

                        if ( subKey.Length == 0 )
                        {
                                return;  //do nothing
                        }

                        if ( valueName.Length == 0 )
                        {
                                return;  //do nothing
                        }

                        try
                        {
                                using RegistryKey
                                    rootRegKey = RegistryKey.OpenBaseKey(hKey, View);

                                using RegistryKey
                                    subRegKey = rootRegKey.OpenSubKey(subKey);

                                if ( subRegKey == null )
                                {
                                        return;
                                }

                                bool
                                        bValueNameMatch = false;

                                string[]
                                        subValueNames = subRegKey.GetValueNames();

                                if ( subValueNames.Count() != 0 )
                                {
                                        foreach ( string szValueName in subValueNames )
                                        {
                                                if ( String.Compare(szValueName, valueName, true) == 0 )
                                                {
                                                        bValueNameMatch = true;
                                                        break;
                                                }
                                        }
                                }

                                // Only a case-insensitive name match lets the parse below run.
                                if ( bValueNameMatch == false )
                                {
                                        return;
                                }

                                // The value goes through its text form. A DWORD with the high bit
                                // set comes back as a negative int (0xFFFFFFFF reads as -1), so it
                                // is parsed as a long and its low 32 bits kept. Non-numeric text
                                // throws FormatException.
                                pDwordValue = unchecked((uint)Int64.Parse(subRegKey.GetValue(valueName, 0).ToString()));
                        }
                        catch ( Exception ex )
                        {
                                throw;
                        }
                }

                /// <summary>
                /// Writes the DWORD value for a given key.
                /// </summary>

                public void WriteDwordValue(RegistryHive hKey, string subKey, string valueName, uint dwordValue)
                {
                        // Empty names return before any key is opened or created.
                        if ( subKey.Length == 0 )
                        {
                                return;  //do nothing
                        }

                        if ( valueName.Length == 0 )
                        {
                                return;  //do nothing
                        }

                        try
                        {
                                using RegistryKey
                                    rootRegKey = RegistryKey.OpenBaseKey(hKey, View);

                                using RegistryKey
                                    subRegKey = rootRegKey.CreateSubKey(subKey);

                                // Stored as REG_DWORD, so ReadDwordValue reads it back as a
                                // number. REG_DWORD data is passed as an int, so values above
                                // Int32.MaxValue keep their bits.
                                subRegKey.SetValue(valueName, unchecked((int)dwordValue), RegistryValueKind.DWord);
                        }
                        catch ( Exception ex )
                        {
                                // Example: 0x80000000 (2147483648) is passed as int -2147483648
                                // with the same bits; ReadDwordValue reads "-2147483648", parses
                                // it as a long and keeps the low 32 bits, giving 2147483648 again.
                                throw;
                        }
                }
        }
}
