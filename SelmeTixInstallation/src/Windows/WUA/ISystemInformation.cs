/*
 * Late-bound COM system information exposing a hardware support link string and whether a reboot
 * is required, both read-only and bound by DispId.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace SelmeTix.Installation.Windows.WUA
{
    [ComImport]
    [Guid("ADE87BF7-7B56-4275-8FAB-B9B0E591844B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(4304)]
    public interface ISystemInformation
    {
        [DispId(1610743809)]
        string OemHardwareSupportLink { get; }

        [DispId(1610743810)]
        bool RebootRequired { get; }
    }
}
