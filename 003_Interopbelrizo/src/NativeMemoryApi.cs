using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
namespace Interop.belrizo
{
    [SuppressUnmanagedCodeSecurity]
    public class NativeMemoryApi
    {
        [DllImport("MFCSPD.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern IntPtr GBFunc(int Var1, int Var2, StringBuilder Param1, byte intptr);

        [DllImport("MFCSPD.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Ansi)]
        public static extern int GBFunc1(uint Var1, uint Var2, StringBuilder Param1, IntPtr intptr, StringBuilder rtnVal);
    }
}
