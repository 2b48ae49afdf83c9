using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SelmeTix.Installation
{
    /// <summary>
    /// The place on disk where the products installed to one hive are recorded, one folder per
    /// product ID under <see cref="RepositoryLocation"/>.
    /// </summary>
    public abstract class InstallationRegistry
    {
        /// <summary>
        /// The assembly name of the installer executable.
        /// </summary>
        public const string SelmeTixInstallerName = "SelmeTixInstall";

        public InstallationHive Hive { get; private set; }

        /// <summary>
        /// The folder that holds the product folders of this hive.
        /// </summary>
        public string RepositoryLocation { get; private set; }

        /// <exception cref="ArgumentException">The specified registry hive is not supported.</exception>
        protected InstallationRegistry(InstallationHive hive)
        {
            Hive = hive;
            RepositoryLocation = GetRegistry(hive);
        }

        /// <summary>
        /// Gets the folder that holds the product folders of a hive.
        /// </summary>
        protected abstract string GetRegistry(InstallationHive hive);

        /// <summary>
        /// Creates <see cref="RepositoryLocation"/> when it does not exist.
        /// </summary>
        protected abstract void CreateRepositoryLocation();

        /// <summary>
        /// Looks in this registry's hive first and then in the other one. The result carries the
        /// hive the product was found in, or this hive when it was found in neither.
        /// </summary>
        public ProductRegistryInstallationInfo GetProductInstallationInfo(int productID)
        {
            ProductRegistryInstallationInfo info = GetProductInstallationInfo(productID, Hive);
            if (info.ProductInfo.State != ProductRegistryInstallationState.None)
            {
                return info;
            }
            InstallationHive otherHive = Hive == InstallationHive.Machine ? InstallationHive.CurrentUser : InstallationHive.Machine;
            ProductRegistryInstallationInfo otherInfo = GetProductInstallationInfo(productID, otherHive);
            return otherInfo.ProductInfo.State != ProductRegistryInstallationState.None ? otherInfo : info;
        }

        public ProductRegistryInstallationInfo GetProductInstallationInfo(int productID, InstallationHive hive)
        {
            string root = GetProductRoot(GetRegistry(hive), productID);
            return new ProductRegistryInstallationInfo(hive, ProductInstallationRegistry.GetProductInstallationInfo(root));
        }

        /// <summary>
        /// Opens the product's registry for writing, creating its folder when needed.
        /// </summary>
        public ProductInstallationRegistry CreateProductRegistry(int productID)
        {
            CreateRepositoryLocation();
            string root = GetProductRoot(RepositoryLocation, productID);
            Directory.CreateDirectory(root);
            return new ProductInstallationRegistry(this, root, FileAccess.ReadWrite, productID);
        }

        /// <summary>
        /// Opens the registry of a recorded product; null when the product has no folder.
        /// </summary>
        public ProductInstallationRegistry OpenProductRegistry(int productID, FileAccess access)
        {
            string root = GetProductRoot(RepositoryLocation, productID);
            if (!Directory.Exists(root))
            {
                return null;
            }
            return new ProductInstallationRegistry(this, root, access, productID);
        }

        private static string GetProductRoot(string registry, int productID)
        {
            return Path.Combine(registry, productID.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The installer is signed with the same key as this library, so their public key tokens
        /// must match.
        /// </summary>
        public static bool VerifySelmeTixInstallerSignature(AssemblyName name)
        {
            byte[] expected = typeof(InstallationRegistry).Assembly.GetName().GetPublicKeyToken() ?? new byte[0];
            byte[] actual = name.GetPublicKeyToken() ?? new byte[0];
            return expected.SequenceEqual(actual);
        }

        /// <summary>
        /// True when the file is an assembly named as the installer and signed like it.
        /// </summary>
        public static bool IsValidSelmeTixInstaller(string path)
        {
            if (!File.Exists(path))
            {
                return false;
            }
            try
            {
                AssemblyName name = AssemblyName.GetAssemblyName(path);
                return name.Name == SelmeTixInstallerName && VerifySelmeTixInstallerSignature(name);
            }
            catch (BadImageFormatException)
            {
                return false;
            }
        }
    }
}
