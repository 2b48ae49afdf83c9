/*
 * Node in a directory tree, with a parent, a read-only list of subdirectories, an ID, a name and a
 * full path.
 */
using System.Collections.Generic;

namespace SelmeTix.Installation
{
    public
    interface IInstallationDirectory
    {
        IInstallationDirectory Parent { get; }
        string ID { get; }
        string Name { get; }

        IReadOnlyList<IInstallationDirectory> SubDirectories { get; }
        string FullPath { get; }
    }
}
