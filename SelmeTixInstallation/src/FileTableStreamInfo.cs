/*
 * Bundles an entry with a reader on its contents and, for an entry decompressed to a temporary
 * file, that file's path; IsTempFile is true exactly when a path is set.
 */
using System;
using System.IO;

namespace SelmeTix.Installation
{
    public class FileTableStreamInfo : IDisposable
    {
        public FileTableEntry Entry { get; private set; }
        public BinaryReader Stream { get; private set; }
        public string Path { get; private set; }
        public bool IsTempFile { get { return Path != null; } }

        public FileTableStreamInfo(FileTableEntry entry, BinaryReader stream, string path)
        {
            this.Entry = entry;
            this.Stream = stream;
            this.Path = path;
        }

        /// <summary>
        /// Disposes only the reader; FileTable creates its readers with leaveOpen, so the
        /// underlying stream and any temporary file stay with the table.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Stream.Dispose();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
        }
    }
}
