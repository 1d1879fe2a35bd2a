using System.Runtime.InteropServices;
using System.Security;
using System.Text;
namespace Interop.belrizo
{
    [SuppressUnmanagedCodeSecurity]
    public class NativeFlashBios
    {
        /// <summary>
        /// Both StringBuilders must be created with capacity before the call; the native side
        /// writes into them and cannot grow them.
        /// </summary>
        [DllImport("FBIOS.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Ansi)]
        public static extern void Get_Bios_InfoEx([Out] StringBuilder szBiosModelname, [Out] StringBuilder szBiosPartnumber, ref long lBiosVendorType);

        [DllImport("FBIOS.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Ansi)]
        public static extern void Get_Flash_InfoEx([Out] StringBuilder szFlashType, ref uint FlashSize);

        /// <summary>
        /// The returned byte is the native status; StringBuilder carries the path as an ANSI
        /// buffer.
        /// </summary>
        [DllImport("FBIOS.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Ansi)]
        public static extern byte SaveBiosEx(int mode, StringBuilder FilePathName);

        [DllImport("FBIOS.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Ansi)]
        public static extern byte FlashBiosEx(int mode, StringBuilder FilePathName, bool ClearDMI, bool LoadCOMSDefault, uint para);

        /// <summary>
        /// Polled while a save or flash runs; the three values are overwritten on each call.
        /// </summary>
        [DllImport("FBIOS.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Ansi)]
        public static extern void Get_Progress_Status(ref int iAction, ref int iProgress, ref int iFlag);
    }
}
