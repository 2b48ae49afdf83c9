/*
 * Late-bound COM handle to a search job. Unlike the download and installation jobs, it offers no
 * progress or Updates, only the completion flag, AsyncState, RequestAbort and CleanUp.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace SelmeTix.Installation.Windows.WUA
{
    [ComImport]
    [Guid("7366EA16-7A1A-4EA2-B042-973D3E9CD99B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(4288)]
    public interface ISearchJob
    {
        [DispId(1610743811)]
        void CleanUp();

        [DispId(1610743812)]
        void RequestAbort();

        [DispId(1610743809)]
        object AsyncState { get; }

        [DispId(1610743810)]
        bool IsCompleted { get; }
    }
}
