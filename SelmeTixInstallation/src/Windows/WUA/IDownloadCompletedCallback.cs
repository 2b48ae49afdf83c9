/*
 * An IUnknown-based callback whose single Invoke receives a download job and its completion
 * arguments; a managed class implements it so COM can call it.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace SelmeTix.Installation.Windows.WUA
{
    [ComImport]
    [Guid("77254866-9F5B-4C8E-B9E2-C77A8530D64B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeLibType(384)]
    public interface IDownloadCompletedCallback
    {
        void Invoke(IDownloadJob searchJob, IDownloadCompletedCallbackArgs callbackArgs);
    }
}
