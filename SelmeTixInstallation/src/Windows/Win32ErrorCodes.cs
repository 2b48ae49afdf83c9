using System.Runtime.InteropServices;

namespace SelmeTix.Installation.Windows
{
	/// <summary>
	/// Win32 error numbers returned by GetLastError.
	/// </summary>
	public static class Win32ErrorCodes
	{
		/// <summary>
		/// A system shutdown is in progress.
		/// </summary>
		public const int ERROR_SHUTDOWN_IN_PROGRESS = 1115;

		/// <summary>
		/// The service is already running.
		/// </summary>
		public const int ERROR_SERVICE_ALREADY_RUNNING = 1056;

		/// <summary>
		/// The service is not installed.
		/// </summary>
		public const int ERROR_SERVICE_DOES_NOT_EXIST = 1060;

		/// <summary>
		/// The service has not been started.
		/// </summary>
		public const int ERROR_SERVICE_NOT_ACTIVE = 1062;

		/// <summary>
		/// A service of that name is already installed.
		/// </summary>
		public const int ERROR_SERVICE_EXISTS = 1073;

		/// <summary>
		/// Gets the error code of the last platform call declared with SetLastError.
		/// </summary>
		public static int GetLastErrorCode()
		{
			return Marshal.GetLastWin32Error();
		}
	}
}
