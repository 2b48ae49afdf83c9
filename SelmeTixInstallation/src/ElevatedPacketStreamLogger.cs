/*
 * Logger for the elevated child. It sends every message over the packet stream and also to a UTF-8
 * file in the temp folder named after the current process ID, flushing the file after each line.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace SelmeTix.Installation
{
	public class ElevatedPacketStreamLogger : ILogger
	{
		private ElevatedInstallationPacketStream m_stream;
		private StreamWriter m_fileStream;

		public string Location
		{
			get { return ""; }
		}

		/// <summary>
		/// Held around both writes in each method, so the packet stream and the file get concurrent
		/// messages in the same order.
		/// </summary>
		private Object m_lock = new Object();

		public ElevatedPacketStreamLogger(ElevatedInstallationPacketStream stream)
		{
			m_stream = stream;

			Int32 pid;
			using (Process proc = Process.GetCurrentProcess())
			{
				pid = proc.Id;
			}

			// FileMode.Create overwrites a file left by an earlier process with the same ID.
			// FileShare.Read lets other processes read the file while it is open.
			FileStream filestream = File.Open(
				Path.Combine(Path.GetTempPath(), String.Format("SelmeTixInstaller_ElevatedChildProcessConnection_{0}.log", pid)),
				FileMode.Create,
				FileAccess.Write,
				FileShare.Read);

			m_fileStream = new StreamWriter(filestream, Encoding.UTF8);
		}

		#region ILogger Members

		public void Write(LogMessageType msgType, String message)
		{
			switch (msgType)
			{
				case LogMessageType.Info:
					{
						WriteInfo(message);
						return;
					}
				case LogMessageType.Warning:
					{
						WriteWarning(message);
						return;
					}
				case LogMessageType.Error:
					{
						WriteError(message);
						return;
					}
			}

			throw new InvalidOperationException("Unrecognized message type: " + msgType);
		}

		public void WriteError(String message)
		{
			lock (m_lock)
			{
				m_stream.WriteLogMessage(LogMessageType.Error, message);
				m_fileStream.WriteLine("Error: " + message);
				m_fileStream.Flush();
			}
		}

		public void WriteInfo(String message)
		{
			lock (m_lock)
			{
				m_stream.WriteLogMessage(LogMessageType.Info, message);
				m_fileStream.WriteLine(message);
				m_fileStream.Flush();
			}
		}

		public void WriteWarning(String message)
		{
			lock (m_lock)
			{
				m_stream.WriteLogMessage(LogMessageType.Warning, message);
				m_fileStream.WriteLine("Warning: " + message);
				m_fileStream.Flush();
			}
		}

		#endregion
	}
}
