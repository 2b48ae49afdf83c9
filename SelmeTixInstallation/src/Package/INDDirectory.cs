using System;
using System.Collections.Generic;

namespace SelmeTix.Installation.Package
{
    /// <summary>
    /// A directory declared by a package. As a variable it reads as its full path, which follows
    /// its parents; it cannot be set.
    /// </summary>
    public class INDDirectory : InstallationDirectory, IInstallationEngineVariable
    {
        public INDDirectory(string id, string relativePath, List<INDDirectory> subDirectories)
            : base(id, relativePath, subDirectories)
        {
        }

        public string Value
        {
            get { return FullPath; }
            set { throw new NotSupportedException(); }
        }

        public bool IsReadOnly => true;
    }
}
