using SelmeTix.Installation.Windows;

namespace SelmeTix.Installation.Actions
{
	/// <summary>
	/// Writes the installation directory of a product to its product registry.
	/// </summary>
	public class CreateRegistryInstallationDirectoryAction : IInstallationAction
	{
		#region Properties

		/// <summary>
		/// The hive of this registry decides whether writing it needs elevation.
		/// </summary>
		private ProductInstallationRegistry Registry { get; set; }

		private string InstallationDirectory { get; set; }

		/// <inheritdoc />
		public ushort ActionID { get { return 7; } }

		/// <inheritdoc />
		public bool RequiresElevation { get { return Registry.HiveRegistry.Hive == InstallationHive.Machine; } }

		/// <inheritdoc />
		public bool FlushValidators { get { return false; } }
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of a <see cref="CreateRegistryInstallationDirectoryAction"/> instance
		/// to write the specified directory.
		/// </summary>
		/// <param name="registry">The product registry for the product being installed.</param>
		/// <param name="installationDirectory">The installation directory for the product.</param>
		public CreateRegistryInstallationDirectoryAction(ProductInstallationRegistry registry,
					string installationDirectory)
		{
			Registry = registry;
			this.InstallationDirectory = installationDirectory;
		}
		#endregion


		#region Install Logic

		/// <inheritdoc />
		public long GetEstimatedSizeOnDisk(SelmeTix.Installation.IInstallationEngine engine)
		{
			// The directory string's character count stands in as the bytes written. For example,
			// "C:\App" counts as 6.
			return InstallationDirectory.Length;
		}

		/// <inheritdoc />
		public long GetProgressMaximum(SelmeTix.Installation.IInstallationEngine engine)
		{
			return 1;
		}

		/// <inheritdoc />
		public IInstallationActionResult Execute(InstallationContext context)
		{
			context.Engine.Logger.WriteInfo(string.Format("Writing installation directory '{0}' to registry.",
					InstallationDirectory));
			// Undo deletes the value rather than restoring an earlier one.
			Registry.InstallationDirectory = InstallationDirectory;
			return new ActionFinishedNoValidation(MSIErrorCodes.Success);
		}

		/// <inheritdoc />
		public IInstallationActionResult Undo(InstallationContext context)
		{
			context.Engine.Logger.WriteInfo("Deleting installation directory from registry.");
			Registry.DeleteInstallationDirectory();
			return new ActionFinishedNoValidation(MSIErrorCodes.Success);
		}

		/// <inheritdoc />
		public string[] GetDirectories()
		{
			return new string[0];
		}
		#endregion
	}
}
