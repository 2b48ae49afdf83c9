/*
 * Late-bound COM handle to an installation job, shaped like IDownloadJob: completion flag,
 * progress via GetProgress, Updates, AsyncState, RequestAbort and CleanUp, each bound by DispId so
 * declaration order does not matter.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace SelmeTix.Installation.Windows.WUA
{
    [ComImport]
    [Guid("5C209F0B-BAD5-432A-9556-4699BED2638A")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(4288)]
    public interface IInstallationJob
    {
        [DispId(1610743812)]
        void CleanUp();

        [DispId(1610743813)]
        IInstallationProgress GetProgress();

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
