/*
 * Wraps native BIOS and flash chip routines for callers that need plain strings and status values.
 * Each public method forwards to a private one. That method calls the native routine, writes any
 * exception message to the console and rethrows it, then turns raw values into display text. The
 * flash size in bytes becomes a megabit label, and the vendor code becomes a BIOS name. SaveBios
 * and FlashBios return the native status byte as is. Is9SeriesMB detects the chipset by reading
 * the LPC bridge's PCI IDs through the legacy CF8h/CFCh configuration ports.
 */
using System;
using System.Text;
using Interop.belrizo;

namespace fblib
{
    /// <summary>
    /// Vendor codes as returned by the native BIOS query: AWARD is 1, AMI 2, AMI UEFI 3, and
    /// BVT_MAX_FIELD (4) is an upper bound, not a vendor.
    /// </summary>
    enum BIOS_VENDOR_TYPE
    {
        BVT_AWARD = 1,
        BVT_AMI,
        BVT_AMI_UEFI,
        BVT_MAX_FIELD,
    }

    public class FlashMgr
    {
        public FlashMgr()
        {
        }

        ~FlashMgr()
        {
        }

        public void GetFlashInfo(out string szFlashType, out string szFlashSize)
        {
            RetrieveFlashInfo(out szFlashType, out szFlashSize);

            return;
        }

        public void GetBiosInfo(out string szBiosModelname, out string szBiosPartNumber, out string szBiosVendor)
        {
            RetrieveBiosInfo(out szBiosModelname, out szBiosPartNumber, out szBiosVendor);

            return;
        }

        public byte SaveBios(int mode, string szFilePath)
        {
            return SaveCurrentBios(mode, szFilePath);
        }

        public byte FlashBios(int mode, string szFilePath)
        {
            return FlashCurrentBios(mode, szFilePath);
        }

        public void GetProgressStatus(ref int iAction, ref int iProgress, ref int iFlag)
        {
            RetrieveProgressStatus(ref iAction,ref iProgress, ref iFlag );
            return;
        }

        public Boolean GetIs9SeriesMotherBoard()
        {
            return Is9SeriesMB();
        }

        private void RetrieveFlashInfo(out string szFlashType, out string szFlashSize)
        {
            uint uFlashSize = 0;
            string szSize = String.Empty;
            // Buffer with room for 80 characters, which the native call fills with the chip model
            // name.
            StringBuilder sbFlashModelName = new StringBuilder("", 80);

            try
            {
                NativeFlashBios.Get_Flash_InfoEx(sbFlashModelName, ref uFlashSize);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                throw;
            }

            // uFlashSize is a byte count and the label gives the size in bits. 0x100000 bytes is 1
            // MiB, and 8 bits per byte gives 8M bits; 0x60000 bytes, 384 KiB, gives 3M bits. Any
            // size not listed, including 0 if the call leaves it unset, reads Unknown.
            switch (uFlashSize)
            {
                case 0x100000:
                    szSize = "8M bits";
                    break;
                case 0x200000:
                    szSize = "16M bits";
                    break;
                case 0x800000:
                    szSize = "64M bits";
                    break;
                case 0x80000:
                    szSize = "4M bits";
                    break;
                case 0x60000:
                    szSize = "3M bits";
                    break;
                case 0x40000:
                    szSize = "2M bits";
                    break;
                case 0x400000:
                    szSize = "32M bits";
                    break;
                case 0x1000000:
                    szSize = "128M bits";
                    break;
                default:
                    szSize = "Unknown";
                    break;
            }

            szFlashType = sbFlashModelName.ToString();
            szFlashSize = szSize;

            return;
        }

