using System;
using System.IO;

namespace SelmeTix
{
    /// <summary>
    /// Listens to the file system change notifications and raises events when 
    /// a directory, or file in a directory, changes. 
    /// </summary>
    public class DiskFileWatcher : IFileWatcher, IDisposable
    {
        /// <summary>
        /// The underlying <see cref="FileSystemWatcher"/> that is abstracted.
        /// </summary>
        private FileSystemWatcher m_fileWatcher;

        /// <summary>
        /// The event handler registered for <see cref="IFileWatcher.Changed"/>.
        /// </summary>
        private event FileWatcherEventHandler m_changed;

        /// <summary>
        /// The event handler registered for <see cref="IFileWatcher.Created"/>.
        /// </summary>
        private event FileWatcherEventHandler m_created;

        /// <summary>
        /// The event handler registered for <see cref="IFileWatcher.Deleted"/>.
        /// </summary>
        private event FileWatcherEventHandler m_deleted;

        /// <summary>
        /// The event handler registered for <see cref="IFileWatcher.Renamed"/>.
        /// </summary>
        private event RenamedFileWatcherEventHandler m_renamed;

        /// <summary>
        /// Gets or sets a value indicating whether the component is enabled.
        /// </summary>
        /// <returns>
        /// True if the component is enabled; otherwise, false. The default is false.
        /// </returns>
        /// <exception cref="T:System.ArgumentException">The <see cref="P:System.IO.FileSystemWatcher.EnableRaisingEvents" /> property is set to true, and either the <see cref="P:System.IO.FileSystemWatcher.Path" /> is set to null or an empty string ("") or the path does not exist.</exception>
        public bool EnableRaisingEvents
        {
            get { return m_fileWatcher.EnableRaisingEvents; }
            set { m_fileWatcher.EnableRaisingEvents = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether subdirectories within the specified path should be monitored.
        /// </summary>
        /// <returns>
        /// True if subdirectories should be monitored; otherwise, false. The default is false.
        /// </returns>
        public bool IncludeSubdirectories
        {
            get { return m_fileWatcher.IncludeSubdirectories; }
            set { m_fileWatcher.IncludeSubdirectories = value; }
        }

        /// <summary>
        /// Gets or sets the filter string, used to determine what files are monitored in a directory.
        /// </summary>
        /// <returns>
        /// The filter string. The default is "*.*" (Watches all files.)
        /// </returns>
        /// <exception cref="T:System.ArgumentNullException">The value for the filter was null.</exception>
        public string Filter
        {
            get { return m_fileWatcher.Filter; }
            set { m_fileWatcher.Filter = value; }
        }

        /// <summary>
        /// Gets or sets the size (in bytes) of the internal buffer.
        /// </summary>
        /// <returns>
        /// The internal buffer size in bytes. The default is 8192 (8 KB).
        /// </returns>
        public int InternalBufferSize
        {
            get { return m_fileWatcher.InternalBufferSize; }
            set { m_fileWatcher.InternalBufferSize = value; }
        }

        /// <summary>
        /// Gets or sets the type of changes to watch for.
        /// </summary>
        /// <returns>
        /// One of the <see cref="T:System.IO.NotifyFilters" /> values. The default is the bitwise OR combination of LastWrite, FileName, and DirectoryName.
        /// </returns>
        /// <exception cref="T:System.ArgumentException">The value was not valid.</exception>
        public NotifyFilters NotifyFilter
        {
            get { return m_fileWatcher.NotifyFilter; }
            set { m_fileWatcher.NotifyFilter = value; }
        }

        /// <summary>
        /// Gets or sets the path of the directory to watch.
        /// </summary>
        /// <returns>
        /// The path to monitor. The default is an empty string ("").
        /// </returns>
        public string Path
        {
            get { return m_fileWatcher.Path; }
            set { m_fileWatcher.Path = value; }
        }

        /// <summary>
        /// Occurs when a file or directory in the specified <see cref="IFileWatcher.Path"/> is changed.
        /// </summary>
        public event FileWatcherEventHandler Changed
        {
            add { m_changed += value; }
            remove { m_changed -= value; }
        }

        /// <summary>
        /// Occurs when a file or directory in the specified <see cref="IFileWatcher.Path"/> is created.
        /// </summary>
        public event FileWatcherEventHandler Created
        {
            add { m_created += value; }
            remove { m_created -= value; }
        }

        /// <summary>
        /// Occurs when a file or directory in the specified <see cref="IFileWatcher.Path"/> is deleted.
        /// </summary>
        public event FileWatcherEventHandler Deleted
        {
            add { m_deleted += value; }
            remove { m_deleted -= value; }
        }

        /// <summary>
        /// Occurs when the instance of <see cref="DiskFileWatcher"/> is unable to continue monitoring changes or
        /// when the internal buffer overflowed.
        /// </summary>
        public event ErrorEventHandler Error
        {
            // Error is forwarded straight to the inner watcher, so its sender is the
            // FileSystemWatcher, not this instance.
            add { m_fileWatcher.Error += value; }
            remove { m_fileWatcher.Error -= value; }
        }

        /// <summary>
        /// Occurs when a file or directory in the specified <see cref="IFileWatcher.Path"/> is renamed.
        /// </summary>
        public event RenamedFileWatcherEventHandler Renamed
        {
            add { m_renamed += value; }
            remove { m_renamed -= value; }
        }

        /// <summary>
        /// Our private builder that is used to create a new <see cref="Uri"/>
        /// whenever the <see cref="UriBuilder.Uri"/> property is accessed.
        /// </summary>
        private UriBuilder m_bldr = new UriBuilder();

        /// <summary>
        /// Initializes a new instance of the <see cref="DiskFileWatcher" /> class.
        /// </summary>
        public DiskFileWatcher()
        {
            m_fileWatcher = new FileSystemWatcher();
            // Inner events are hooked once here; public subscribers attach to the private events
            // later without rewiring.
            RegisterEvents();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DiskFileWatcher" /> class with a specific <see cref="path"/>.
        /// </summary>
        /// <param name="path">The path to watch.</param>
        public DiskFileWatcher(String path)
        {
            // FileSystemWatcher throws here if the path is empty or does not exist.
            m_fileWatcher = new FileSystemWatcher(path);
            RegisterEvents();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DiskFileWatcher"/> class with the specified path and file filter.
        /// </summary>
        /// <param name="path">The path to watch</param>
        /// <param name="filter">The file filter to match.</param>
        public DiskFileWatcher(String path, String filter)
        {
            m_fileWatcher = new FileSystemWatcher(path, filter);
            RegisterEvents();
        }

        /// <summary>
        /// Registers for events from <see cref="m_fileWatcher"/>.
        /// </summary>
        private void RegisterEvents()
        {
            m_fileWatcher.Changed += OnChanged;
            m_fileWatcher.Created += OnCreated;
            m_fileWatcher.Deleted += OnDeleted;
            m_fileWatcher.Renamed += OnRenamed;
        }

        /// <summary>
        /// Handles the <see cref="FileSystemWatcher.Renamed"/> event.
        /// </summary>
        /// <param name="sender">Ignored.</param>
        /// <param name="e">Provides details of the event.</param>
        private void OnRenamed(object sender, RenamedEventArgs e)
        {
            // Handlers run only when a subscriber exists, so no Uri is built when nobody listens.
            if (m_renamed != null)
            {
                // The new path's Uri is taken before the path is switched to the old one, since
                // both come from the same builder.
                m_bldr.Scheme = Uri.UriSchemeFile;
                m_bldr.Path = e.FullPath;
                var fullPath = m_bldr.Uri;
                m_bldr.Path = e.OldFullPath;
                m_renamed(this, new RenamedFileWatcherEventArgs(e.ChangeType, fullPath, e.Name, m_bldr.Uri, e.OldName));
            }
        }

        /// <summary>
        /// Handles the <see cref="FileSystemWatcher.Deleted"/> event.
        /// </summary>
        /// <param name="sender">Ignored.</param>
        /// <param name="e">Provides details of the event.</param>
        private void OnDeleted(object sender, FileSystemEventArgs e)
        {
            if (m_deleted != null)
            {
                UpdateUri(e);
                m_deleted(this, new FileWatcherEventArgs(e.ChangeType, m_bldr.Uri, e.Name));
            }
        }

        /// <summary>
        /// Handles the <see cref="FileSystemWatcher.Created"/> event.
        /// </summary>
        /// <param name="sender">Ignored.</param>
        /// <param name="e">Provides details of the event.</param>
        private void OnCreated(object sender, FileSystemEventArgs e)
        {
            if (m_created != null)
            {
                UpdateUri(e);
                m_created(this, new FileWatcherEventArgs(e.ChangeType, m_bldr.Uri, e.Name));
            }
        }

        /// <summary>
        /// Handles the <see cref="FileSystemWatcher.Changed"/> event.
        /// </summary>
        /// <param name="sender">Ignored.</param>
        /// <param name="e">Provides details of the event.</param>
        private void OnChanged(object sender, FileSystemEventArgs e)
        {
            if (m_changed != null)
            {
                UpdateUri(e);
                m_changed(this, new FileWatcherEventArgs(e.ChangeType, m_bldr.Uri, e.Name));
            }
        }

        /// <summary>
        /// Updates the <see cref="m_bldr"/> instance with the FileScheme and the FullPath from <see cref="e"/> param.
        /// </summary>
        /// <param name="e">Provides details of the event.</param>
        private void UpdateUri(FileSystemEventArgs e)
        {
            m_bldr.Scheme = Uri.UriSchemeFile;
            m_bldr.Path = e.FullPath;
        }

        /// <summary>
        /// Disposes of the <see cref="DiskFileWatcher"/> instance.
        /// This will stop all pending operations and render the <see cref="DiskFileWatcher"/> useless.
        /// </summary>
        public void Dispose()
        {
            // Only the inner watcher is disposed; handler lists stay attached.
            m_fileWatcher.Dispose();
        }
    }
}
