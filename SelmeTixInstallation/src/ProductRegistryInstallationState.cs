/*
 * Product registry state; only Installed passes the path check in UninstallPathRegistryKeyValue.
 */
namespace SelmeTix.Installation
{
    public
    enum ProductRegistryInstallationState
    {
        None,
        Installed,
        Partial
    }
}
