using System;
using System.Runtime.InteropServices;

namespace Microsoft.Shell
{
    using System;
    using System.ComponentModel;
    using System.Runtime.ConstrainedExecution;
    using System.Runtime.InteropServices;
    using System.Security;

    // Required unmanaged method signatures
    [SuppressUnmanagedCodeSecurity]
    internal static class NativeMethods
    {
        public delegate IntPtr MessageHandler(WM uMsg, IntPtr wParam, IntPtr lParam, out bool handled);

        // Parses a command-line string and returns an array of the command-line arguments
        // Required for any of the SingleInstance code
        [DllImport("shell32.dll", EntryPoint = "CommandLineToArgvW", CharSet = CharSet.Unicode)]
        private static extern IntPtr _CommandLineToArgvW([MarshalAs(UnmanagedType.LPWStr)] string cmdLine, out int numArgs);

        [DllImport("kernel32.dll", EntryPoint = "LocalFree", SetLastError = true)]
        private static extern IntPtr _LocalFree(IntPtr hMem);

        // Simplified Wrappers

        // Helper function to call CommandLineToArgvW and turn the result into a .Net string array
        public static string[] CommandLineToArgvW(string cmdLine)
        {
            // argv must be freed with LocalFree; the finally block does this even when an
            // exception is thrown.
            IntPtr argv = IntPtr.Zero;
            try
            {
                int numArgs = 0;

                argv = _CommandLineToArgvW(cmdLine, out numArgs);
                if (argv == IntPtr.Zero)
                {
                    // A null return means the call failed, so no arguments are read.
                    throw new System.ComponentModel.Win32Exception();
                }
                string[] result = new string[numArgs];

                for (int i = 0; i < numArgs; i++)
                {
                    // argv is an array of numArgs pointers. Element i sits at i times the pointer
                    // size, for example at offset 16 for the third argument in a 64-bit process.
                    IntPtr currArg = Marshal.ReadIntPtr(argv, i * Marshal.SizeOf(typeof(IntPtr)));
                    // Each string is copied into managed memory, so result stays valid after argv
                    // is freed.
                    result[i] = Marshal.PtrToStringUni(currArg);
                }

                return result;
            }
            finally
            {
                // Free memory obtained by CommandLineToArgW
                _LocalFree(argv);
            }
        }
    }
}
