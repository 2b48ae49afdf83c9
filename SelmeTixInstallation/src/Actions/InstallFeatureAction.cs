/*
 * Marks a feature, by GUID, as installed in the product registry on execute and unmarks it on
 * undo, each only when the registry's current state calls for it.
 */
using System;

namespace SelmeTix.Installation.Actions {
	/// <summary>
	/// An action to install a feature.
	/// </summary>
	public class InstallFeatureAction : IInstallationAction {
		private Guid m_featureGuid;

		/// <inheritdoc/>
		public ushort ActionID => (ushort)SharedActions.InstallFeature;
		/// <inheritdoc/>
		public bool RequiresElevation => false;
		public bool FlushValidators => false;

		public InstallFeatureAction(Guid featureGuid) {
			m_featureGuid = featureGuid;
		}

		/// <inheritdoc/>
		public IInstallationActionResult Execute(InstallationContext context) {
			// Running Execute on a feature that is already installed changes nothing and still
			// returns Success.
			if (!context.ProductRegistry.FeatureIsInstalled(m_featureGuid)) {
				context.ProductRegistry.InstallFeature(m_featureGuid);
			}
			return new ActionFinishedNoValidation(MSIErrorCodes.Success);
		}

		/// <inheritdoc/>
		public IInstallationActionResult Undo(InstallationContext context) {
			// Undo likewise returns Success whether or not the feature was registered.
			if (context.ProductRegistry.FeatureIsInstalled(m_featureGuid)) {
				context.ProductRegistry.UninstallFeature(m_featureGuid);
			}
			return new ActionFinishedNoValidation(MSIErrorCodes.Success);
		}

		/// <inheritdoc/>
		public long GetEstimatedSizeOnDisk(IInstallationEngine engine) {
			// Fixed estimates of 32 bytes on disk and one progress step.
			return 32;
		}

		/// <inheritdoc/>
		public long GetProgressMaximum(IInstallationEngine engine) {
			return 1;
		}

		/// <inheritdoc/>
		public string[] GetDirectories() {
			return new string[] { };
		}
	}
}
