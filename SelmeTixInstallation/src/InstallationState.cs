/*
 * Three-way presence: Unknown is 0, the default value, then Absent or Installed.
 */
namespace SelmeTix.Installation
{
    public
    enum InstallationState
    {
        Unknown = 0,
        Absent = 1,
        Installed = 2,
    }
}
