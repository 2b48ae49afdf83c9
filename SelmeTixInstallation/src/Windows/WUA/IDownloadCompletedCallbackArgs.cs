using System;
using System.Runtime.InteropServices;

namespace SelmeTix.Installation.Windows.WUA
{
    /// <summary>
    /// Arguments the agent passes to <see cref="IDownloadCompletedCallback.Invoke"/>. The interface
    /// has no members of its own; the results are read from the download job.
    /// </summary>
    [ComImport]
    [Guid("FA565B23-498C-47A0-979D-E7D5B1813360")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(4304)]
    public interface IDownloadCompletedCallbackArgs
    {
    }
}
