using System;
using System.IO;

namespace SelmeTix.Installation.Manifest
{
    /// <summary>
    /// Contains information about a file that is to be packaged with an installer.
    /// </summary>
    public class ValidatedFileInfo
    {
        /// <summary>
        /// The source file's full path, as resolved by PackageFile.
        /// </summary>
        FileInfo sourceFileInfo;
        /// <summary>
        /// Holds null when the product is packaged without compression. When compression is on, it
        /// points to a temporary file that GZip output is written to.
        /// </summary>
        FileInfo compressedFileInfo;
        /// <summary>
        /// Identifies the file within the package. PackageFile passes in the hash of the
        /// lower-cased full path, so two paths that differ only by case share one entry.
        /// </summary>
        int hashCode;

        /// <summary>
        /// The file that is to be packaged.
        /// </summary>
        public FileInfo SourceFileInfo => sourceFileInfo;
        /// <summary>
        /// The compressed version of the file.
        /// </summary>
        public FileInfo CompressedFileInfo => compressedFileInfo;
        /// <summary>
        /// The hash code that will identify this file.
        /// </summary>
        public int HashCode => hashCode;

        /// <summary>
        /// The SHA-256 hash of the source.
        /// </summary>
        public SHA256Hash Sha256Hash { get; set; }

        /// <summary>
        /// The human readable ID used for this file.
        /// </summary>
        public string ID { get; private set; }


        /// <summary>
        /// Creates a new instance of <see cref="ValidatedFileInfo"/> with the specified source and compressed file info.
        /// </summary>
        /// <param name="source">
        /// The source file.
        /// </param>
        /// <param name="compressed">
        /// The compressed file.
        /// </param>
        /// <param name="hashCode">
        /// The source file's hash code.
        /// </param>
        public ValidatedFileInfo(FileInfo source, FileInfo compressed, int hashCode)
        {
            // Equals is not overridden, so two instances with the same hash code compare equal
            // only by reference. Any de-duplication has to key on HashCode or GetHashCode.
            this.sourceFileInfo = source;
            this.compressedFileInfo = compressed;
            this.hashCode = hashCode;
        }

        /// <summary>
        /// Returns the hash code assigned for this file.
        /// </summary>
        /// <returns>
        /// <see cref="HashCode"/>
        /// </returns>
        public override int GetHashCode() => hashCode;
    }
}
