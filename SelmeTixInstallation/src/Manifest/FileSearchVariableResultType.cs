/*
 * Selects whether a file search yields the file's existence or its version.
 */
using System;
using SelmeTix.Installation.Actions.Windows;
using SelmeTix.Installation.Manifest.Windows;
using SelmeTix.Installation.Package;

namespace SelmeTix.Installation.Manifest
{
    public enum FileSearchVariableResultType
    {
        Exists,
        Version,
    }
}
