/*
 * Declares the fixed-layout structs, the flag and option enums, and the ushort action codes for
 * service, shortcut and registry work on Windows. No logic runs here. Correctness rests on each
 * field order, field width and numeric value matching what the code reading these values expects,
 * so existing values must not be renumbered.
 */
using System;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Principal;
using SelmeTix.Installation.Manifest;
using SelmeTix.Installation.Manifest.Windows;
using Microsoft.Win32;

namespace SelmeTix.Installation.Actions.Windows
{
    /// <summary>
    /// Fields keep their declaration order in memory, which is the default for a C# struct.
    /// Reordering them changes the layout for any code that reads this struct as a block.
    /// </summary>
    public struct SERVICE_STATUS
    {
        public ServiceType dwServiceType;
        public SERVICE_STATE dwCurrentState;
        public uint dwControlsAccepted;
        public uint dwWin32ExitCode;
        public uint dwServiceSpecificExitCode;
        public uint dwCheckPoint;
        public uint dwWaitHint;
    }

    [Flags]
    public enum SLGP_FLAGS
    {
        SLGP_SHORTPATH = 1,
        SLGP_UNCPRIORITY = 2,
        SLGP_RAWPATH = 4,
    }

    [Flags]
    public enum SLR_FLAGS
    {
        SLR_NO_UI = 1,
        SLR_ANY_MATCH = 2,
        SLR_UPDATE = 4,
        SLR_NOUPDATE = 8,
        SLR_NOSEARCH = 16,
        SLR_NOTRACK = 32,
        SLR_NOLINKINFO = 64,
        SLR_INVOKE_MSI = 128,
    }

    public enum ServiceConfig
    {
        Unknown = 0,
        Description = 1,
        FailureActions = 2,
        DelayedAutoStartInfo = 3,
        FailureActionsFlag = 4,
        ServiceSidInfo = 5,
        RequiredPrivilegesInfo = 6,
        PreShutdownInfo = 7,
        TriggerInfo = 8,
        PreferredNode = 9,
        LaunchProtected = 12,
    }

    public enum ServiceErrorControl : uint
    {
        Ignore = 0,
        Normal = 1,
        Severe = 2,
        Critical = 3,
    }

    public enum ServiceStartType : uint
    {
        Boot = 0,
        System = 1,
        Auto = 2,
        Demand = 3,
        Disabled = 4
    }

    /// <summary>
    /// Driver kinds use the low bits and process kinds use higher ones, so they combine: OwnProcess
    /// | InteractiveProcess is 0x110.
    /// </summary>
    [Flags]
    public enum ServiceType : uint
    {
        Unknown = 0,
        KernelDriver = 0x00000001,
        FileSystemDriver = 0x00000002,
        OwnProcess = 0x00000010,
        ShareProcess = 0x00000020,
        InteractiveProcess = 0x00000100,
    }
    
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct WIN32_FIND_DATA
    {
        public uint dwFileAttributes;
        public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
        public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
        public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
        /// <summary>
        /// The file size spans two halves: ((ulong)nFileSizeHigh &lt;&lt; 32) | nFileSizeLow. So
        /// High 1 and Low 0 mean 4,294,967,296 bytes.
        /// </summary>
        public uint nFileSizeHigh;
        public uint nFileSizeLow;
        public uint dwReserved0;
        public uint dwReserved1;
        /// <summary>
        /// SizeConst counts characters including the terminating null, so a name keeps at most 259
        /// characters. CharSet.Auto picks the character width.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string cFileName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
        public string cAlternateFileName;
    }

    /// <summary>
    /// The five codes run consecutively from 2000 to 2004, so each ushort here names exactly one
    /// Windows action kind.
    /// </summary>
    public static class WindowsActions
    {
        public const ushort CreateRegistryKey = 2000;
        public const ushort SetRegistryKeyValue = 2001;
        public const ushort CreateShortcut = 2002;
        public const ushort ServiceInstall = 2003;
        public const ushort ServiceControl = 2004;
    }
}
