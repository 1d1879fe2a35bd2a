/*
 * Reads and writes a DWORD flag in the local-machine registry through RegistryKeyHandle, marking
 * whether a firmware flash is under way. The constructor fixes the hive and subkey once through
 * InitObjects, and each flag method reuses them. None of the methods creates the subkey or the
 * value: when either is missing, the queries return false and EnableFlag changes nothing. Registry
 * exceptions are swallowed inside the flag methods, so callers get false or a silent no-op instead
 * of an error.
 */
using System;
using Microsoft.Win32;
using Norrano.WinRegistry;

namespace Norrano.EnvironmentControl.Memory
{
    /// <summary>
    /// Tracks the FlashBiosNow DWORD under HKLM\SOFTWARE\NORRANO\Common, which marks a firmware
    /// update in progress.
    /// </summary>
    public class FlashBiosBusyIndicator
    {
        private const string REG_SUBKEY_ROOT_COMPANY = @"SOFTWARE\NORRANO";
        private const string REG_SUBKEY_DEFAULT_ROOT_FOLDER = @"Common";
        private const string REG_NAME_FLASH_BIOS_NOW = @"FlashBiosNow";
        private RegistryKeyHandle m_regKeyMgr;
        private const string REG_WQL_HIV = @"HKEY_LOCAL_MACHINE";
        

        public FlashBiosBusyIndicator()
        {
            InitObjects();
        }
 
        /// <summary>
        /// Set only by InitObjects. The protected setters let a derived class point the flag
        /// methods at another location.
        /// </summary>
        public RegistryHive HiveMemberName { get; protected set; }
        public string Subkey { get; protected set; }
        
       
        /// <summary>
        /// This reports only that the value exists, not its content: a stored 0 still gives true.
        /// Any exception, including from a null manager, gives false.
        /// </summary>
        public bool IsFlagExist()
        {
            bool bResult = false;

            try
            {
                if (m_regKeyMgr.IsSubkeyExist(HiveMemberName, Subkey) == false)
                {
                    return bResult;
                }

                bResult = m_regKeyMgr.IsValueNameExist(HiveMemberName, Subkey, REG_NAME_FLASH_BIOS_NOW);
            }
            catch
            {
                bResult = false;
            }

            return bResult;
        }


        /// <summary>
        /// Returns true only for a stored value of exactly 1. For example, 1 gives true, while 0,
        /// 2, or a missing value or subkey all give false.
        /// </summary>
        public bool IsEnableFlag()
        {
            bool bResult = false;              
            uint dReadValue = 0;

            if (m_regKeyMgr == null)
            {
                return bResult;
            }

            try
            {
                if (m_regKeyMgr.IsSubkeyExist(HiveMemberName, Subkey) == false)
                {
                    return bResult;
                }

                if (m_regKeyMgr.IsValueNameExist(HiveMemberName, Subkey, REG_NAME_FLASH_BIOS_NOW) == false)
                {
                    return bResult;
                }

                m_regKeyMgr.ReadDwordValue(HiveMemberName, Subkey, REG_NAME_FLASH_BIOS_NOW, out dReadValue);
                
                if (dReadValue == 1)
                {
                    bResult = true;
                }

            }
            catch // read fail
            {
                bResult = false;
            }

            return bResult;
        }
        
       
        /// <summary>
        /// Writes 1 for true and 0 for false, but only over a value that already exists. Write
        /// failures are ignored, so callers who need to confirm the change should read it back with
        /// IsEnableFlag.
        /// </summary>
        public void EnableFlag(bool bEnableLock)
        {
            uint dWriteValue = 0;

            if (m_regKeyMgr == null)
            {
                return;
            }

            try
            {
                if (m_regKeyMgr.IsSubkeyExist(HiveMemberName, Subkey) == false)
                {
                    return;
                }

                if (m_regKeyMgr.IsValueNameExist(HiveMemberName, Subkey, REG_NAME_FLASH_BIOS_NOW) == false)
                {
                    return;
                }

                if (bEnableLock == true)
                {
                    dWriteValue = 1;
                }
                
                m_regKeyMgr.WriteDwordValue(HiveMemberName, Subkey, REG_NAME_FLASH_BIOS_NOW, dWriteValue);
            }
            catch// modify fail
            { 
            	
            }
        }
                

        private void InitObjects()
        {
            try
            {
                if (m_regKeyMgr == null)
                {
                    // Called from the constructor, the manager is always null at this point, so
                    // this check only matters if InitObjects runs again.
                    m_regKeyMgr = new RegistryKeyHandle();
                }
                
                HiveMemberName = RegistryHive.LocalMachine;
                // Gives "SOFTWARE\NORRANO\Common". Every flag method reads this together with
                // HiveMemberName.
                Subkey = string.Format(@"{0}\{1}", REG_SUBKEY_ROOT_COMPANY, REG_SUBKEY_DEFAULT_ROOT_FOLDER);                
            }
            catch
            {
                // Rethrowing lets a failure here escape the constructor, so no instance is built
                // with a half-set hive or subkey.
                throw;    
            }
        }
    }
}
