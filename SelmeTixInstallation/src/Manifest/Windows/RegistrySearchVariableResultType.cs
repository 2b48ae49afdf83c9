/*
 * Selects whether a registry search yields the value or only its existence.
 */
using SelmeTix.Installation.Actions.Windows;
using SelmeTix.Installation.Package;

namespace SelmeTix.Installation.Manifest.Windows
{
    public enum RegistrySearchVariableResultType
    {
        Value,
        Exists,
    }
}
