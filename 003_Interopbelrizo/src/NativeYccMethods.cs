using System;
using System.Runtime.InteropServices;
using System.Security;
namespace Interop.belrizo
{
    [Serializable]
    [SuppressUnmanagedCodeSecurity]
    public class NativeYccMethods
    {
        [NonSerialized]
        public const string ModuleName = "ycc.dll";

        /// <summary>
        /// The pointer returned by MapMem is released with UnMapMem, which takes it by ref.
        /// </summary>
        [DllImport("ycc.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern IntPtr MapMem(long Address, ulong Length);

        [DllImport("ycc.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern bool UnMapMem(ref IntPtr ptr);

        /// <summary>
        /// The Ex pair carries the mapped address as a 64-bit integer instead of an IntPtr, so
        /// UnMapMemEx takes that same value.
        /// </summary>
        [DllImport("ycc.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern ulong MapMemEx(long Address, ulong Length);

        [DllImport("ycc.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern bool UnMapMemEx(ulong ptr);

        /// <summary>
        /// All registers are passed by ref, so the values set by the native side come back in them.
        /// </summary>
        [DllImport("ycc.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern bool SMICmd(ref uint eax, ref uint ebx, ref uint ecx, ref uint edx, ref uint esi, ref uint edi, ref uint flag);

        /// <summary>
        /// The uint return is the native status; data is valid only when the call reports success.
        /// </summary>
        [DllImport("ycc.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern uint ReadMSR(uint idx, out ulong data);

        [DllImport("ycc.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern uint WriteMSR(uint idx, ref ulong data);

        [DllImport("ycc.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern void gb_outp(uint Port, byte DataValue);

        [DllImport("ycc.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern void gb_outpw(uint Port, ushort DataValue);

        /// <summary>
        /// The value is declared as a 64-bit ulong, although the port write is named as a dword
        /// write.
        /// </summary>
        [DllImport("ycc.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern void gb_outpd(uint Port, ulong DataValue);

        [DllImport("ycc.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern byte gb_inp(uint Port);

        [DllImport("ycc.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern ushort gb_inpw(uint Port);

        [DllImport("ycc.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern uint gb_inpd(uint Port);
    }
}
