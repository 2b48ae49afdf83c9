/*
 * Declares late-bound COM interfaces for controlling an automatic-updates service and reading its
 * settings and results, plus the enums those settings use. Every interface here is IDispatch-only,
 * so each call is dispatched by its DispId rather than by member position. Members may be
 * reordered freely, but a wrong DispId calls the wrong member. IAutomaticUpdates hands out an
 * IAutomaticUpdatesSettings object through Settings. IAutomaticUpdates2 declares only Results and
 * does not inherit IAutomaticUpdates, so a caller casts the same COM object to each interface it
 * needs.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace SelmeTix.Installation.Windows.WUA
{
    [ComImport]
    [Guid("673425BF-C082-4C7C-BDFD-569464B8E0CE")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(4288)]
    public interface IAutomaticUpdates
    {
        /// <summary>
        /// PreserveSig returns the HRESULT to the caller instead of turning a failure into an
        /// exception, so failures reach the caller only through this value. The same holds for the
        /// other HRESULT methods here.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [DispId(1610743809)]
        HRESULT DetectNow();

        [DispId(1610743813)]
        IAutomaticUpdatesSettings Settings { get; }

        [DispId(1610743814)]
        bool ServiceEnabled { get; }

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [DispId(1610743812)]
        HRESULT ShowSettingsDialog();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [DispId(1610743815)]
        HRESULT EnableService();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [DispId(1610743810)]
        HRESULT Pause();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [DispId(1610743811)]
        HRESULT Resume();
    }

    [ComImport]
    [Guid("4A2F5C31-CFD9-410E-B7FB-29A653973A0F")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(4304)]
    public interface IAutomaticUpdates2
    {
        [DispId(1610809345)]
        IAutomaticUpdatesResults Results { get; }
    }

    [ComImport]
    [Guid("E7A4D634-7942-4DD9-A111-82228BA33901")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(4288)]
    public interface IAutomaticUpdatesResults
    {
        [DispId(1610743810)]
        DateTime LastInstallationSuccessDate { get; }

        [DispId(1610743809)]
        DateTime LastSearchSuccessDate { get; }
    }

    public enum AutomaticUpdatesNotificationLevel
    {
        aunlNotConfigured = 0,
        aunlDisabled = 1,
        aunlNotifyBeforeDownload = 2,
        aunlNotifyBeforeInstallation = 3,
        aunlScheduledInstallation = 4
    }

    [ComImport]
    [Guid("2EE48F22-AF3C-405F-8970-F71BE12EE9A2")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(4288)]
    public interface IAutomaticUpdatesSettings
    {
        [DispId(1610743809)]
        AutomaticUpdatesNotificationLevel NotificationLevel { get; set; }
        
        [DispId(1610743810)]
        bool ReadOnly { get; }

        [DispId(1610743811)]
        bool Required { get; }
        
        [DispId(1610743812)]
        AutomaticUpdatesScheduledInstallationDay ScheduledInstallationDay { get; set; }

        [DispId(1610743813)]
        int ScheduledInstallationTime { get; set; }

        [DispId(1610743814)]
        void Refresh();

        [DispId(1610743815)]
        void Save();
    }

    /// <summary>
    /// Zero means every day and 1 to 7 run Sunday to Saturday, so Wednesday is 4.
    /// </summary>
    public enum AutomaticUpdatesScheduledInstallationDay
    {
        ausidEveryDay = 0,
        ausidEverySunday = 1,
        ausidEveryMonday = 2,
        ausidEveryTuesday = 3,
        ausidEveryWednesday = 4,
        ausidEveryThursday = 5,
        ausidEveryFriday = 6,
        ausidEverySaturday = 7
    }
}
