using System;
using System.IO;

namespace SelmeTix
{
    /// <summary>
    /// The arguments for <see cref="IFileWatcher"/> wathcer events.
    /// </summary>
    public class FileWatcherEventArgs : EventArgs
    {
        /// <summary>
        /// The FileSystemChangeType that caused the FileSystem event to be raised.
        /// </summary>
        public WatcherChangeTypes ChangeType { get; private set; }

        /// <summary>
        /// The full path to the file that raised the FileSystem event.
        /// </summary>
        public Uri FullPath { get; private set; }

        /// <summary>
        /// The name of the file that raised the FileSystem event.
        /// </summary>
        public String Name { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileWatcherEventArgs"/> class.
        /// </summary>
        /// <param name="changeType">The type of change that occurred.</param>
        /// <param name="fullPath">The full path to the file that changed.</param>
        /// <param name="name">The name of the file that changed.</param>
        public FileWatcherEventArgs(WatcherChangeTypes changeType, Uri fullPath, String name)
        {
            // The values are set only here and cannot change after construction.
            ChangeType = changeType;
            FullPath = fullPath;
            Name = name;
        }
    }
}
