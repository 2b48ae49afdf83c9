/*
 * Late-bound COM outcome of an installation: overall HResult and ResultCode, whether a reboot is
 * required, and per-update results by index through GetUpdateResult. Unlike IDownloadResult, it
 * adds RebootRequired.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace SelmeTix.Installation.Windows.WUA
{
    [ComImport]
    [Guid("A43C56D6-7451-48D4-AF96-B6CD2D0D9B7A")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(4288)]
    public interface IInstallationResult
    {
        [DispId(1610743812)]
        IUpdateInstallationResult GetUpdateResult(int updateIndex);

        [DispId(1610743809)]
        HRESULT HResult { get; }

        [DispId(1610743810)]
        bool RebootRequired { get; }

        [DispId(1610743811)]
        OperationResultCode ResultCode { get; }
    }
}
