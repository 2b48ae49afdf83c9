/*
 * Installation scope used by the engine's Hive and by registry lookups.
 */
namespace SelmeTix.Installation
{
    public
    enum InstallationHive
    {
        CurrentUser,
        Machine
    }
}
