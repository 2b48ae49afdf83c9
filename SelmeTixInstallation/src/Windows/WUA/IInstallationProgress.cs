/*
 * Late-bound COM progress object for an installation. It gives overall and current-update
 * percentages as ints, the index of the current update, and per-update results fetched by index
 * through GetUpdateResult.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace SelmeTix.Installation.Windows.WUA
{
    [ComImport]
    [Guid("345C8244-43A3-4E32-A368-65F073B76F36")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(4288)]
    public interface IInstallationProgress
    {
        [DispId(1610743812)]
        IUpdateInstallationResult GetUpdateResult(int updateIndex);

        [DispId(1610743809)]
        int CurrentUpdateIndex { get; }

        [DispId(1610743810)]
        int CurrentUpdatePercentComplete { get; }

        [DispId(1610743811)]
        int PercentComplete { get; }
    }
}
