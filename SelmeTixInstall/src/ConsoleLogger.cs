using SelmeTix.Installation;
using System;

namespace SelmeTix.Install
{
	/// <summary>
	/// Writes the engine's log to the console: information to standard output, warnings and errors,
	/// prefixed like FileLogger's, to standard error.
	/// </summary>
	public class ConsoleLogger : ILogger
	{
		public String Location
		{
			get { return ""; }
		}

		public void WriteInfo(String message)
		{
			Console.Out.WriteLine(message);
		}

		public void WriteWarning(String message)
		{
			Console.Error.WriteLine("Warning: " + message);
		}

		public void WriteError(String message)
		{
			Console.Error.WriteLine("Error: " + message);
		}

		public void Write(LogMessageType msgType, String message)
		{
			switch (msgType)
			{
				case LogMessageType.Warning:
					WriteWarning(message);
					return;
				case LogMessageType.Error:
					WriteError(message);
					return;
				default:
					WriteInfo(message);
					return;
			}
		}
	}
}
