/*
 * Declares a late-bound COM string collection and two enums. MmioVersion has two implicitly
 * numbered members. ShutdownReason is a flag set that packs major reason, minor reason and flag
 * bits into one uint. IStringCollection binds each member by DispId, supports foreach through
 * DispId -4, and changes in place through Add, Insert, RemoveAt and Clear.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace SelmeTix.Installation.Windows
{
    [ComImport]
    [Guid("EFF90582-2DDC-480F-A06D-60F3FBC362C3")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType( 4304 )]
    public interface IStringCollection : IEnumerable
    {
        /// <summary>
        /// DispId 0 makes the indexer the default member, so both index reads and assignments go
        /// through it.
        /// </summary>
        [DispId( 0 )]
        string this[int index] { get; set; }

        [DispId( 1610743809 )]
        int Count { get; }

        [DispId( 1610743810 )]
        bool ReadOnly { get; }

        [DispId( 1610743811 )]
        int Add(string value);

        [DispId( 1610743812 )]
        void Clear();

        [DispId( 1610743813 )]
        IStringCollection Copy();

        [DispId( -4 )]
        new IEnumerator GetEnumerator();

        [DispId( 1610743814 )]
        void Insert(int index, string value);

        [DispId( 1610743815 )]
        void RemoveAt(int index);
    }
    public enum MmioVersion
    {
        v40,
        v45,
    }

    /// <summary>
    /// Major reasons sit in bits 16 to 23, minor reasons in the low byte, and flags in bits 30 and
    /// 31, all covered by SHTDN_REASON_VALID_BIT_MASK 0xc0ffffff. For example, MAJOR_APPLICATION |
    /// MINOR_INSTALLATION | FLAG_PLANNED is 0x80040002.
    /// </summary>
    [Flags]
    public enum ShutdownReason : uint
    {
        /// <summary>
        /// MAJOR_OTHER, MAJOR_NONE and MINOR_OTHER all equal 0, so HasFlag with any of them is
        /// always true and ToString cannot tell them apart.
        /// </summary>
        SHTDN_REASON_MAJOR_OTHER = 0x00000000,
        SHTDN_REASON_MAJOR_NONE = 0x00000000,
        SHTDN_REASON_MAJOR_HARDWARE = 0x00010000,
        SHTDN_REASON_MAJOR_OPERATINGSYSTEM = 0x00020000,
        SHTDN_REASON_MAJOR_SOFTWARE = 0x00030000,
        SHTDN_REASON_MAJOR_APPLICATION = 0x00040000,
        SHTDN_REASON_MAJOR_SYSTEM = 0x00050000,
        SHTDN_REASON_MAJOR_POWER = 0x00060000,
        SHTDN_REASON_MAJOR_LEGACY_API  = 0x00070000,
        /// <summary>
        /// Minor reasons are sequential numbers, not single bits, so test them by masking the low
        /// byte. HasFlag(MINOR_INSTALLATION) is also true for MINOR_UPGRADE, since 3 contains bit
        /// 2.
        /// </summary>
        SHTDN_REASON_MINOR_OTHER = 0x00000000,
        SHTDN_REASON_MINOR_NONE = 0x000000ff,
        SHTDN_REASON_MINOR_MAINTENANCE = 0x00000001,
        SHTDN_REASON_MINOR_INSTALLATION = 0x00000002,
        SHTDN_REASON_MINOR_UPGRADE = 0x00000003,
        SHTDN_REASON_MINOR_RECONFIG = 0x00000004,
        SHTDN_REASON_MINOR_HUNG = 0x00000005,
        SHTDN_REASON_MINOR_UNSTABLE = 0x00000006,
        SHTDN_REASON_MINOR_DISK = 0x00000007,
        SHTDN_REASON_MINOR_PROCESSOR = 0x00000008,
        SHTDN_REASON_MINOR_NETWORKCARD = 0x00000009,
        SHTDN_REASON_MINOR_POWER_SUPPLY = 0x0000000a,
        SHTDN_REASON_MINOR_CORDUNPLUGGED = 0x0000000b,
        SHTDN_REASON_MINOR_ENVIRONMENT = 0x0000000c,
        SHTDN_REASON_MINOR_HARDWARE_DRIVER = 0x0000000d,
        SHTDN_REASON_MINOR_OTHERDRIVER = 0x0000000e,
        SHTDN_REASON_MINOR_BLUESCREEN = 0x0000000F,
        SHTDN_REASON_MINOR_SERVICEPACK = 0x00000010,
        SHTDN_REASON_MINOR_HOTFIX = 0x00000011,
        SHTDN_REASON_MINOR_SECURITYFIX = 0x00000012,
        SHTDN_REASON_MINOR_SECURITY = 0x00000013,
        SHTDN_REASON_MINOR_NETWORK_CONNECTIVITY = 0x00000014,
        SHTDN_REASON_MINOR_WMI = 0x00000015,
        SHTDN_REASON_MINOR_SERVICEPACK_UNINSTALL = 0x00000016,
        SHTDN_REASON_MINOR_HOTFIX_UNINSTALL = 0x00000017,
        SHTDN_REASON_MINOR_SECURITYFIX_UNINSTALL = 0x00000018,
        SHTDN_REASON_MINOR_MMC = 0x00000019,
        SHTDN_REASON_MINOR_TERMSRV = 0x00000020,
        SHTDN_REASON_FLAG_USER_DEFINED = 0x40000000,
        SHTDN_REASON_FLAG_PLANNED = 0x80000000,
        SHTDN_REASON_UNKNOWN = 0x000000ff,
        /// <summary>
        /// Equals FLAG_PLANNED | MAJOR_LEGACY_API, that is 0x80000000 | 0x00070000.
        /// </summary>
        SHTDN_REASON_LEGACY_API = 0x80070000,
        SHTDN_REASON_VALID_BIT_MASK = 0xc0ffffff,
    }
}
