/*
 * Late-bound COM description of how an installation behaves: user input, impact, reboot behavior
 * and network need. Also declares the DeploymentAction enum, whose implicit values run from daNone
 * at 0 to daDetection at 3.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace SelmeTix.Installation.Windows.WUA
{
    [ComImport]
    [Guid("D9A59339-E245-4DBD-9686-4D5763E39624")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IInstallationBehavior
    {
        [DispId(1610743809)]
        bool CanRequestUserInput { get; }

        [DispId(1610743810)]
        InstallationImpact Impact { get; }

        [DispId(1610743811)]
        InstallationRebootBehavior RebootBehavior { get; }

        [DispId(1610743812)]
        bool RequiresNetworkConnectivity { get; }
    }

    public enum DeploymentAction
    {
        daNone,
        daInstallation,
        daUninstallation,
        daDetection
    }
}
