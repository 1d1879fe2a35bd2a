using System;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security;

namespace Microsoft.Shell
{
    /// <summary>
    /// Wraps access to unmanaged code.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static class NativeMethods
    {
        [DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "CommandLineToArgvW")]
        private static extern IntPtr _CommandLineToArgvW([MarshalAs(UnmanagedType.LPWStr)] string cmdLine, out int numArgs);

        [DllImport("kernel32.dll", SetLastError = true, EntryPoint = "LocalFree")]
        private static extern IntPtr _LocalFree(IntPtr hMem);

        /// <summary>
        /// Parses the command line based on Windows parsing rules.
        /// </summary>
        /// <exception cref="System.ComponentModel.Win32Exception">Win32Exception with last error.</exception>
        /// <param name="cmdLine">Command line to parse.</param>
        /// <returns>Array of arguments.</returns>
        public static string[] CommandLineToArgvW(string cmdLine)
        {
            // Starts at IntPtr.Zero, so when the call fails the finally block passes null to
            // LocalFree, which ignores it.
            IntPtr argv = IntPtr.Zero;
            try
            {
                int numArgs = 0;

                argv = _CommandLineToArgvW(cmdLine, out numArgs);
                // A null result means the command line could not be parsed.
                if (argv == IntPtr.Zero)
                {
                    throw new System.ComponentModel.Win32Exception();
                }

                var result = new string[numArgs];

                for (int i = 0; i < numArgs; ++i)
                {
                    // argv is one block holding numArgs string pointers. Entry i sits at i times
                    // the pointer size, e.g. offset 8 for the second argument in a 64-bit process.
                    IntPtr currArg = Marshal.ReadIntPtr(argv, i * Marshal.SizeOf(typeof(IntPtr)));
                    result[i] = Marshal.PtrToStringUni(currArg);
                }

                return result;
            }
            finally
            {
                // One LocalFree releases the pointer table and the strings together. The loop must
                // copy every string out before this runs.
                _LocalFree(argv);
            }
        }

        /// <summary>
        /// Signature for message handlers.
        /// </summary>
        public delegate IntPtr MessageHandler(WM uMsg, IntPtr wParam, IntPtr lParam, out bool handled);
    }
}
