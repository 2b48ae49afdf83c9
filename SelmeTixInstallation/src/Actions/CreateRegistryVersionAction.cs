using System;

namespace SelmeTix.Installation.Actions
{
    /// <summary>
    /// An action that writes the product version to the product's registry key.
    /// </summary>
    public class CreateRegistryVersionAction : IInstallationAction
    {
        private Version Version { get; set; }

        private ProductInstallationRegistry Registry { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CreateRegistryVersionAction"/> class.
        /// </summary>
        /// <param name="registry">
        /// A reference to the registry interface.
        /// </param>
        /// <param name="version">
        /// A version to write to the registry.
        /// </param>
        public CreateRegistryVersionAction(ProductInstallationRegistry registry, Version version)
        {
            Registry = registry;
            // Stored as returned by SetUnusedToZero, so the value written by Execute and sized by
            // GetEstimatedSizeOnDisk is that form, not the raw argument.
            Version = version.SetUnusedToZero();
        }

        /// <inheritdoc />
        public ushort ActionID => 8;

        /// <inheritdoc />
        public bool RequiresElevation => Registry.HiveRegistry.Hive == InstallationHive.Machine;

        /// <inheritdoc />
        public IInstallationActionResult Execute(InstallationContext context)
        {
            context.Engine.Logger.WriteInfo($"Writing version '{Version}' to registry.");
            Registry.Version = Version;
            return new ActionFinishedNoValidation(MSIErrorCodes.Success);
        }

        /// <summary>
        /// Gets the approximate size on disk of the version value.
        /// </summary>
        /// <param name="engine">
        /// A reference to the engine for this installation.
        /// </param>
        /// <returns>
        /// The approximate size on disk.
        /// </returns>
        public long GetEstimatedSizeOnDisk(IInstallationEngine engine)
        {
            return Version.ToString().Length;
        }

        /// <inheritdoc />
        public long GetProgressMaximum(IInstallationEngine engine)
        {
            return 1L;
        }

        /// <inheritdoc />
        public IInstallationActionResult Undo(InstallationContext context)
        {
            context.Engine.Logger.WriteInfo("Deleting version from the registry.");
            // Undo removes the version value whatever it holds at that time.
            Registry.DeleteVersion();
            return new ActionFinishedNoValidation(MSIErrorCodes.Success);
        }

        /// <inheritdoc />
        public bool FlushValidators => false;

        /// <inheritdoc />
        public string[] GetDirectories()
        {
            return new string[0];
        }
    }
}
