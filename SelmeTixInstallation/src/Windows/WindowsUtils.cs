/*
 * Requests an immediate restart of the local machine through the Windows shutdown API. When that
 * call fails for any reason other than a restart already underway, it falls back to launching
 * shutdown.exe.
 */
using System;
using System.Runtime.InteropServices;

namespace SelmeTix.Installation.Windows
{
    public static class WindowsUtils
    {
        /// <summary>
        /// SetLastError must stay true so the error code read after a failed call reflects this
        /// call.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool InitiateSystemShutdownEx(string lpMachineName,
           string lpMessage, uint dwTimeout, bool bForceAppsClosed,
           bool bRebootAfterShutdown, ShutdownReason dwReason);

        /// <summary>
        /// Restarts the computer.
        /// </summary>
        public static void RestartComputer()
        {
            // A null machine name targets the local computer, zero timeout restarts at once, and
            // running applications are not forced closed.
            if (!InitiateSystemShutdownEx(null, "Rebooting to complete installation.", 0, false, true, ShutdownReason.SHTDN_REASON_MINOR_INSTALLATION))
            {
                switch (Win32ErrorCodes.GetLastErrorCode())
                {
                    case Win32ErrorCodes.ERROR_SHUTDOWN_IN_PROGRESS:
                    case 1641: /* Reboot already initiated. */
                        break;
                    // Any other failure retries through the command-line tool. A launch exception
                    // is swallowed, so callers never learn whether a restart actually began.
                    default:
                        try
                        {
                            using (var p = System.Diagnostics.Process.Start("shutdown.exe", "-r -t 0"))
                                break;
                        }
                        catch (Exception)
                        {
                            break;
                        }
                }
            }
        }
    }
}
