using SelmeTix.Installation.Windows;

namespace SelmeTix.Installation.Actions
{
	/// <summary>
	/// Writes the installation level of a product to its product registry.
	/// </summary>
	public class CreateRegistryInstallationLevelAction : IInstallationAction
	{
		#region Properties

		/// <summary>
		/// The hive of this registry decides whether writing it needs elevation.
		/// </summary>
		private ProductInstallationRegistry Registry { get; set; }

		private int InstallationLevel { get; set; }

		/// <inheritdoc />
		public ushort ActionID { get { return 9; } }

		/// <inheritdoc />
		public bool RequiresElevation { get { return Registry.HiveRegistry.Hive == InstallationHive.Machine; } }

		/// <inheritdoc />
		public bool FlushValidators { get { return false; } }
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of a <see cref="CreateRegistryInstallationLevelAction"/> instance
		/// to write the specified installation level.
		/// </summary>
		/// <param name="registry">The product registry for the product being installed.</param>
		/// <param name="installationLevel">The installation level for the product.</param>
		public CreateRegistryInstallationLevelAction(ProductInstallationRegistry registry,
				int installationLevel)
		{
			Registry = registry;
			InstallationLevel = installationLevel;
		}
		#endregion


		#region Install Logic

		/// <inheritdoc />
		public IInstallationActionResult Execute(InstallationContext context)
		{
			context.Engine.Logger.WriteInfo(string.Format("Writing installation level {0} to registry.",
						InstallationLevel));
			Registry.InstallationLevel = InstallationLevel;
			return new ActionFinishedNoValidation(MSIErrorCodes.Success);
		}

		/// <inheritdoc />
		public long GetEstimatedSizeOnDisk(SelmeTix.Installation.IInstallationEngine engine)
		{
			// Four bytes are counted, the size of the Int32 level.
			return 4;
		}

		/// <inheritdoc />
		public long GetProgressMaximum(SelmeTix.Installation.IInstallationEngine engine)
		{
			return 1;
		}

		/// <inheritdoc />
		public IInstallationActionResult Undo(InstallationContext context)
		{
			context.Engine.Logger.WriteInfo("Deleting installation level from the registry.");
			// Undo deletes the level instead of restoring a previous value.
			Registry.DeleteInstallationLevel();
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
