/*
 * Models a tree of installation directories in which each node knows its parent and its
 * subdirectories, and builds its full path by walking up to the root. Children get their Parent
 * set when passed to the constructor or added through InternalAddSubDirectory.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelmeTix.Installation
{
    /// <summary>
    /// Represents a directory that may be installed, and the subdirectories that will also be installed.
    /// </summary>
    public class InstallationDirectory : IInstallationDirectory
    {
        #region Fields
        protected List<InstallationDirectory> m_subDirs = null;
        #endregion

        #region Properties
        public string ID { get; private set; }
        public string Name { get; private set; }
        public IInstallationDirectory Parent { get; private set; }
        public IReadOnlyList<IInstallationDirectory> SubDirectories { get { return m_subDirs; } }
        /// <summary>
        /// Collects names from this directory up to the root, then puts the root first. That is the
        /// root's own Name when this is the root, and otherwise the root's FullPath, which is
        /// virtual and so can supply an absolute base. For a root whose FullPath is "C:\Apps", with
        /// child "bin" and grandchild "x64", the grandchild returns Path.Combine("C:\Apps", "bin",
        /// "x64").
        /// </summary>
        public virtual string FullPath
        {
            get
            {
                IInstallationDirectory dir = this;
                LinkedList<string> path = new LinkedList<string>();
                while (true)
                {
                    if (dir.Parent == null)
                    {
                        if (dir == this)
                        {
                            path.AddFirst(dir.Name);
                        }
                        else
                        {
                            path.AddFirst(dir.FullPath);
                        }
                        return System.IO.Path.Combine(path.ToArray());
                    }
                    else
                    {
                        path.AddFirst(dir.Name);
                        dir = dir.Parent;
                    }
                }
            }
        }

        #endregion

        public InstallationDirectory(string id, string name, IReadOnlyList<InstallationDirectory> subDirs)
        {
            if (String.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentException(String.Format("Invalid {0}.", "id"));
            }
            if (String.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException(String.Format("Invalid {0}.", "name"));
            }

            this.ID = id;
            this.Name = name;
            // The list is copied, so later changes to subDirs do not affect this directory, and a
            // null subDirs makes the List constructor throw ArgumentNullException.
            this.m_subDirs = new List<InstallationDirectory>(subDirs);
            foreach(InstallationDirectory dir in subDirs)
            {
                dir.Parent = this;
            }
        }

        /// <summary>
        /// Rejects a directory that already has a parent, then appends it and links it back to this
        /// directory.
        /// </summary>
        protected void InternalAddSubDirectory(InstallationDirectory dir)
        {
            if (dir.Parent != null)
            {
                throw new ArgumentException("dir already has a parent.", "dir");
            }

            this.m_subDirs.Add(dir);
            dir.Parent = this;
        }
    }
}
