/*
 * Describes one release of a product: its version, creation time and release notes, plus the full
 * package and the patch with their hashes and byte sizes. Both hashes are stored as Base64
 * strings. One constructor encodes raw hash bytes and another takes strings that are already
 * encoded. The parameterless constructor leaves every property at its default. WebClientProducts
 * returns this type, singly or in arrays, from its news, latest-version and patch queries.
 */
using System;

namespace SelmeTix.WebFrontend.Models
{
    public class PatchEntry
    {
        public int ProductID { get; set; }
        public Version Version { get; set; }
        public DateTime DateCreated { get; set; }
        public string ReleaseNotes { get; set; }
        public string PackageFileHash { get; set; }
        public string PatchFileHash { get; set; }
        public long PackageSizeInBytes { get; set; }
        public long PatchSizeInBytes { get; set; }
        public string ProductName { get; set; }

        public PatchEntry()
        {
        }

        /// <summary>
        /// Encodes the hash bytes with Convert.ToBase64String, so a null pkgFileHash throws
        /// ArgumentNullException.
        /// </summary>
        public PatchEntry(int productID, Version version, DateTime dateCreated,
            string releaseNotes, byte[] pkgFileHash, byte[] patchFileHash, long pkgSizeInBytes, long patchSizeInBytes,
            string productName)
        {
            ProductID = productID;
            Version = version;
            DateCreated = dateCreated;
            ReleaseNotes = releaseNotes;
            PackageFileHash = Convert.ToBase64String(pkgFileHash);
            PackageSizeInBytes = pkgSizeInBytes;
            PatchSizeInBytes = patchSizeInBytes;
            ProductName = productName;
            // Only the patch hash is optional here: a null patchFileHash leaves PatchFileHash null
            // instead of throwing.
            if (patchFileHash != null)
            {
                PatchFileHash = Convert.ToBase64String(patchFileHash);
            }
        }

        /// <summary>
        /// Stores both hash strings as given, without checking that they are valid Base64 or
        /// non-null.
        /// </summary>
        public PatchEntry(int productID, Version version, DateTime dateCreated,
            string releaseNotes, string pkgFileHashBase64, string patchFileHashBase64, long pkgSizeInBytes, long patchSizeInBytes,
            string productName)
        {
            ProductID = productID;
            Version = version;
            DateCreated = dateCreated;
            ReleaseNotes = releaseNotes;
            PackageFileHash = pkgFileHashBase64;
            PackageSizeInBytes = pkgSizeInBytes;
            PatchSizeInBytes = patchSizeInBytes;
            PatchFileHash = patchFileHashBase64;
            ProductName = productName;
        }
    }
}
