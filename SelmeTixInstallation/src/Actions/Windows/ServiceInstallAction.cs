/*
 * Registers a service with the Windows service control manager on Execute and removes it on Undo,
 * calling advapi32 directly. Execute expands the entry's path and arguments through the engine,
 * quotes the path into one command line, and hands the entry's type, start mode, error control,
 * group, dependencies and account to CreateService, then sets the description on the new handle.
 * Undo opens the service with delete access alone and deletes it. Handles are closed in finally
 * blocks, the service's before the manager's. Each failing step returns through Failed, so an
 * entry that is not vital ends in Success with a warning; a failed description only warns.
 */
using SelmeTix.Installation.Manifest.Windows;
using SelmeTix.Installation.Windows;
using System;
using System.Runtime.InteropServices;

namespace SelmeTix.Installation.Actions.Windows
{
	/// <summary>
	/// Registers a Windows service with the service control manager. Undo deletes it.
	/// </summary>
	public class ServiceInstallAction : IInstallationAction
	{
		#region Interop
		/// <summary>
		/// Requested for the handle CreateService returns; Undo asks only for DELETE, which is all
		/// DeleteService needs.
		/// </summary>
		private const uint SERVICE_ALL_ACCESS = 0xF01FF;
		private const uint DELETE = 0x10000;