        private void RetrieveBiosInfo(out string szBiosModelname, out string szBiosPartNumber, out string szBiosVendor)
        {
            long lVendorType = 0;
            string szVendor = String.Empty;
            StringBuilder sbName = new StringBuilder("", 80);
            // The part number buffer holds only 9 characters.
            StringBuilder sbPartNumber = new StringBuilder("", 9);

            try
            {
                NativeFlashBios.Get_Bios_InfoEx(sbName, sbPartNumber, ref lVendorType);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                throw;
            }

            // The long value is matched against int casts of the enum. Codes 1 to 3 map to names,
            // and any other value, including the initial 0, gives Unknown BIOS.
            switch (lVendorType)
            {
                case (int)BIOS_VENDOR_TYPE.BVT_AWARD:
                    szVendor = "AWARD BIOS";
                    break;
                case (int)BIOS_VENDOR_TYPE.BVT_AMI:
                    szVendor = "AMI BIOS";
                    break;
                case (int)BIOS_VENDOR_TYPE.BVT_AMI_UEFI:
                    szVendor = "AMI UEFI BIOS";
                    break;
                default:
                    szVendor = "Unknown BIOS";
                    break;
            }

            szBiosModelname = sbName.ToString();
            szBiosPartNumber = sbPartNumber.ToString();
            szBiosVendor = szVendor;

            return;
        }

        private byte SaveCurrentBios(int mode, string szFilePath)
        {
            byte bControl = 0;
            // The native routine takes the path as a StringBuilder, so the string is copied into
            // one.
            StringBuilder sbFilePath = new StringBuilder(szFilePath);
            try
            {
                // A nonzero status byte is handed straight back. Exceptions from the native call
                // are logged and rethrown rather than mapped to a status.
                bControl = NativeFlashBios.SaveBiosEx(mode, sbFilePath);
                if (bControl != 0)
                {
                    return bControl;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                throw;
            }
            return bControl;
        }

        private byte FlashCurrentBios(int mode, string szFilePath)
        {
            byte bControl = 0;

            StringBuilder sbFilePath = new StringBuilder(szFilePath);

            try
            {
                // mode and the path are passed through; the other three arguments, true, true and
                // 0, are the same on every call.
                bControl = NativeFlashBios.FlashBiosEx(mode, sbFilePath, true, true, 0);

                if (bControl != 0)
                {
                    return bControl;
                }


            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                throw;
            }

            return bControl;
        }

        private void RetrieveProgressStatus(ref int iAction, ref int iProgress, ref int iFlag)
        {
            try
            {
                // The native routine writes all three values through the references, so the
                // caller's variables hold the latest action, progress and flag.
                NativeFlashBios.Get_Progress_Status(ref iAction,ref iProgress, ref iFlag);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                throw;
            }
        }

        private Boolean Is9SeriesMB()
        {
            ulong ulAddress = 0;
            // Bit 31 of a configuration address enables access to PCI configuration space.
            const uint CSM_BASE_ADDR_SNT = 0x80000000;
            Boolean IsSNT9xx = false;

            ulAddress = CSM_BASE_ADDR_SNT;
            // 0xF800 puts 31 in device bits 15 to 11 and 0 in the function and register bits. With
            // bit 31 set, the address 0x8000F800 selects bus 0, device 31, function 0, register 0.
            ulAddress |= 0xF800; //NVM_BASE_ADDR_SNT;

            // The address must be written to port CF8h before the read at CFCh, which then returns
            // register 0 of the selected device: vendor ID in the low 16 bits and device ID in the
            // high 16 bits.
            NativeYccMethods.gb_outpd(0x0CF8, ulAddress);

            // Vendor and device ID of the LPC bridge: Intel (8086h) with a 9-series device ID,
            // 8CC0h to 8CCFh.
            IsSNT9xx = ((NativeYccMethods.gb_inpd(0x0CFC) & 0xFFF0FFFF) == 0x8CC08086);

            // The mask 0xFFF0FFFF clears bits 19 to 16, the device ID's low nibble. For example, a
            // read of 0x8CC48086 masks to 0x8CC08086 and gives true.
            return IsSNT9xx;
        }
    }
}
