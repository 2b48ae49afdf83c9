/*
 * Late-bound COM handle to a download job. It exposes a completion flag, a progress object through
 * GetProgress, its Updates and AsyncState, plus RequestAbort and CleanUp. All bind by DispId, not
 * position.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace SelmeTix.Installation.Windows.WUA
{
    [ComImport]
    [Guid("C574DE85-7358-43F6-AAE8-8697E62D8BA7")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(4288)]
    public interface IDownloadJob
    {
        [DispId(1610743812)]
        void CleanUp();

        [DispId(1610743813)]
        IDownloadProgress GetProgress();

        [DispId(1610743814)]
        void RequestAbort();

        [DispId(1610743809)]
        object AsyncState { get; }

        [DispId(1610743810)]
        bool IsCompleted { get; }

        [DispId(1610743811)]
        IUpdateCollection Updates { get; }
    }
}