		[DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern IntPtr OpenSCManager(string lpMachineName, string lpDatabaseName, SCM_ACCESS dwDesiredAccess);

		[DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateService(IntPtr hSCManager, string lpServiceName, string lpDisplayName,
			uint dwDesiredAccess, ServiceType dwServiceType, ServiceStartType dwStartType,
			ServiceErrorControl dwErrorControl, string lpBinaryPathName, string lpLoadOrderGroup, IntPtr lpdwTagId,
			string lpDependencies, string lpServiceStartName, string lpPassword);

		[DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern IntPtr OpenService(IntPtr hSCManager, string lpServiceName, uint dwDesiredAccess);

		[DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern bool ChangeServiceConfig2(IntPtr hService, ServiceConfig dwInfoLevel,
			ref SERVICE_DESCRIPTION lpInfo);

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool DeleteService(IntPtr hService);

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool CloseServiceHandle(IntPtr hSCObject);
		#endregion

		#region Member Variables
		private ServiceInstallEntry m_entry;
		#endregion

		#region Properties
		/// <inheritdoc />
		public ushort ActionID { get { return WindowsActions.ServiceInstall; } }

		/// <summary>
		/// Only an administrator can create or delete a service.
		/// </summary>
		public bool RequiresElevation { get { return true; } }

		/// <inheritdoc />
		public bool FlushValidators { get { return false; } }
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceInstallAction"/> class.
		/// </summary>
		/// <param name="entry">The service to install, as read from the package.</param>
		public ServiceInstallAction(ServiceInstallEntry entry)
		{
			m_entry = entry;
		}
		#endregion

		#region Install Logic
		/// <inheritdoc />
		public IInstallationActionResult Execute(InstallationContext context)
		{
			IInstallationEngine engine = context.Engine;
			// Both strings must resolve; if the path fails, the arguments are not processed and
			// the action ends through Failed.
			if (!engine.ProcessString(m_entry.Path, out string path) ||
				!engine.ProcessString(m_entry.Arguments, out string arguments))
			{
				engine.Logger.WriteError(string.Format("Failed to resolve the path or arguments of service '{0}'.",
						m_entry.ServiceName));
				return Failed(engine);
			}

			// Quoting keeps a path with spaces from being split: path C:\App\svc.exe with
			// arguments -run gives "C:\App\svc.exe" -run, while empty or whitespace arguments give
			// just "C:\App\svc.exe".
			string binaryPath = string.IsNullOrWhiteSpace(arguments) ?
				string.Format("\"{0}\"", path) : string.Format("\"{0}\" {1}", path, arguments);
			// Interactive adds the InteractiveProcess flag to the entry's own type instead of
			// replacing it.
			ServiceType type = m_entry.Interactive ? m_entry.Type | ServiceType.InteractiveProcess : m_entry.Type;
			// The dependency list is double-null-terminated; marshaling adds the final null.
			string dependencies = m_entry.DependsOn.Length == 0 ? null : string.Join("\0", m_entry.DependsOn) + "\0";

			engine.Logger.WriteInfo(string.Format("Installing service '{0}' for '{1}'.", m_entry.ServiceName, binaryPath));

			// Creating a service needs the create-service right on the manager as well as connect.
			IntPtr scm = OpenSCManager(null, null, SCM_ACCESS.SC_MANAGER_CONNECT | SCM_ACCESS.SC_MANAGER_CREATE_SERVICE);
			if (scm == IntPtr.Zero)
			{
				engine.Logger.WriteError(string.Format("Failed to open the service control manager: error {0}.",
						Win32ErrorCodes.GetLastErrorCode()));
				return Failed(engine);
			}

			try
			{
				// NullIfEmpty turns an empty group, account or password into null, which
				// CreateService takes as no group and the LocalSystem account; IntPtr.Zero asks
				// for no tag.
				IntPtr service = CreateService(scm, m_entry.ServiceName, m_entry.DisplayName, SERVICE_ALL_ACCESS, type,
					m_entry.Start, m_entry.ErrorControl, binaryPath, NullIfEmpty(m_entry.LoadOrderGroup), IntPtr.Zero,
					dependencies, NullIfEmpty(m_entry.Account), NullIfEmpty(m_entry.Password));
				if (service == IntPtr.Zero)
				{
					int error = Win32ErrorCodes.GetLastErrorCode();
					// A repair runs the action again over the service the install made.
					if (error == Win32ErrorCodes.ERROR_SERVICE_EXISTS)
					{
						engine.Logger.WriteInfo(string.Format("Service '{0}' is already installed.", m_entry.ServiceName));
						// The existing service is left with its current configuration; nothing
						// here updates it to match the entry.
						return new ActionFinishedNoValidation(MSIErrorCodes.Success);
					}

					engine.Logger.WriteError(string.Format("Failed to install service '{0}': error {1}.",
							m_entry.ServiceName, error));
					return Failed(engine);
				}

				try
				{
					// The struct is built even for an empty description but is only passed when
					// there is one; a failure just warns because the service is already
					// registered.
					SERVICE_DESCRIPTION description = new SERVICE_DESCRIPTION { lpDescription = m_entry.Description };
					if (!string.IsNullOrEmpty(m_entry.Description) &&
						!ChangeServiceConfig2(service, ServiceConfig.Description, ref description))
					{
						engine.Logger.WriteWarning(string.Format("Failed to set the description of service '{0}': error {1}.",
								m_entry.ServiceName, Win32ErrorCodes.GetLastErrorCode()));
					}
				}
				finally
				{
					// Runs even if the description step throws, so the new service's handle is
					// always released before the manager's.
					CloseServiceHandle(service);
				}
			}
			finally
			{
				CloseServiceHandle(scm);
			}

			return new ActionFinishedNoValidation(MSIErrorCodes.Success);
		}

		/// <inheritdoc />
		public IInstallationActionResult Undo(InstallationContext context)
		{
			IInstallationEngine engine = context.Engine;
			engine.Logger.WriteInfo(string.Format("Deleting service '{0}'.", m_entry.ServiceName));

			// Connect is enough on the manager; the right to delete is asked on the service handle
			// below.
			IntPtr scm = OpenSCManager(null, null, SCM_ACCESS.SC_MANAGER_CONNECT);
			if (scm == IntPtr.Zero)
			{
				engine.Logger.WriteError(string.Format("Failed to open the service control manager: error {0}.",
						Win32ErrorCodes.GetLastErrorCode()));
				return Failed(engine);
			}

			try
			{
				// Asks for DELETE alone, so a service that exists but cannot be opened for
				// deletion fails here rather than at DeleteService.
				IntPtr service = OpenService(scm, m_entry.ServiceName, DELETE);
				if (service == IntPtr.Zero)
				{
					int error = Win32ErrorCodes.GetLastErrorCode();
					// A missing service is not an error, so Undo can run even when Execute never did.
					if (error == Win32ErrorCodes.ERROR_SERVICE_DOES_NOT_EXIST)
						return new ActionFinishedNoValidation(MSIErrorCodes.Success);

					engine.Logger.WriteError(string.Format("Failed to open service '{0}': error {1}.", m_entry.ServiceName, error));
					return Failed(engine);
				}

				try
				{
					// A running service is removed once it stops.
					if (!DeleteService(service))
					{
						engine.Logger.WriteError(string.Format("Failed to delete service '{0}': error {1}.",
								m_entry.ServiceName, Win32ErrorCodes.GetLastErrorCode()));
						// A delete failure goes through Failed like the install's, so a non-vital
						// service that cannot be removed does not fail the uninstall or rollback.
						return Failed(engine);
					}
				}
				finally
				{
					CloseServiceHandle(service);
				}
			}
			finally
			{
				CloseServiceHandle(scm);
			}

			return new ActionFinishedNoValidation(MSIErrorCodes.Success);
		}

		/// <summary>
		/// A service that isn't vital doesn't fail the installation.
		/// </summary>
		private IInstallationActionResult Failed(IInstallationEngine engine)
		{
			// Only a vital entry reports Failure; otherwise the warning is logged and Success lets
			// the installation continue.
			if (m_entry.Vital)
				return new ActionFinishedNoValidation(MSIErrorCodes.Failure);

			engine.Logger.WriteWarning(string.Format("Service '{0}' is not vital; the installation goes on.", m_entry.ServiceName));
			return new ActionFinishedNoValidation(MSIErrorCodes.Success);
		}

		private static string NullIfEmpty(string s)
		{
			// Null and the empty string both map to null; any other text, including whitespace,
			// passes through unchanged.
			return string.IsNullOrEmpty(s) ? null : s;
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

		/// <inheritdoc />
		public string[] GetDirectories()
		{
			return new string[0];
		}
		#endregion
	}
}
