using SelmeTix.Installation.Manifest;
using SelmeTix.Installation.Windows;
using SelmeTix.WebFrontend;
using System;
using System.IO;
using System.Reflection;

namespace SelmeTix.Installation.Windows
{
	/// <summary>
	/// Represents a location on disk where installation registry information is stored.
	/// </summary>
	public class WindowsInstallationRegistry : InstallationRegistry
	{
		#region Constants
		/// <summary>
		/// The folder name is shared by both hives. Only the parent folder differs: local app data
		/// for CurrentUser, Program Files for Machine.
		/// </summary>
		private const string HiveRoot = "SelmeTixInstallerRegistry";
		private const string ProductRoot = "Products";
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new <see cref="WindowsInstallationRegistry"/> to the specified registry hive.
		/// </summary>
		/// <param name="hive">The registry hive to use for the installation registry information.</param>
		/// <exception cref="ArgumentException">The specified registry hive is not supported.</exception>
		public WindowsInstallationRegistry(InstallationHive hive) : base(hive)
		{ }
		#endregion

		#region Overrides
		/// <summary>
		/// Any hive other than CurrentUser or Machine throws ArgumentException.
		/// </summary>
		private static string GetHiveRoot(InstallationHive hive)
		{
			string root;
			switch (hive)
			{
				case InstallationHive.CurrentUser:
					root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
						HiveRoot);
					break;
				case InstallationHive.Machine:
					root = Path.Combine(InstallationUtil.ProgramFilesDirectory,
						HiveRoot);
					break;
				default:
					throw new ArgumentException("Unrecognized registry hive: " + hive);
			}

			return root;
		}

		/// <inheritdoc />
		/// <exception cref="ArgumentException">The specified registry hive is not supported.</exception>
		protected override string GetRegistry(InstallationHive hive)
		{
			return Path.Combine(GetHiveRoot(hive), ProductRoot);
		}

		/// <inheritdoc />
		protected override void CreateRepositoryLocation()
		{
			// The hidden attribute is set only when the root folder is first created. An existing
			// folder keeps its attributes.
			DirectoryInfo di = new DirectoryInfo(GetHiveRoot(Hive));
			if (!di.Exists)
			{
				di.Create();
				// Mono keeps the state read before Create, and setting attributes on a directory
				// it still takes for missing throws.
				di.Refresh();
				di.Attributes = FileAttributes.Hidden | FileAttributes.Directory;
			}

			if (!Directory.Exists(RepositoryLocation))
				Directory.CreateDirectory(RepositoryLocation);
		}
		#endregion

		#region Registry Processing
		/// <summary>
		/// Gets the path tot he installer executable on disk.
		/// </summary>
		/// <param name="hive">The registry hive to check for the installer.</param>
		/// <returns>The absolute path to the installer executable.</returns>
		public static string GetInstallerLocation(InstallationHive hive)
		{
			// If in a loose file layout, we can easily test if we are the installer app.
			AppDomain domain = AppDomain.CurrentDomain;
			// A loaded assembly with the installer's name is used only if its signature checks
			// out. A failed check falls through to the registry lookup.
			foreach (Assembly ass in domain.GetAssemblies())
			{
				AssemblyName name = ass.GetName();
				if (name.Name == SelmeTixInstallerName)
				{
					if (!VerifySelmeTixInstallerSignature(name))
						break;

					return ass.Location;
				}
			}

			// Otherwise, check the registry.
			WindowsInstallationRegistry registry = new WindowsInstallationRegistry(hive);
			// Product 0 is looked up here as the installer's own entry.
			ProductRegistryInstallationInfo info = registry.GetProductInstallationInfo(0);

			string path = null;
			// The product may have been modified.
			if (info.ProductInfo.State == ProductRegistryInstallationState.Installed)
			{
				path = Path.Combine(info.ProductInfo.InstallationDirectory, "I-Novae Studios",
					"Installer", "SelmeTixInstall.exe");
			}

			// Null is returned when the product isn't in the Installed state or the path fails
			// validation.
			if (!string.IsNullOrWhiteSpace(path) && IsValidSelmeTixInstaller(path))
				return path;
			else
				return null;
		}
	}
	#endregion
}
