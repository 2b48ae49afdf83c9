/*
 * Provides the entry points for starting an installation. Create opens a package file, reads its
 * header and picks the engine class for the header's engine version. OpenPackageInCache finds a
 * cached package for a product version and checks it against an expected SHA-256 hash.
 * GetFinalInstallationType lets an explicitly requested installation type override the recommended
 * one.
 */
using SelmeTix.Installation.Package;
using SelmeTix.Installation.Windows;
using SelmeTix.WebFrontend.Models;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SelmeTix.Installation
{
    public static class InstallationEngine
    {
        /// <summary>
        /// If the package cannot be opened, the error is logged and the method returns false with a
        /// null engine; an unsupported engine version throws InvalidDataException instead.
        /// Otherwise the result is whatever LoadManifest returns.
        /// </summary>
        public static bool Create(int productID, string packagePath, ILogger logger, out IInstallationEngine engine)
        {
            if (logger == null)
            {
                // Without a logger, logs to a new file in the temp folder named from the product
                // ID and the current local time in hexadecimal.
                logger = new FileLogger(Path.Combine(Path.GetTempPath(), "SelmeTixInstaller_" + productID + '_' +
                    DateTime.Now.ToBinary().ToString("X") + ".log"));
            }

            FileStream package;
            try
            {
                package = File.Open(packagePath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete);
            }
            catch(Exception ex)
            {
                logger.WriteError(String.Format("Failed to load package:\n{0}", ex.ToString()));
                engine = null;
                return false;
            }

            // leaveOpen keeps the package stream open after the reader is disposed, because the
            // engine receives it in LoadManifest.
            using (BinaryReader rdr = new BinaryReader(package, Encoding.UTF8, true))
            {
                INDHeader header = new INDHeader(rdr);

                ushort engVer = header.EngineVersion;
                if (engVer == 1)
                {
                    engine = new WindowsInstallationEngine_v1(logger);
                }
                else
                {
                    throw new InvalidDataException(String.Format("Unsupported engine version of '{0}'.",
                        header.EngineVersion));
                }

                return engine.LoadManifest(header, productID, packagePath, package);
            }
        }

        /// <summary>
        /// Returns true with pkgPath set only when the product registry lists a cached package for
        /// the version and that file's SHA-256 matches the Base64 hash in patchEntry; on a mismatch
        /// pkgPath is cleared.
        /// </summary>
        public static bool OpenPackageInCache(int productID, PatchEntry patchEntry, InstallationHive hive,
                ProductRegistryInstallationInfo installationInfo, out string pkgPath)
        {
            WindowsInstallationRegistry reg = new WindowsInstallationRegistry(hive);
            pkgPath = null;

            FileAccess access = FileAccess.ReadWrite;
            ProductInstallationRegistry prodReg;
            try
            {
                // Write access is needed only to delete a cached package whose hash does not
                // match. When write access is refused, the registry is opened read-only and such a
                // package is left in place.
                prodReg = reg.OpenProductRegistry(productID, FileAccess.ReadWrite);
            }
            catch (UnauthorizedAccessException)
            {
                access = FileAccess.Read;
                prodReg = reg.OpenProductRegistry(productID, FileAccess.Read);
            }

            // A using statement accepts null, so a missing product registry simply skips the cache
            // check.
            using (prodReg)
            {
                if (prodReg != null && prodReg.HasPackageInCache(patchEntry.Version))
                {
                    pkgPath = prodReg.GetPathToPackageInCache(patchEntry.Version);

                    SHA256Hash cachedHash = new SHA256Hash(Convert.FromBase64String(patchEntry.PackageFileHash));
                    SHA256Hash fileHash;
                    using (FileStream pkgFile = File.Open(pkgPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        fileHash = SHA256Hash.Create(pkgFile);
                    }

                    if (!cachedHash.Equals(fileHash))
                    {
                        if ((access & FileAccess.Write) == FileAccess.Write)
                        {
                            prodReg.DeletePackageFromCache(patchEntry.Version);
                        }
                        pkgPath = null;
                    }
                }
            }

            return !String.IsNullOrEmpty(pkgPath);
        }

        /// <summary>
        /// The requested type wins whenever one was given; otherwise the recommended type is used.
        /// </summary>
        public static InstallationType GetFinalInstallationType(InstallationType recommendedInstallationType, InstallationType? requestedInstallationType)
        {
            if (requestedInstallationType.HasValue)
            {
                return requestedInstallationType.Value;
            }
            else
            {
                return recommendedInstallationType;
            }
        }
    }
}
