using System;
using System.IO;

namespace SelmeTix
{
    /// <summary>
    /// Represents the method that will handle the Changed, Created and Deleted events of an <see cref="IFileWatcher"/>.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event data.</param>
    public delegate void FileWatcherEventHandler(object sender, FileWatcherEventArgs e);

    /// <summary>
    /// Represents the method that will handle the Renamed event of an <see cref="IFileWatcher"/>.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event data.</param>
    public delegate void RenamedFileWatcherEventHandler(object sender, RenamedFileWatcherEventArgs e);

    /// <summary>
    /// Listens to change notifications and raises events when a directory, or file in a directory, changes.
    /// </summary>
    public interface IFileWatcher
    {
        /// <summary>
        /// Gets or sets a value indicating whether the component is enabled.
        /// </summary>
        bool EnableRaisingEvents { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether subdirectories within the specified path should be monitored.
        /// </summary>
        bool IncludeSubdirectories { get; set; }

        /// <summary>
        /// Gets or sets the filter string, used to determine what files are monitored in a directory.
        /// </summary>
        string Filter { get; set; }

        /// <summary>
        /// Gets or sets the size (in bytes) of the internal buffer.
        /// </summary>
        int InternalBufferSize { get; set; }

        /// <summary>
        /// Gets or sets the type of changes to watch for.
        /// </summary>
        NotifyFilters NotifyFilter { get; set; }

        /// <summary>
        /// Gets or sets the path of the directory to watch.
        /// </summary>
        string Path { get; set; }

        /// <summary>
        /// Occurs when a file or directory in the specified <see cref="Path"/> is changed.
        /// </summary>
        event FileWatcherEventHandler Changed;

        /// <summary>
        /// Occurs when a file or directory in the specified <see cref="Path"/> is created.
        /// </summary>
        event FileWatcherEventHandler Created;

        /// <summary>
        /// Occurs when a file or directory in the specified <see cref="Path"/> is deleted.
        /// </summary>
        event FileWatcherEventHandler Deleted;

        /// <summary>
        /// Occurs when the watcher is unable to continue monitoring changes or when the internal buffer overflowed.
        /// </summary>
        event ErrorEventHandler Error;

        /// <summary>
        /// Occurs when a file or directory in the specified <see cref="Path"/> is renamed.
        /// </summary>
        event RenamedFileWatcherEventHandler Renamed;
    }
}
