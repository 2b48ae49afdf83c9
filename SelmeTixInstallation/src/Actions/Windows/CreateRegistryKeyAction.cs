/*
 * Creates a Windows registry key under a chosen hive on execute, and deletes it along with all its
 * subkeys on undo. TryGetHive maps the hive enum to the matching root key. Both directions log the
 * operation and turn any exception into TransformFailure.
 */
using Microsoft.Win32;
using System;

namespace SelmeTix.Installation.Actions.Windows {
	public class CreateRegistryKeyAction : IInstallationAction {
		private RegistryHive m_hive;
		private string m_keyPath;

		public ushort ActionID => 2000;

		/// <summary>
		/// Elevation is requested for every hive except CurrentUser and ClassesRoot.
		/// </summary>
		public bool RequiresElevation => m_hive != RegistryHive.CurrentUser && m_hive != RegistryHive.ClassesRoot;

		public bool FlushValidators => false;

		public CreateRegistryKeyAction(RegistryHive hive, string keyPath) {
			m_hive = hive;
			m_keyPath = keyPath;
		}

		/// <summary>
		/// Returns false with a null key for any enum value not listed here, which Execute and Undo
		/// report as InvalidData.
		/// </summary>
		public static bool TryGetHive(RegistryHive hive, out RegistryKey hiveKey) {
			switch (hive) {
				case RegistryHive.ClassesRoot:
					hiveKey = Registry.ClassesRoot; break;
				case RegistryHive.CurrentConfig:
					hiveKey = Registry.CurrentConfig; break;
				case RegistryHive.CurrentUser:
					hiveKey = Registry.CurrentUser; break;
				case RegistryHive.LocalMachine:
					hiveKey = Registry.LocalMachine; break;
				case RegistryHive.PerformanceData:
					hiveKey = Registry.PerformanceData; break;
				case RegistryHive.Users:
					hiveKey = Registry.Users; break;
				default:
					hiveKey = null; return false;
			}
			return true;
		}

		public IInstallationActionResult Execute(InstallationContext context) {
			context.Engine.Logger.WriteInfo($"Creating registry key '{m_hive}\\{m_keyPath}'");

			if(!TryGetHive(m_hive, out var hiveKey)) {
				context.Engine.Logger.WriteError($"Failed to retrieve registry hive for '{m_hive}'.");
				return new ActionFinishedNoValidation(MSIErrorCodes.InvalidData);
			}

			try {
				// Opens the key as writable, creating any missing parts of the path; an existing
				// key is simply opened. The handle is disposed at once because only the key's
				// existence matters.
				hiveKey.CreateSubKey(m_keyPath, true).Dispose();
			} catch(Exception ex) {
				context.Engine.Logger.WriteError(ex.ToString());
				return new ActionFinishedNoValidation(MSIErrorCodes.TransformFailure);
			}

			return new ActionFinishedNoValidation(MSIErrorCodes.Success);
		}

		public IInstallationActionResult Undo(InstallationContext context) {
			context.Engine.Logger.WriteInfo($"Deleting registry key '{m_hive}\\{m_keyPath}'");

			if (!TryGetHive(m_hive, out var hiveKey)) {
				context.Engine.Logger.WriteError($"Failed to retrieve registry hive for '{m_hive}'.");
				return new ActionFinishedNoValidation(MSIErrorCodes.InvalidData);
			}

			try {
				// Passing false means a key that is already absent is not an error, so running
				// undo again still succeeds.
				hiveKey.DeleteSubKeyTree(m_keyPath, false);
			} catch (Exception ex) {
				context.Engine.Logger.WriteError(ex.ToString());
				return new ActionFinishedNoValidation(MSIErrorCodes.TransformFailure);
			}

			return new ActionFinishedNoValidation(MSIErrorCodes.Success);
		}

		public long GetEstimatedSizeOnDisk(IInstallationEngine engine) {
			// Registry keys count as zero bytes on disk and one progress step.
			return 0;
		}

		public long GetProgressMaximum(IInstallationEngine engine) {
			return 1;
		}

		public string[] GetDirectories() {
			return new string[] { };
		}
	}
}
