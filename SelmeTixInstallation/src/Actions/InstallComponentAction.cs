/*
 * Records a component, by GUID and path, in the product registry on execute and removes that
 * record on undo. Each step checks the registry first, so neither one acts twice.
 */
using System;

namespace SelmeTix.Installation.Actions {
	/// <summary>
	/// An action to install a component.
	/// </summary>
	public class InstallComponentAction : IInstallationAction {
		private Guid m_componentGuid;
		private string m_path;

		/// <inheritdoc/>
		public ushort ActionID => (ushort)SharedActions.InstallComponent;
		/// <inheritdoc/>
		public bool RequiresElevation => false;
		public bool FlushValidators => false;

		public InstallComponentAction(Guid componentGuid, string path) {
			m_componentGuid = componentGuid;
			m_path = path;
		}

		/// <inheritdoc/>
		public IInstallationActionResult Execute(InstallationContext context) {
			// A component that is already installed is left as it is and keeps its existing path,
			// and Execute still reports Success.
			if(!context.ProductRegistry.ComponentIsInstalled(m_componentGuid)) {
				context.ProductRegistry.InstallComponent(m_componentGuid, m_path);
			}
			return new ActionFinishedNoValidation(MSIErrorCodes.Success);
		}

		/// <inheritdoc/>
		public IInstallationActionResult Undo(InstallationContext context) {
			// Undo removes the component only if it is registered, and reports Success either way.
			if(context.ProductRegistry.ComponentIsInstalled(m_componentGuid)) {
				context.ProductRegistry.UninstallComponent(m_componentGuid);
			}
			return new ActionFinishedNoValidation(MSIErrorCodes.Success);
		}

		/// <inheritdoc/>
		public long GetEstimatedSizeOnDisk(IInstallationEngine engine) {
			// Size and progress are fixed at 32 bytes on disk and one progress step.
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
