/*
 * Declares the download-phase and priority enums and the late-bound interfaces that report
 * download progress and results. IDownloadProgress gives overall figures and figures for the
 * current update. IDownloadProgressChangedCallback receives the job with an args object wrapping
 * such a progress. IDownloadResult carries the overall HResult and ResultCode. Both progress and
 * result return per-update details through GetUpdateResult by index.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace SelmeTix.Installation.Windows.WUA
{
    /// <summary>
    /// Numbering starts at 1, so a zero value matches no member.
    /// </summary>
    public enum DownloadPhase
    {
        dphInitializing = 1,
        dphDownloading = 2,
        dphVerifying = 3
    }

    public enum DownloadPriority
    {
        dpLow = 1,
        dpNormal = 2,
        dpHigh = 3
    }

    [ComImport]
    [Guid("D31A5BAC-F719-4178-9DBB-5E2CB47FD18A")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(4288)]
    public interface IDownloadProgress
    {
        [DispId(1610743815)]
        IUpdateDownloadResult GetUpdateResult(int updateIndex);

        /// <summary>
        /// Byte counts are typed decimal rather than long, so convert explicitly before integer
        /// arithmetic, e.g. (long)progress.TotalBytesDownloaded.
        /// </summary>
        [DispId(1610743809)]
        decimal CurrentUpdateBytesDownloaded { get; }

        [DispId(1610743810)]
        decimal CurrentUpdateBytesToDownload { get; }

        [DispId(1610743816)]
        DownloadPhase CurrentUpdateDownloadPhase { get; }

        [DispId(1610743811)]
        int CurrentUpdateIndex { get; }

        [DispId(1610743817)]
        int CurrentUpdatePercentComplete { get; }

        [DispId(1610743812)]
        int PercentComplete { get; }

        [DispId(1610743813)]
        decimal TotalBytesDownloaded { get; }

        [DispId(1610743814)]
        decimal TotalBytesToDownload { get; }
    }

    /// <summary>
    /// IUnknown-based, so Invoke's position sets its vtable slot; a managed class implements it to
    /// receive calls.
    /// </summary>
    [ComImport]
    [Guid("8C3F1CDD-6173-4591-AEBD-A56A53CA77C1")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeLibType(384)]
    public interface IDownloadProgressChangedCallback
    {
        void Invoke(IDownloadJob downloadJob, IDownloadProgressChangedCallbackArgs callbackArgs);
    }

    [ComImport]
    [Guid("324FF2C6-4981-4B04-9412-57481745AB24")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(4288)]
    public interface IDownloadProgressChangedCallbackArgs
    {
        [DispId(1610743809)]
        IDownloadProgress Progress { get; }
    }

    [ComImport]
    [Guid("DAA4FDD0-4727-4DBE-A1E7-745DCA317144")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(4288)]
    public interface IDownloadResult
    {
        [DispId(1610743811)]
        IUpdateDownloadResult GetUpdateResult(int updateIndex);

        [DispId(1610743809)]
        HRESULT HResult { get; }

        [DispId(1610743810)]
        OperationResultCode ResultCode { get; }
    }
}
