using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
namespace Interop.belrizo
{
    /// <summary>
    /// SuppressUnmanagedCodeSecurity skips the per-call stack walk for unmanaged code permission,
    /// so every caller of these bindings must already be trusted to run native code.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public class NativeMbApi
    {
        /// <summary>
        /// Cdecl means the caller pops the arguments; the string is marshalled as ANSI by default.
        /// </summary>
        [DllImport("MFCMB.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern IntPtr GBFunc(int Var1, int Var2, string Param1, StringBuilder Param2);
    }
}
