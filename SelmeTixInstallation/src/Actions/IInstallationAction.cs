/*
 * Contract for one reversible installation step: Execute and Undo take an InstallationContext and
 * return a result, alongside queries for elevation, disk size, progress maximum and directories.
 */
namespace SelmeTix.Installation.Actions
{
    public
    interface IInstallationAction
    {
        ushort ActionID { get; }
        bool RequiresElevation { get; }
        bool FlushValidators { get; }
        long GetEstimatedSizeOnDisk( IInstallationEngine engine );
        long GetProgressMaximum( IInstallationEngine engine );
        IInstallationActionResult Execute( InstallationContext context );
        IInstallationActionResult Undo( InstallationContext context );
        string[] GetDirectories();
    }
}
