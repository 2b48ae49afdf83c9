using SelmeTix.Installation.Manifest.Windows;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace SelmeTix.Installation.Actions.Windows
{
	/// <summary>
	/// Creates a shell link (.lnk) through the shell's ShellLink COM object. Undo deletes the link.
	/// </summary>
	public class CreateShortcutAction : IInstallationAction
	{
		#region Interop
		/// <summary>
		/// The shell link object, CLSID_ShellLink.
		/// </summary>
		[ComImport]
		[Guid("00021401-0000-0000-C000-000000000046")]
		private class ShellLink
		{
		}

		/// <summary>
		/// IShellLinkW. COM calls go through the vtable, so every method is declared, in order.
		/// </summary>
		[ComImport]
		[Guid("000214F9-0000-0000-C000-000000000046")]
		[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		private interface IShellLinkW
		{
			void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile, int cch,
				out WIN32_FIND_DATA pfd, SLGP_FLAGS fFlags);
			void GetIDList(out IntPtr ppidl);
			void SetIDList(IntPtr pidl);
			void GetDescription([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszName, int cch);
			void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string pszName);
			void GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszDir, int cch);
			void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string pszDir);
			void GetArguments([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszArgs, int cch);
			void SetArguments([MarshalAs(UnmanagedType.LPWStr)] string pszArgs);
			void GetHotkey(out short pwHotkey);
			void SetHotkey(short wHotkey);
			void GetShowCmd(out int piShowCmd);
			void SetShowCmd(int iShowCmd);
			void GetIconLocation([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszIconPath, int cch,
				out int piIcon);
			void SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string pszIconPath, int iIcon);
			void SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] string pszPathRel, int dwReserved);
			void Resolve(IntPtr hwnd, SLR_FLAGS fFlags);
			void SetPath([MarshalAs(UnmanagedType.LPWStr)] string pszFile);
		}

		private const int SW_SHOWNORMAL = 1;
		private const int SW_SHOWMAXIMIZED = 3;
		private const int SW_SHOWMINNOACTIVE = 7;
		#endregion

		#region Member Variables
		private IInstallationEngine m_engine;
		private string m_path;
		private string m_objectFilename;
		private string m_keyPath;
		private string m_workingDirectory;
		private ShortcutShowWindowCmd m_showCmd;
		private string m_description;
		private string m_arguments;
		private string m_iconPath;
		#endregion

		#region Properties
		/// <inheritdoc />
		public ushort ActionID { get { return WindowsActions.CreateShortcut; } }

		/// <inheritdoc />
		public bool RequiresElevation { get { return false; } }

		/// <inheritdoc />
		public bool FlushValidators { get { return false; } }
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="CreateShortcutAction"/> class.
		/// </summary>
		/// <param name="engine">The engine that resolves the directories and variables.</param>
		/// <param name="path">The ID of the directory the shortcut is placed in.</param>
		/// <param name="objectFilename">The name of the shortcut; ".lnk" is added when missing.</param>
		/// <param name="keyPath">The target of the shortcut; may hold variables.</param>
		/// <param name="workingDir">The ID of the target's working directory, or empty.</param>
		/// <param name="showCmd">How the target's window is shown.</param>
		/// <param name="description">The shortcut's description; may hold variables.</param>
		/// <param name="arguments">The arguments passed to the target; may hold variables.</param>
		/// <param name="iconPath">The file holding the shortcut's icon, or empty for the target's.</param>
		public CreateShortcutAction(IInstallationEngine engine, string path, string objectFilename, string keyPath,
			string workingDir, ShortcutShowWindowCmd showCmd, string description, string arguments, string iconPath)
		{
			m_engine = engine;
			m_path = path;
			m_objectFilename = objectFilename;
			m_keyPath = keyPath;
			m_workingDirectory = workingDir;
			m_showCmd = showCmd;
			m_description = description;
			m_arguments = arguments;
			m_iconPath = iconPath;
		}
		#endregion

		#region Install Logic
		/// <inheritdoc />
		public IInstallationActionResult Execute(InstallationContext context)
		{
			if (!TryGetLinkPath(out string linkPath))
				return new ActionFinishedNoValidation(MSIErrorCodes.InvalidField);

			string workingDirectory = "";
			if (!m_engine.ProcessString(m_keyPath ?? "", out string target)
				|| !m_engine.ProcessString(m_arguments ?? "", out string arguments)
				|| !m_engine.ProcessString(m_description ?? "", out string description)
				|| (!string.IsNullOrWhiteSpace(m_workingDirectory)
					&& !m_engine.TryGetProcessedVariableValue(m_workingDirectory, out workingDirectory)))
			{
				m_engine.Logger.WriteError(string.Format("Failed to resolve the target, arguments, description or "
						+ "working directory of shortcut '{0}'.", linkPath));
				return new ActionFinishedNoValidation(MSIErrorCodes.InvalidField);
			}

			m_engine.Logger.WriteInfo(string.Format("Creating shortcut '{0}' to '{1}'.", linkPath, target));

			IShellLinkW link = null;
			try
			{
				link = (IShellLinkW)new ShellLink();
				link.SetPath(target);
				link.SetArguments(arguments);
				link.SetDescription(description);
				link.SetWorkingDirectory(workingDirectory);
				link.SetShowCmd(m_showCmd == ShortcutShowWindowCmd.Maximized ? SW_SHOWMAXIMIZED :
					m_showCmd == ShortcutShowWindowCmd.MinimizedNoActive ? SW_SHOWMINNOACTIVE : SW_SHOWNORMAL);
				if (!string.IsNullOrWhiteSpace(m_iconPath))
					link.SetIconLocation(m_iconPath, 0);

				((IPersistFile)link).Save(linkPath, true);
			}
			catch (Exception ex)
			{
				m_engine.Logger.WriteError(ex.ToString());
				return new ActionFinishedNoValidation(MSIErrorCodes.Failure);
			}
			finally
			{
				if (link != null)
					Marshal.ReleaseComObject(link);
			}

			return new ActionFinishedNoValidation(MSIErrorCodes.Success);
		}

		/// <inheritdoc />
		public IInstallationActionResult Undo(InstallationContext context)
		{
			if (!TryGetLinkPath(out string linkPath))
				return new ActionFinishedNoValidation(MSIErrorCodes.InvalidField);

			m_engine.Logger.WriteInfo(string.Format("Deleting shortcut '{0}'.", linkPath));
			try
			{
				// A missing link is not an error, so Undo can run even when Execute never did.
				File.Delete(linkPath);
			}
			catch (Exception ex)
			{
				m_engine.Logger.WriteError(ex.ToString());
				return new ActionFinishedNoValidation(MSIErrorCodes.Failure);
			}

			return new ActionFinishedNoValidation(MSIErrorCodes.Success);
		}

		/// <summary>
		/// Combines the shortcut's directory and name into the path of the .lnk file.
		/// </summary>
		private bool TryGetLinkPath(out string linkPath)
		{
			linkPath = null;
			if (!m_engine.TryGetProcessedVariableValue(m_path, out string directory))
			{
				m_engine.Logger.WriteError(string.Format("Failed to resolve directory '{0}' of shortcut '{1}'.",
						m_path, m_objectFilename));
				return false;
			}

			string name = m_objectFilename ?? "";
			if (!name.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase))
				name += ".lnk";
			linkPath = Path.Combine(directory, name);
			return true;
		}

		/// <inheritdoc />
		public long GetEstimatedSizeOnDisk(IInstallationEngine engine)
		{
			return 0;
		}

		/// <inheritdoc />
		public long GetProgressMaximum(IInstallationEngine engine)
		{
			return 1;
		}

		/// <summary>
		/// The shortcut's directory, so that it is created before the shortcut.
		/// </summary>
		public string[] GetDirectories()
		{
			return new string[] { m_path };
		}
		#endregion
	}
}
