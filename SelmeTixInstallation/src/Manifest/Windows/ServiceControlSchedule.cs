using SelmeTix.Installation.Actions;
using SelmeTix.Installation.Actions.Windows;
using SelmeTix.Installation.Package;

namespace SelmeTix.Installation.Manifest.Windows
{
    /// <summary>
    /// Defines the schedule for when the service control is run.
    /// </summary>
    public enum ServiceControlSchedule
    {
        /// <summary>
        /// Skip runs the control on neither install nor uninstall.
        /// </summary>
        Skip,
        Both,
        Uninstall,
        Install,
    }
}
