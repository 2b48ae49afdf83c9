using System;
using System.IO;

namespace SelmeTix.Installation.Actions
{
	/// <summary>
	/// Creates a directory during installation and removes it again when empty.
	/// </summary>
	public class CreateDirectoryAction : IInstallationAction
	{
		#region Properties
		/// <inheritdoc />
		public ushort ActionID { get { return 2; } }

		/// <inheritdoc />
		public bool RequiresElevation { get { return false; } }

		/// <inheritdoc />
		public bool FlushValidators { get { return false; } }
		#endregion

		#region Overrides
		/// <summary>
		/// Holds the trimmed paths of every special folder. Undo never deletes a directory that
		/// matches one of them.
		/// </summary>
		private static readonly string[] EnvironmentDirectories;
		private static readonly char[] TrimChars = new char[] { '/', '\\' };

		#endregion

		#region Member Variables
		private string m_path;
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of a <see cref="CreateDirectoryAction"/> instance
		/// to create the specified directory.
		/// </summary>
		/// <param name="path">The absolute path to the directory to create.</param>
		public CreateDirectoryAction(string path)
		{
			m_path = path;
		}

		static CreateDirectoryAction()
		{
			Environment.SpecialFolder[] specialFolders =
				(Environment.SpecialFolder[])Enum.GetValues(typeof(Environment.SpecialFolder));
			EnvironmentDirectories = new string[specialFolders.Length];

			for (int i = 0; i < specialFolders.Length; ++i)
				EnvironmentDirectories[i] = Environment.GetFolderPath(specialFolders[i]).TrimEnd(TrimChars);
		}

		private static bool IsEnvironmentDirectory(string path)
		{
			path = path.TrimEnd(TrimChars);

			foreach (string envPath in EnvironmentDirectories)
			{
				// The comparison ignores case, since Windows paths do.
				if (path.Equals(envPath, StringComparison.OrdinalIgnoreCase))
					return true;
			}

			return false;
		}
		#endregion


		#region Install Logic
		/// <summary>
		/// Executes the installation action.
		/// </summary>
		/// <returns>The result of the installation action.</returns>
		public IInstallationActionResult Execute(InstallationContext context)
		{
			if (!Directory.Exists(m_path))
			{
				// Only one missing level is created. A missing parent fails instead of building
				// the whole chain, so each parent needs its own action that runs earlier.
				if (!Directory.Exists(Path.GetDirectoryName(m_path)))
				{
					context.Engine.Logger.WriteError(string.Format("Failed to create directory '{0}' because "
							+ "its parent directory does not exist.", m_path));
					return new ActionFinishedNoValidation(MSIErrorCodes.TransformFailure);
				}

				context.Engine.Logger.WriteInfo(string.Format("Creating directory {0}", m_path));
				Directory.CreateDirectory(m_path);
			}
			else
			{
				context.Engine.Logger.WriteInfo(string.Format("Directory '{0}' already exists", m_path));
			}

			return new ActionFinishedNoValidation(MSIErrorCodes.Success);
		}

		/// <summary>
		/// Undoes the installation action.
		/// </summary>
		/// <returns>The result of undoing the installation action.</returns>
		public IInstallationActionResult Undo(InstallationContext context)
		{
			// Directories that don't exist are a no-op. Special folders are never removed.
			if (Directory.Exists(m_path) && !IsEnvironmentDirectory(m_path))
			{
				bool hasFiles = false;
				// Any file at any depth keeps the directory. Folders that are empty, even nested
				// ones, are deleted recursively.
				foreach (string directory in Directory.EnumerateFiles(m_path, "*", SearchOption.AllDirectories))
				{
					hasFiles = true;
					break;
				}

				if (hasFiles)
					context.Engine.Logger.WriteWarning(string.Format("Could not remove directory {0} because it isn't empty.", m_path));
				else
				{
					context.Engine.Logger.WriteInfo(string.Format("Removing directory {0}", m_path));
					Directory.Delete(m_path, true);
				}
			}

			return new ActionFinishedNoValidation(MSIErrorCodes.Success);
		}

		/// <summary>
		/// Gets the estimated size of the installation, in bytes, that is added.
		/// </summary>
		/// <param name="engine">The <see cref="IInstallationEngine"/> responsible for executing
		///		the installation actions. This object should hold more information about the actions being applied.</param>
		/// <returns>The number of bytes that the installation action takes in disk space.</returns>
		public long GetEstimatedSizeOnDisk(SelmeTix.Installation.IInstallationEngine engine)
		{
			// The path length in characters stands in for the directory's size on disk.
			return m_path.Length;
		}

		/// <summary>
		/// Gets the maximum progress value for this action.
		/// </summary>
		/// <param name="engine">The <see cref="IInstallationEngine"/> responsible for executing
		///		the installation actions. This object should hold more information about the actions being applied.</param>
		/// <returns>The maximum progerss value for this action. Usually this will be the number of files that
		///		get installed.</returns>
		public long GetProgressMaximum(SelmeTix.Installation.IInstallationEngine engine)
		{
			return 1;
		}

		/// <summary>
		/// Gets the directories that are used as dependencies for this action. Directories specified anywhere but the
		///		top level will be ignored.
		/// </summary>
		/// <returns>The directories used as dependencies for this installation action.</returns>
		public string[] GetDirectories()
		{
			return new string[0];
		}
		#endregion
	}
}
