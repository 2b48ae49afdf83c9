/*
 * Result codes used by actions, action results and the engine's ExitCode. The numbers follow the
 * Windows Installer and Win32 error numbering, so Success is 0 and Failure is 1603. The int
 * underlying type lets them be compared with raw process or HRESULT values, as
 * WindowsExePackageAction does. Not every number in the range has a name: 1617 is skipped, and
 * casting it gives an unnamed value.
 */
namespace SelmeTix.Installation
{
    public
    enum MSIErrorCodes : int
    {
        Success                  = 0,
        InvalidData              = 13,
        InvalidParameter         = 87,
        CallNotImplemented       = 120,
        AppHelpBlock             = 1259,
        ServiceFailure           = 1601,
        UserExit                 = 1602,
        Failure                  = 1603,
        Suspended                = 1604,
        UnknownProduct           = 1605,
        UnknownFeature           = 1606,
        UnknownComponent         = 1607,
        UnknownProperty          = 1608,
        InvalidHandleState       = 1609,
        BadConfiguration         = 1610,
        IndexAbsent              = 1611,
        SourceAbsent             = 1612,
        PackageVersion           = 1613,
        ProductUninstalled       = 1614,
        BadQuerySyntax           = 1615,
        InvalidField             = 1616,
        AlreadyRunning           = 1618,
        PackageOpenFailed        = 1619,
        PackageInvalid           = 1620,
        UIFailure                = 1621,
        LogFailure               = 1622,
        LanguageUnsupported      = 1623,
        TransformFailure         = 1624,
        PackageRejected          = 1625,
        FunctionNotCalled        = 1626,
        FunctionFailed           = 1627,
        InvalidTable             = 1628,
        DataTypeMismatch         = 1629,
        UnsupportedType          = 1630,
        CreateFailed             = 1631,
        TempUnwritable           = 1632,
        PlatformUnsupported      = 1633,
        NotUsed                  = 1634,
        PatchPackageOpenFailed   = 1635,
        PatchPackageInvalid      = 1636,
        PatchPackageUnsupported  = 1637,
        ProductVersion           = 1638,
        InvalidCommandLine       = 1639,
        RemoteDisallowed         = 1640,
        /// <summary>
        /// Success that has already started a reboot; WindowsExePackageAction maps both the raw
        /// 1641 and its Win32-facility HRESULT form to this.
        /// </summary>
        SuccessRebootInitiated   = 1641,
        PatchTargetNotFound      = 1642,
        PatchPackageRejected     = 1643,
        InstallTransformRejected = 1644,
        InstallRemoteProhibited  = 1645,
        PatchRemovalUnsupported  = 1646,
        UnknownPatch             = 1647,
        PatchNoSequence          = 1648,
        PatchRemovalDisallowed   = 1649,
        InvalidPatchXML          = 1650,
        PatchManagedAdvertisedProduct = 1651,
        InstallServiceSafeBoot   = 1652,
        RollbackDisabled         = 1653,
        InstallRejected          = 1654,
        /// <summary>
        /// Success that still needs a reboot, recognised in the same two forms as
        /// SuccessRebootInitiated: 3010 or 0x80070BC2.
        /// </summary>
        SuccessRebootRequired    = 3010,
    }
}
