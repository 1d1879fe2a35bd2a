using System;
using System.Runtime.InteropServices;
using System.Text;
namespace Interop.belrizo
{
    [Serializable]
    public class NativeKernel32Api
    {
        [NonSerialized]
        public const string ModuleName = "kernel32.dll";

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report the cause after a false return.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetProcessAffinityMask", SetLastError = true)]
        public static extern bool GetProcessAffinityMask(IntPtr hProcess, out UIntPtr lpProcessAffinityMask, out UIntPtr lpSystemAffinityMask);

        [DllImport("kernel32.dll", EntryPoint = "SetProcessAffinityMask", SetLastError = true)]
        public static extern bool SetProcessAffinityMask(IntPtr hProcess, UIntPtr dwProcessAffinityMask);

        /// <summary>
        /// Returns the previous mask, or zero on failure; no SetLastError, so the error code is not
        /// kept.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "SetThreadAffinityMask")]
        public static extern UIntPtr SetThreadAffinityMask(IntPtr handle, UIntPtr mask);

        [DllImport("kernel32.dll", EntryPoint = "GetCurrentThread")]
        public static extern IntPtr GetCurrentThread();

        /// <summary>
        /// Values match the Win32 MEM_ and PAGE_ constants, e.g. COMMIT | RESERVE = 4096 + 8192 =
        /// 12288.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "VirtualAlloc")]
        public static extern IntPtr VirtualAlloc(IntPtr lpAddress, UIntPtr dwSize, NativeKernel32Api.AllocationType flAllocationType, NativeKernel32Api.MemoryProtection flProtect);

        /// <summary>
        /// With RELEASE the size must be zero and the address must be the base returned by
        /// VirtualAlloc.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "VirtualFree")]
        public static extern bool VirtualFree(IntPtr lpAddress, UIntPtr dwSize, NativeKernel32Api.FreeType dwFreeType);

        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileString")]
        public static extern int GetPrivateProfileString(string Section, string Key, string Value, StringBuilder Result, int Size, string FileName);

        /// <summary>
        /// The Win32 function returns a 4-byte BOOL, but this binding declares a long return type.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "WritePrivateProfileString")]
        public static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [Flags]
        public enum AllocationType : uint
        {
            COMMIT = 4096U,
            RESERVE = 8192U,
            RESET = 524288U,
            LARGE_PAGES = 536870912U,
            PHYSICAL = 4194304U,
            TOP_DOWN = 1048576U,
            WRITE_WATCH = 2097152U
        }

        [Flags]
        public enum FreeType
        {
            DECOMMIT = 16384,
            RELEASE = 32768
        }

        [Flags]
        public enum MemoryProtection : uint
        {
            EXECUTE = 16U,
            EXECUTE_READ = 32U,
            EXECUTE_READWRITE = 64U,
            EXECUTE_WRITECOPY = 128U,
            NOACCESS = 1U,
            READONLY = 2U,
            READWRITE = 4U,
            WRITECOPY = 8U,
            GUARD = 256U,
            NOCACHE = 512U,
            WRITECOMBINE = 1024U
        }
    }
}
