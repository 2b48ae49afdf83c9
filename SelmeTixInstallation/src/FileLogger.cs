/*
 * Writes log lines as UTF-8 to one new file, prefixes warnings and errors, and flushes after every
 * line so the file holds every message written so far.
 */
using System;
using System.IO;

namespace SelmeTix.Installation
{
	public class FileLogger : ILogger, IDisposable
	{
		public String Location { get; private set; }
		private StreamWriter m_fileStream;
		private Object m_sync = new Object();

		public FileLogger(String filePath)
		{
			Location = filePath;
			// CreateNew throws if the file already exists, so each logger needs an unused path.
			// FileShare.Read lets other processes read the log while it is being written.
			FileStream filestream = File.Open(filePath, FileMode.CreateNew, FileAccess.Write, FileShare.Read);
			m_fileStream = new StreamWriter(filestream, System.Text.Encoding.UTF8);
		}

		#region IDisposable Members

		public void Dispose()
		{
			m_fileStream.Dispose();
		}

		#endregion

		#region ILogger Members

		public void WriteInfo(String message)
		{
			lock (m_sync)
			{
				m_fileStream.WriteLine(message);
				m_fileStream.Flush();
			}
		}

		public void WriteWarning(String message)
		{
			// The prefix is added outside the lock; only the write and the flush are serialised.
			message = "Warning: " + message;
			lock (m_sync)
			{
				m_fileStream.WriteLine(message);
				m_fileStream.Flush();
			}
		}

		public void WriteError(String message)
		{
			message = "Error: " + message;
			lock (m_sync)
			{
				m_fileStream.WriteLine(message);
				m_fileStream.Flush();
			}
		}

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
				default:
					{
						throw new InvalidOperationException("Unrecognized message type: " + msgType);
					}
			}
		}

		#endregion
	}
}
