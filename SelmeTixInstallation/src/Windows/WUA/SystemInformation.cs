/*
 * Creates the COM object for ProgID Microsoft.Update.SystemInfo; callers must cast the returned
 * object.
 */
using System;

namespace SelmeTix.Installation.Windows.WUA
{
	public static class SystemInformation
	{
		public static object Create()
		{
			return Activator.CreateInstance(Type.GetTypeFromProgID("Microsoft.Update.SystemInfo"));
		}
	}
}
