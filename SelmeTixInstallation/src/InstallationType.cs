/*
 * Kind of operation the engine performs; Install is 0, the default value.
 */
namespace SelmeTix.Installation
{
    public
    enum InstallationType
    {
        Install   = 0,
        Uninstall = 1,
        Repair    = 2,
        Modify    = 3,
        Upgrade   = 4
    }
}
