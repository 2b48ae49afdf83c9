using System.IO;

namespace SelmeTix.Installation
{
    /// <summary>
    /// Represents an entry in a <see cref="FileTable"/> object.
    /// </summary>
    public class FileTableEntry
    {
        /// <summary>
        /// Gets the hash code for the name of the file or directory this entry represents.
        /// Used by <see cref="FileTable"/> to efficiently find files by name.
        /// </summary>
        public int NameHashCode { get; private set; }
        /// <summary>
        /// Gets the name (path) of the file or directory this entry represents.
        /// </summary>
        public string FileName { get; private set; }
        /// <summary>
        /// Gets a <see cref="SHA256Hash"/> of the contents of this file.
        /// Directory entries do not have file content hashes.
        /// </summary>
        public SHA256Hash FileContentsHashCode { get; private set; }
        /// <summary>
        /// Gets the size of the file this entry represents.
        /// Directory entries always have a file size of 0.
        /// </summary>
        public long FileSize { get; private set; }
        /// <summary>
        /// Gets the size of this file as represented in the corresponding <see cref="FileTable"/> object.
        /// If a file is not compressed, it's compressed file size will be set to 0.
        /// </summary>
        public long CompressedFileSize { get; private set; }

        private FileTableEntry()
        {
        }

        /// <summary>
        /// This constructor leaves FileName null.
        /// </summary>
        public FileTableEntry(int nameHashCode, SHA256Hash fileContentsHashCode,
                long fileSize, long compressedFileSize)
        {
            this.NameHashCode = nameHashCode;
            this.FileContentsHashCode = fileContentsHashCode;
            this.FileSize = fileSize;
            this.CompressedFileSize = compressedFileSize;
        }

        /// <summary>
        /// Field order must match the table layout: name hash, length-prefixed name, content hash,
        /// size, then compressed size.
        /// </summary>
        public static FileTableEntry Deserialize(BinaryReader rdr)
        {
            FileTableEntry entry = new FileTableEntry()
            {
                NameHashCode          = rdr.ReadInt32(),
                FileName              = rdr.ReadString(),
                FileContentsHashCode  = SHA256Hash.Deserialize(rdr),
                FileSize              = rdr.ReadInt64(),
                CompressedFileSize    = rdr.ReadInt64()
            };
            return entry;
        }

        public override int GetHashCode()
        {
            return this.NameHashCode;
        }

        /// <summary>
        /// Two entries are equal when their name hashes match, which is consistent with
        /// GetHashCode. FileName and sizes are ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is FileTableEntry && (object.ReferenceEquals(this, obj) || this.NameHashCode == ((FileTableEntry)obj).NameHashCode);
        }

        public override string ToString()
        {
            return this.FileName;
        }
    }
}
