/*
 * Callback shape for cleanup work that receives the engine and returns nothing.
 */
namespace SelmeTix.Installation.Actions
{
    public
    delegate
    void InstallationActionCleanupDelegate( IInstallationEngine engine );
}
