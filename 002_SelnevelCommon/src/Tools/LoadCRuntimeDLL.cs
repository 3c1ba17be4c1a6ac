/*
 * Loads the MSVCR80 C runtime library into the process under an activation context taken from a
 * manifest resource inside WPF's PresentationHostDLL. LoadDLL fills an ACTCTX, creates and
 * activates the context, calls atoi from MSVCR80.dll so that the P/Invoke binding loads that
 * library while the context is active, then deactivates and releases the context. If the context
 * cannot be created, nothing is loaded and no error is reported.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;

namespace Selnevel.Common.Tools
{
    public class LoadCRuntimeDLL
    {
        /// <summary>
        /// Field order must match the native ACTCTX layout for marshaling; with the default ANSI
        /// charset the strings are passed as ANSI, matching the ANSI entry point the declaration
        /// binds to.
        /// </summary>
        private struct ACTCTX
        {
            public Int32 cbSize;
            public UInt32 dwFlags;
            public String lpSource;
            public UInt16 wProcessorArchitecture;
            public UInt16 wLangId;
            public String lpAssemblyDirectory;
            public IntPtr lpResourceName;
            public String lpApplicationName;
            public IntPtr hModule;
        }

        private class NativeMethods
        {
            [DllImport("kernel32.dll")]
            public static extern IntPtr CreateActCtx(ref ACTCTX actCtx);

            [DllImport("kernel32.dll")]
            public static extern bool ActivateActCtx(IntPtr actCtxHandle, out IntPtr cookie);

            [DllImport("kernel32.dll")]
            public static extern bool DeactivateActCtx(Int32 flags, IntPtr cookie);

            [DllImport("kernel32.dll")]
            public static extern void ReleaseActCtx(IntPtr actCtx);

            [DllImport("MSVCR80.dll", CharSet = CharSet.Unicode)]
            public static extern Int32 atoi(String str);
        }
        public static void LoadDLL()
        {
            ACTCTX actCtx = new ACTCTX();
            actCtx.cbSize = Marshal.SizeOf(actCtx);
            // Only the resource-name field is flagged valid, so the loader reads the manifest from
            // lpSource at the resource given in lpResourceName.
            actCtx.dwFlags = 0x008;      // ACTCTX_FLAG_RESOURCE_NAME_VALID
            // IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one, which selects the
            // Framework64 or the Framework folder.
            if (IntPtr.Size == 8) // 64 bit process
            {
                // If WINDIR is unset, concatenation treats null as empty and the path starts at
                // the backslash.
                actCtx.lpSource = System.Environment.GetEnvironmentVariable("WINDIR")
                + "\\Microsoft.NET\\Framework64\\v3.0\\WPF\\PresentationHostDLL.dll";
            }
            else // 32 bit process
            {
                actCtx.lpSource = System.Environment.GetEnvironmentVariable("WINDIR")
                + "\\Microsoft.NET\\Framework\\v3.0\\WPF\\PresentationHostDLL.dll";
            }

            // Passed as an integer resource identifier, 2, rather than as a pointer to a string
            // name.
            actCtx.lpResourceName = new System.IntPtr(2);

            IntPtr hActCtx = NativeMethods.CreateActCtx(ref actCtx);

            // On failure the method returns silently without activating anything.
            if (hActCtx != new IntPtr(-1))  // INVALID_HANDLE_VALUE
            {
                IntPtr Cookie;

                // The return values of activation and deactivation are not checked.
                NativeMethods.ActivateActCtx(hActCtx, out Cookie);
                // The parse result is discarded; the call makes the runtime load MSVCR80.dll while
                // the activation context is active, so the loader resolves it through that
                // manifest.
                NativeMethods.atoi("0");
                // Deactivating with the cookie from activation restores the previous context
                // before the handle is released.
                NativeMethods.DeactivateActCtx(0, Cookie);
                NativeMethods.ReleaseActCtx(hActCtx);
            }
        }
    }
}
