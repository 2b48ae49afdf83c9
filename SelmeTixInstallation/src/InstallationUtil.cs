using SelmeTix.Installation.Actions;
using SelmeTix.Installation.Windows.WUA;
using System;
using System.IO;
using System.Security.Principal;

namespace SelmeTix.Installation
{
    /// <summary>
    /// Helpers shared by the engine and its actions.
    /// </summary>
    public static class InstallationUtil
    {
        /// <summary>
        /// True when the process runs as an administrator.
        /// </summary>
        public static bool IsElevated
        {
            get
            {
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                {
                    return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
                }
            }
        }

        /// <summary>
        /// The Program Files folder. Mono has none; there the ProgramFiles variable, which Windows
        /// sets to that folder, names one.
        /// </summary>
        public static string ProgramFilesDirectory
        {
            get
            {
                string programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                return programFiles.Length > 0 ? programFiles : Environment.GetEnvironmentVariable("ProgramFiles") ?? "";
            }
        }

        /// <summary>
        /// True when Windows Update reports a pending restart. Where the agent cannot be reached
        /// no restart is assumed.
        /// </summary>
        public static bool IsRebootRequired
        {
            get
            {
                try
                {
                    ISystemInformation info = SystemInformation.Create() as ISystemInformation;
                    return info != null && info.RebootRequired;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Success and the two success-with-reboot codes count as success.
        /// </summary>
        public static bool IsErrorCodeSuccess(MSIErrorCodes code)
        {
            return code == MSIErrorCodes.Success || code == MSIErrorCodes.SuccessRebootRequired || code == MSIErrorCodes.SuccessRebootInitiated;
        }

        public static bool IsResultSuccess(IInstallationActionResult result)
        {
            return IsErrorCodeSuccess(result.Result);
        }

        /// <summary>
        /// Every operation but an uninstall puts the product on the machine.
        /// </summary>
        public static bool IsInstalling(IInstallationEngine engine)
        {
            return engine.InstallationType != InstallationType.Uninstall;
        }

        /// <summary>
        /// Compares the free space of the drive holding the path with the size needed.
        /// </summary>
        public static bool DiskHasEnoughSpace(string path, long size)
        {
            DriveInfo drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path)));
            return drive.AvailableFreeSpace >= size;
        }

        public static void CopyStream(Stream source, Stream destination)
        {
            source.CopyTo(destination);
        }
    }
}
