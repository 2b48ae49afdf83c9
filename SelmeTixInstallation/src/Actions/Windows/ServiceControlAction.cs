using SelmeTix.Installation.Manifest.Windows;
using SelmeTix.Installation.Windows;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace SelmeTix.Installation.Actions.Windows
{
	/// <summary>
	/// Starts or stops a Windows service. Execute applies the Install schedule and Undo, run on
	/// uninstall and rollback, the Uninstall schedule; Both applies to each.
	/// </summary>
	public class ServiceControlAction : IInstallationAction
	{
		#region Interop
		private const uint SERVICE_QUERY_STATUS = 0x0004;
		private const uint SERVICE_START = 0x0010;
		private const uint SERVICE_STOP = 0x0020;
		private const uint SERVICE_CONTROL_STOP = 0x00000001;

		[DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern IntPtr OpenSCManager(string lpMachineName, string lpDatabaseName, SCM_ACCESS dwDesiredAccess);

		[DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern IntPtr OpenService(IntPtr hSCManager, string lpServiceName, uint dwDesiredAccess);

		[DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern bool StartService(IntPtr hService, int dwNumServiceArgs, string[] lpServiceArgVectors);

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool ControlService(IntPtr hService, uint dwControl, ref SERVICE_STATUS lpServiceStatus);

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool QueryServiceStatus(IntPtr hService, ref SERVICE_STATUS lpServiceStatus);

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool CloseServiceHandle(IntPtr hSCObject);
		#endregion

		/// <summary>
		/// How long a wait for the service to reach its state may take.
		/// </summary>
		private static readonly TimeSpan WaitTimeout = TimeSpan.FromSeconds(30);

		#region Member Variables
		private ServiceControlEntry m_entry;
		#endregion

		#region Properties
		/// <inheritdoc />
		public ushort ActionID { get { return WindowsActions.ServiceControl; } }

		/// <summary>
		/// Only an administrator can start or stop a service.
		/// </summary>
		public bool RequiresElevation { get { return true; } }

		/// <inheritdoc />
		public bool FlushValidators { get { return false; } }
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceControlAction"/> class.
		/// </summary>
		/// <param name="entry">The service and its schedules, as read from the package.</param>
		public ServiceControlAction(ServiceControlEntry entry)
		{
			m_entry = entry;
		}
		#endregion

		#region Install Logic
		/// <inheritdoc />
		public IInstallationActionResult Execute(InstallationContext context)
		{
			return Control(context.Engine, ServiceControlSchedule.Install);
		}

		/// <inheritdoc />
		public IInstallationActionResult Undo(InstallationContext context)
		{
			return Control(context.Engine, ServiceControlSchedule.Uninstall);
		}

		/// <summary>
		/// Starts or stops the service when its schedule names <paramref name="phase"/> or Both. A
		/// service already in that state, or a missing one that is to be stopped, counts as done.
		/// </summary>
		private IInstallationActionResult Control(IInstallationEngine engine, ServiceControlSchedule phase)
		{
			bool start = m_entry.Start == phase || m_entry.Start == ServiceControlSchedule.Both;
			bool stop = m_entry.Stop == phase || m_entry.Stop == ServiceControlSchedule.Both;
			if (!start && !stop)
				return new ActionFinishedNoValidation(MSIErrorCodes.Success);

			engine.Logger.WriteInfo(string.Format("{0} service '{1}'.", stop ? "Stopping" : "Starting", m_entry.ServiceName));

			IntPtr scm = OpenSCManager(null, null, SCM_ACCESS.SC_MANAGER_CONNECT);
			if (scm == IntPtr.Zero)
			{
				engine.Logger.WriteError(string.Format("Failed to open the service control manager: error {0}.",
						Win32ErrorCodes.GetLastErrorCode()));
				return new ActionFinishedNoValidation(MSIErrorCodes.Failure);
			}

			try
			{
				IntPtr service = OpenService(scm, m_entry.ServiceName,
					SERVICE_QUERY_STATUS | (stop ? SERVICE_STOP : SERVICE_START));
				if (service == IntPtr.Zero)
				{
					int error = Win32ErrorCodes.GetLastErrorCode();
					if (stop && error == Win32ErrorCodes.ERROR_SERVICE_DOES_NOT_EXIST)
						return new ActionFinishedNoValidation(MSIErrorCodes.Success);

					engine.Logger.WriteError(string.Format("Failed to open service '{0}': error {1}.", m_entry.ServiceName, error));
					return new ActionFinishedNoValidation(MSIErrorCodes.Failure);
				}

				try
				{
					SERVICE_STATUS status = new SERVICE_STATUS();
					bool sent = stop ? ControlService(service, SERVICE_CONTROL_STOP, ref status) : StartService(service, 0, null);
					if (!sent)
					{
						int error = Win32ErrorCodes.GetLastErrorCode();
						if (error != (stop ? Win32ErrorCodes.ERROR_SERVICE_NOT_ACTIVE : Win32ErrorCodes.ERROR_SERVICE_ALREADY_RUNNING))
						{
							engine.Logger.WriteError(string.Format("Failed to {0} service '{1}': error {2}.",
									stop ? "stop" : "start", m_entry.ServiceName, error));
							return new ActionFinishedNoValidation(MSIErrorCodes.Failure);
						}
					}

					if (m_entry.Wait && !WaitForState(service, stop ? SERVICE_STATE.STOPPED : SERVICE_STATE.RUNNING))
					{
						engine.Logger.WriteError(string.Format("Service '{0}' did not {1} in time.",
								m_entry.ServiceName, stop ? "stop" : "start"));
						return new ActionFinishedNoValidation(MSIErrorCodes.Failure);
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
		/// Polls the service's state until it is <paramref name="state"/> or the wait times out.
		/// </summary>
		private static bool WaitForState(IntPtr service, SERVICE_STATE state)
		{
			Stopwatch watch = Stopwatch.StartNew();
			SERVICE_STATUS status = new SERVICE_STATUS();
			while (QueryServiceStatus(service, ref status))
			{
				if (status.dwCurrentState == state)
					return true;
				// A service that stops while it is to start has failed to start.
				if (state == SERVICE_STATE.RUNNING && status.dwCurrentState == SERVICE_STATE.STOPPED)
					return false;
				if (watch.Elapsed > WaitTimeout)
					return false;
				Thread.Sleep(250);
			}
			return false;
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
