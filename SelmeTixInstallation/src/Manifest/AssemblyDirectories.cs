/*
 * DirectoryEntryCollection stores DirectoryEntry objects by ID, and Build turns their flat parent
 * links into trees of DirectoryItem. For each entry, Build walks up the parent chain and pushes
 * unbuilt entries onto a stack. The walk stops at a directory that is already built, at a
 * predefined root (InstallDir or ProgramMenuFolder), or at an error. It then pops the stack,
 * building slash-separated paths and attaching each directory to its parent or to the root list.
 * Problems are recorded in BuildState rather than thrown. CreateDirectoryItem then converts the
 * intermediate tree recursively.
 */
namespace SelmeTix.Installation.Manifest
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Immutable output node; SubDirectories holds the children that Build found for this
    /// directory.
    /// </summary>
    public class DirectoryItem
    {
        public string ID { get; }
        public string Name { get; }
        public string ParentID { get; }
        public DirectoryItem[] SubDirectories { get; }

        public DirectoryItem(string id, string name, string parentID, DirectoryItem[] subDirs)
        {
            ID = id;
            Name = name;
            ParentID = parentID;
            SubDirectories = subDirs;
        }
    }

    public class DirectoryEntryCollection
    {
        private Dictionary<string, DirectoryEntry> m_directories = new Dictionary<string, DirectoryEntry>();

        public DirectoryEntryCollection()
        {

        }

        /// <summary>
        /// The first entry with a given ID wins; a later duplicate returns false and does not
        /// replace it.
        /// </summary>
        public bool TryAddDirectory(DirectoryEntry dir)
        {
            if (m_directories.ContainsKey(dir.ID))
            {
                return false;
            }
            m_directories[dir.ID] = dir;
            return true;
        }

        public bool TryGetDirectory(string id, out DirectoryEntry dir)
        {
            return m_directories.TryGetValue(id, out dir);
        }

        public DirectoryEntry this[string id]
        {
            // An unknown id throws KeyNotFoundException; use TryGetDirectory when the id may be
            // absent.
            get { return m_directories[id]; }
        }

        /// <summary>
        /// Exact, case-sensitive match against the two predefined root names.
        /// </summary>
        public static bool IsPredefinedDirectory(string id)
        {
            if(id == "InstallDir" || id == "ProgramMenuFolder")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Build-time node pairing an entry with its full path and a growable child list, later
        /// frozen into DirectoryItem arrays.
        /// </summary>
        private class IntermediateDirectory
        {
            public string Path { get; }
            public DirectoryEntry Entry { get; }
            public List<IntermediateDirectory> SubDirectories { get; } = new List<IntermediateDirectory>();

            public IntermediateDirectory(DirectoryEntry entry, string path)
            {
                Entry = entry;
                Path = path;
            }
        }

        public List<DirectoryItem> Build(IPlatformManifest manifest, BuildState state)
        {
            var directoryPaths = new HashSet<string>();
            // Records the entries already built, so a shared ancestor chain is walked only once
            // across the loop.
            var interDirectories = new Dictionary<DirectoryEntry, IntermediateDirectory>(m_directories.Count);
            var sb = new StringBuilder();
            var directoryStack = new Stack<DirectoryEntry>(m_directories.Count);
            var rootDirs = new List<IntermediateDirectory>(m_directories.Count);

            // Dictionary order is not defined, so a child may come before its parent; both orders
            // end in the same tree because the walk reuses built ancestors.
            foreach (var pair in m_directories)
            {
                var dir = pair.Value;
                IntermediateDirectory parent = null;
                string predefinedParentDir = null;

                // Walk up the hierarchy until a directory that has already been processed is reached,
                // in which case its information is reused to construct the current directory.
                while (dir != null && !interDirectories.TryGetValue(dir, out parent))
                {
                    directoryStack.Push(dir);

                    // Get the parent directory, if this directory is a root node we will exit early.
                    if (!m_directories.TryGetValue(dir.ParentID, out DirectoryEntry parentDir))
                    {
                        // Check to see if this directory has its parent as a predefined directory,
                        // If it is then it is a root node and we can move onto our building phase.
                        if (DirectoryEntryCollection.IsPredefinedDirectory(dir.ParentID))
                        {
                            if (predefinedParentDir != null)
                            {
                                state.AddError(new BuildError(manifest, dir, $"Directory hierarchy cannot have multiple predefined directories: '{dir.ParentID}' and '{predefinedParentDir}'."));
                                break;
                            }
                            // Keep track of the predefined directory that this structure is using.
                            predefinedParentDir = dir.ParentID;
                        }
                        else
                        {
                            state.AddError(new BuildError(manifest, dir, $"Could not locate the parent directory '{dir.ParentID}' for directory '{dir.ID}'."));
                        }
                        break;
                    }

                    // A parent already on the stack means the chain loops back on itself.
                    if (directoryStack.Contains(parentDir))
                    {
                        state.AddError(new BuildError(manifest, dir, $"Directory '{dir.ID}' has a circular parent chain through '{parentDir.ID}'."));
                        break;
                    }

                    dir = parentDir;
                }

                // Initialize the string with the predefined directory.
                sb.Length = 0;
                // The walk sets either a predefined root or a built parent, never both. Example:
                // App (parent InstallDir) and bin (parent App), visiting bin first, push bin then
                // App, and popping gives "InstallDir/App" and then "InstallDir/App/bin".
                if(predefinedParentDir != null)
                {
                    sb.Append(predefinedParentDir);
                }

                // If the parent directory is present then insert it before the current path
                if (parent != null)
                {
                    // The built parent's Path already holds its full prefix, so only the new names
                    // are appended after it.
                    if(sb.Length > 0)
                    {
                        sb.Append('/');
                    }
                    sb.Append(parent.Path);
                }

                // Popping goes from the top-most ancestor downward, so each popped directory's
                // parent is the one popped just before it.
                while (directoryStack.Count > 0)
                {
                    dir = directoryStack.Pop();

                    if (sb.Length > 0)
                    {
                        sb.Append('/');
                    }
                    sb.Append(dir.Name);

                    var path = sb.ToString();
                    // A duplicate path is reported, but the directory is still added to the tree.
                    if (directoryPaths.Add(path) == false)
                    {
                        state.AddError(new BuildError(manifest, dir, $"Duplicate directory '{dir.ID}' with path '{path}'."));
                    }
                    // After a missing-parent or circular-chain error, the entries left on the
                    // stack are still built, becoming roots whose paths have no predefined prefix.
                    if (interDirectories.ContainsKey(dir))
                    {
                        state.AddError(new BuildError(manifest, dir, $"Unexpected error. Directory '{dir.ID}' was processed twice."));
                        continue;
                    }
                    var imdir = new IntermediateDirectory(dir, path);
                    if(parent != null)
                    {
                        parent.SubDirectories.Add(imdir);
                    }
                    else
                    {
                        rootDirs.Add(imdir);
                    }
                    interDirectories[dir] = imdir;

                    // For the next iteration pass this directory as the parent
                    parent = imdir;
                }
            }

            // Only roots are added here; their descendants are reached through
            // CreateDirectoryItem's recursion.
            var directoryItems = new List<DirectoryItem>(interDirectories.Count);
            foreach (var dir in rootDirs)
            {
                directoryItems.Add(CreateDirectoryItem(dir));
            }

            return directoryItems;
        }

        /// <summary>
        /// Depth-first recursion, so its depth follows the depth of the directory tree.
        /// </summary>
        private DirectoryItem CreateDirectoryItem(IntermediateDirectory dir)
        {
            var subDirItems = new DirectoryItem[dir.SubDirectories.Count];
            for (int i = 0; i < subDirItems.Length; i++)
            {
                subDirItems[i] = CreateDirectoryItem(dir.SubDirectories[i]);
            }
            return new DirectoryItem(dir.Entry.ID, dir.Entry.Name, dir.Entry.ParentID, subDirItems);
        }
    }
}
