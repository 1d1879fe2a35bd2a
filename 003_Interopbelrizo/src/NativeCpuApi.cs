using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
namespace Interop.belrizo
{
    [SuppressUnmanagedCodeSecurity]
    public static class NativeCpuApi
    {
        [DllImport("MFCCPU.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Ansi)]
        public static extern IntPtr GBFunc(uint Var1, uint Var2, string Param1, byte Param2);

        [DllImport("MFCCPU.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Ansi)]
        public static extern int GBFunc2(int Var1, int Var2, [MarshalAs(UnmanagedType.LPStr)] string Param1, [MarshalAs(UnmanagedType.LPStr)] StringBuilder Param2);
    }
}
