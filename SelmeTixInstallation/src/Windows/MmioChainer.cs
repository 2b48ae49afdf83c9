using System;
using System.Diagnostics;
using System.IO.MemoryMappedFiles;
using System.Threading;

namespace SelmeTix.Installation.Windows
{
	/// <summary>
	/// The chainer side of the .NET Framework setup's shared memory protocol. The chainer creates a
	/// named section and a named event, starts the setup with "/pipe sectionName", and the setup
	/// writes its progress and result into the section and signals the event after each change.
	/// </summary>
	public sealed class MmioChainer : IDisposable
	{
		#region Section Layout
		// The section holds the native MmioDataStructure: four one-byte flags, three HRESULTs, the
		// current item (MAX_PATH wide characters), two progress bytes (0-255), the event name
		// (MAX_PATH wide characters), the version byte and, from v45 on, a message block.
		private const int MaxPath = 260;
		private const int OffsetDownloadFinished = 0;
		private const int OffsetInstallFinished = 1;
		private const int OffsetDownloadAbort = 2;
		private const int OffsetInstallAbort = 3;
		private const int OffsetHrDownloadFinished = 4;
		private const int OffsetHrInstallFinished = 8;
		private const int OffsetHrInternalError = 12;
		private const int OffsetDownloadSoFar = 16 + MaxPath * 2;
		private const int OffsetInstallSoFar = OffsetDownloadSoFar + 1;
		private const int OffsetEventName = OffsetInstallSoFar + 1;
		private const int OffsetVersion = OffsetEventName + MaxPath * 2;
		private const int OffsetMessageCode = OffsetVersion + 2;
		private const int OffsetMessageResponse = OffsetMessageCode + 4;
		private const int OffsetMessageDataLength = OffsetMessageResponse + 4;
		private const int OffsetMessageData = OffsetMessageDataLength + 4;
		private const int MessageBufferSize = 65536;

		private const int S_OK = 0;
		private const int E_PENDING = unchecked((int)0x8000000A);
		private const int E_FAIL = unchecked((int)0x80004005);
		/// <summary>
		/// The answer given to a setup message when no handler is passed: IDNO, so applications
		/// holding files are left running and setup carries on.
		/// </summary>
		private const uint IDNO = 7;
		/// <summary>
		/// The layout written into the section; v45 has the message block.
		/// </summary>
		private const MmioVersion Version = MmioVersion.v45;
		#endregion

		#region Member Variables
		private MemoryMappedFile m_section;
		private MemoryMappedViewAccessor m_view;
		private EventWaitHandle m_event;
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="MmioChainer"/> class. Nothing is created
		/// until <see cref="Initialize"/>.
		/// </summary>
		public MmioChainer()
		{
		}
		#endregion

		/// <summary>
		/// Creates the named section and event and fills in the initial data.
		/// </summary>
		/// <param name="section">The section name passed to the setup as "/pipe section".</param>
		/// <param name="eventName">The event name written into the section for the setup to open.</param>
		/// <returns><c>true</c> if the section and event were created.</returns>
		public bool Initialize(string section, string eventName)
		{
			try
			{
				m_section = MemoryMappedFile.CreateNew(section, OffsetMessageData + MessageBufferSize);
				m_view = m_section.CreateViewAccessor();
				m_event = new EventWaitHandle(false, EventResetMode.AutoReset, eventName, out bool createdNew);
				if (!createdNew)
					return false;
			}
			catch (Exception)
			{
				return false;
			}

			char[] name = eventName.ToCharArray(0, Math.Min(eventName.Length, MaxPath - 1));
			m_view.WriteArray(OffsetEventName, name, 0, name.Length);

			m_view.Write(OffsetDownloadFinished, false);
			m_view.Write(OffsetDownloadSoFar, (byte)0);
			m_view.Write(OffsetHrDownloadFinished, E_PENDING);
			m_view.Write(OffsetDownloadAbort, false);

			m_view.Write(OffsetInstallFinished, false);
			m_view.Write(OffsetInstallSoFar, (byte)0);
			m_view.Write(OffsetHrInstallFinished, E_PENDING);
			m_view.Write(OffsetInstallAbort, false);

			m_view.Write(OffsetHrInternalError, S_OK);

			m_view.Write(OffsetVersion, (byte)Version);
			m_view.Write(OffsetMessageCode, 0u);
			m_view.Write(OffsetMessageResponse, 0u);
			m_view.Write(OffsetMessageDataLength, 0u);
			return true;
		}

		/// <summary>
		/// Follows the setup until it reports both download and install finished, or its process
		/// exits.
		/// </summary>
		/// <param name="process">The started setup process.</param>
		/// <param name="progress">Receives the combined download and install progress, 0 to 1.</param>
		/// <param name="messageHandler">Answers a setup message (code, data) with a dialog result such
		///		as IDYES; <c>null</c> answers IDNO.</param>
		/// <returns>The setup's HRESULT: a failed download's result, else the install's.</returns>
		public uint Run(Process process, Action<float> progress, Func<uint, byte[], uint> messageHandler)
		{
			while (!IsDone())
			{
				if (m_event.WaitOne(100))
				{
					progress?.Invoke((m_view.ReadByte(OffsetDownloadSoFar) + m_view.ReadByte(OffsetInstallSoFar)) / 510f);

					uint message = m_view.ReadUInt32(OffsetMessageCode);
					if (message != 0 && m_view.ReadUInt32(OffsetMessageResponse) == 0)
					{
						int length = (int)Math.Min(m_view.ReadUInt32(OffsetMessageDataLength), MessageBufferSize);
						byte[] data = new byte[length];
						m_view.ReadArray(OffsetMessageData, data, 0, length);
						m_view.Write(OffsetMessageResponse, messageHandler != null ? messageHandler(message, data) : IDNO);
					}
				}
				else if (process.HasExited && !IsDone())
				{
					// The setup exited without finishing, so a result still pending is a failure.
					int hr = GetResult();
					return (uint)(hr == E_PENDING ? E_FAIL : hr);
				}
			}

			return (uint)GetResult();
		}

		private bool IsDone()
		{
			return m_view.ReadBoolean(OffsetDownloadFinished) && m_view.ReadBoolean(OffsetInstallFinished);
		}

		private int GetResult()
		{
			int hrDownload = m_view.ReadInt32(OffsetHrDownloadFinished);
			return hrDownload < 0 ? hrDownload : m_view.ReadInt32(OffsetHrInstallFinished);
		}

		/// <summary>
		/// Releases the section and the event.
		/// </summary>
		public void Dispose()
		{
			m_view?.Dispose();
			m_section?.Dispose();
			m_event?.Dispose();
		}
	}
}
