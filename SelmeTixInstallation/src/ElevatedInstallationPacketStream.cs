using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SelmeTix.Installation
{
    /// <summary>
    /// A message stream for use when communicating with <see cref="ElevatedInstallationEngine"/> instances.
    /// </summary>
    public class ElevatedInstallationPacketStream : IDisposable
    {
        /// <summary>
        /// Every packet starts with this 8-byte header: a 32-bit packet ID, then a 32-bit payload
        /// size that counts only the bytes after the header.
        /// </summary>
        private const int PacketHeaderSize = sizeof(Int32) + sizeof(Int32);
        /// <summary>
        /// Writes into m_writeBuffer, not the base stream, so the payload size can be patched into
        /// the header before anything is sent.
        /// </summary>
        private BinaryWriter m_writer;
        private MemoryStream m_writeBuffer = new MemoryStream();
        private Stream m_baseStream;
        /// <summary>
        /// Holds bytes received but not yet parsed. Its Position, not its Length, marks the end of
        /// valid data, because the buffer is compacted in place and never truncated.
        /// </summary>
        private MemoryStream m_readBuffer = new MemoryStream();
        private BinaryWriter m_readBufWriter;
        private BinaryReader m_readBufReader;
        /// <summary>
        /// Chunk size for each read from the base stream. One read may return several packets, or
        /// part of one.
        /// </summary>
        private byte[] m_readTempBuf = new byte[4096];


        /// <summary>
        /// Base type/message format for an <see cref="ElevatedInstallationPacketID"/>.
        /// </summary>
        public class PacketBase
        {
            /// <summary>
            /// The ID for the packet.
            /// </summary>
            public ElevatedInstallationPacketID PacketID { get; private set; }


            /// <summary>
            /// Creates a new instance of the <see cref="PacketBase"/> type.
            /// </summary>
            /// <param name="id">
            /// The packet type (<see cref="PacketID"/>).
            /// </param>
            public PacketBase(ElevatedInstallationPacketID id)
            {
                PacketID = id;
            }
        }


        /// <summary>
        /// Message format for <see cref="ElevatedInstallationPacketID.Initialize"/>
        /// </summary>
        public class PacketInitialize : PacketBase
        {
            /// <summary>
            /// The installation level.
            /// </summary>
            public int InstallationLevel { get; private set; }
            /// <summary>
            /// The installation type.
            /// </summary>
            public InstallationType InstallationType { get; private set; }
            /// <summary>
            /// The list of writeable variables and the values to apply to them.
            /// </summary>
            public IReadOnlyList<InstallationVariable> Variables { get; private set; }


            /// <summary>
            /// Initializes a new instance of the <see cref="PacketInitialize"/> type.
            /// </summary>
            /// <param name="installationLevel">
            /// The level of the installation.
            /// </param>
            /// <param name="installationType">
            /// The installation type.
            /// </param>
            /// <param name="variables">
            /// The list of installation variables that will become writeable by the unelevated process.
            /// </param>
            public PacketInitialize(int installationLevel, InstallationType installationType,  IReadOnlyList<InstallationVariable> variables)
                : base(ElevatedInstallationPacketID.Initialize)
            {
                InstallationLevel = installationLevel;
                InstallationType = installationType;
                Variables = variables;
            }
        }


        /// <summary>
        /// Message format for <see cref="ElevatedInstallationPacketID.InstallationOperationComplete"/>.
        /// </summary>
        public class PacketInstallationOperationComplete : PacketBase
        {
            /// <summary>
            /// The result of the operation.
            /// </summary>
            public MSIErrorCodes ExitCode { get; private set; }

            public PacketInstallationOperationComplete(MSIErrorCodes exitCode)
                : base(ElevatedInstallationPacketID.InstallationOperationComplete)
            {
                ExitCode = exitCode;
            }
        }


        /// <summary>
        /// Message format for <see cref="ElevatedInstallationPacketID.InstallationOperationBegin"/>.
        /// </summary>
        public class PacketInstallationOperationBegin : PacketBase
        {
            /// <summary>
            /// The max progress at the start of the goal / overall installation.
            /// </summary>
            public Int64 MaxProgress { get; private set; }

            public PacketInstallationOperationBegin(long maxProgress)
                : base(ElevatedInstallationPacketID.InstallationOperationBegin)
            {
                MaxProgress = maxProgress;
            }
        }


        /// <summary>
        /// Message format for progress updates (<see cref="ElevatedInstallationPacketID.BeginFeatureInstallationOperation"/>,
        /// <see cref="ElevatedInstallationPacketID.BeginFeatureRollback"/>, <see cref="ElevatedInstallationPacketID.UpdateFeatureProgress"/>,
        /// <see cref="ElevatedInstallationPacketID.BeginDependencyInstallationOperation"/>, <see cref="ElevatedInstallationPacketID.BeginDependencyRollback"/>,
        /// <see cref="ElevatedInstallationPacketID.UpdateDependencyProgress"/>)
        /// </summary>
        public class PacketUpdateProgress : PacketBase
        {
            /// <summary>
            /// The action block ID.
            /// </summary>
            public string ID { get; private set; }
            /// <summary>
            /// The action block's display name (or path).
            /// </summary>
            public string DisplayName { get; private set; }
            /// <summary>
            /// The current action block progress.
            /// </summary>
            public Int64 CurrentProgress { get; private set; }
            /// <summary>
            /// The maximum/end progress.
            /// </summary>
            public Int64 MaxProgress { get; private set; }


            /// <summary>
            /// Initialize a new instance of the <see cref="PacketUpdateProgress"/> type.
            /// </summary>
            /// <param name="pktID">
            /// The ID/type of the packet.
            /// </param>
            /// <param name="id">
            /// The ID of the action block.
            /// </param>
            /// <param name="displayName">
            /// The displayable name (or path) of the action block.
            /// </param>
            /// <param name="currentProgress">
            /// The current progress of the action block.
            /// </param>
            /// <param name="maxProgress">
            /// The maximum progress of the action block.
            /// </param>
            public PacketUpdateProgress(ElevatedInstallationPacketID pktID, string id, string displayName, long currentProgress, long maxProgress) 
                : base(pktID)
            {
                ID = id;
                DisplayName = displayName;
                CurrentProgress = currentProgress;
                MaxProgress = maxProgress;
            }
        }


        /// <summary>
        /// Message format for <see cref="ElevatedInstallationPacketID.EndFeatureInstallationOperation"/>,
        /// <see cref="ElevatedInstallationPacketID.EndFeatureRollback"/>, <see cref="ElevatedInstallationPacketID.EndDependencyInstallationOperation"/>,
        /// <see cref="ElevatedInstallationPacketID.EndDependencyRollback"/>.
        /// </summary>
        public class PacketEndActionBlockOperation : PacketBase
        {
            /// <summary>
            /// The action block ID.
            /// </summary>
            public string ID { get; private set; }
            /// <summary>
            /// The action block's display name (or path).
            /// </summary>
            public string DisplayName { get; private set; }


            /// <summary>
            /// Initialize a new instance of the <see cref="PacketEndActionBlockOperation"/> type.
            /// </summary>
            /// <param name="pktID">
            /// The ID/type of the packet.
            /// </param>
            /// <param name="id">
            /// The ID of the action block.
            /// </param>
            /// <param name="displayName">
            /// The displayable name (or path) of the action block.
            /// </param>
            public PacketEndActionBlockOperation(ElevatedInstallationPacketID pktID, string id, string displayName)
                : base(pktID)
            {
                ID = id;
                DisplayName = displayName;
            }
        }


        /// <summary>
        /// Message format for <see cref="ElevatedInstallationPacketID.UpdateOverallProgress"/>.
        /// </summary>
        public class PacketUpdateOverallProgress : PacketBase
        {
            /// <summary>
            /// The current overall progress.
            /// </summary>
            public Int64 CurrentProgress { get; private set; }
            /// <summary>
            /// The maximum/end overall progress.
            /// </summary>
            public Int64 MaxProgress { get; private set; }


            /// <summary>
            /// Initialize a new instance of the <see cref="PacketUpdateOverallProgress"/> type.
            /// </summary>
            /// <param name="currentProgress">
            /// The current progress of the overall installation.
            /// </param>
            /// <param name="maxProgress">
            /// The maximum progress of the overall installation.
            /// </param>
            public PacketUpdateOverallProgress(long currentProgress, long maxProgress)
                : base(ElevatedInstallationPacketID.UpdateOverallProgress)
            {
                CurrentProgress = currentProgress;
                MaxProgress = maxProgress;
            }
        }


        /// <summary>
        /// Message format for <see cref="ElevatedInstallationPacketID.LogMessage"/>.
        /// </summary>
        public class PacketLogMessage : PacketBase
        {
            /// <summary>
            /// The log message type.
            /// </summary>
            public LogMessageType MessageType { get; private set; }
            /// <summary>
            /// The message contents.
            /// </summary>
            public string Message { get; private set; }


            /// <summary>
            /// Initialize a new instance of the <see cref="PacketLogMessage"/> type.
            /// </summary>
            /// <param name="msgType">
            /// The message type.
            /// </param>
            /// <param name="msg">
            /// The message itself.
            /// </param>
            public PacketLogMessage(LogMessageType msgType, string msg)
                : base(ElevatedInstallationPacketID.LogMessage)
            {
                MessageType = msgType;
                Message = msg;
            }
        }
        

        
        /// <summary>
        /// Initialize a new instance of the <see cref="ElevatedInstallationPacketStream"/> type.
        /// </summary>
        /// <param name="baseStream">
        /// The underlying stream, which will be read as packets.
        /// </param>
        public ElevatedInstallationPacketStream(Stream baseStream)
        {
            // The base stream is never disposed by this type. Its owner must close it.
            m_baseStream = baseStream;
            // The writers and reader are created with leaveOpen set, so disposing them leaves the
            // memory streams open. Dispose closes those streams separately.
            m_writer = new BinaryWriter(m_writeBuffer, Encoding.UTF8, true);
            m_readBufWriter = new BinaryWriter(m_readBuffer, Encoding.UTF8, true);
            // The reader and m_readBufWriter share m_readBuffer and its single Position. Any code
            // that reads a header must restore Position afterwards, or later appends will
            // overwrite data.
            m_readBufReader = new BinaryReader(m_readBuffer, Encoding.UTF8, true);
        }


        /// <summary>
        /// Write a packet requesting initialization of the elevated installation process.
        /// </summary>
        /// <param name="engine">
        /// The current unelevated <see cref="IInstallationEngine" />.
        /// </param>
        public void WriteInitialize(IInstallationEngine engine)
        {
            BeginWritePacket(ElevatedInstallationPacketID.Initialize);
            m_writer.Write(engine.InstallationLevel);
            m_writer.Write((int)engine.InstallationType);

            // Only non-readonly variables need to be sent
            List<IInstallationVariable> writeableVars = new List<IInstallationVariable>();
            // Entries that are not IInstallationVariable are skipped, as are read-only ones. Only
            // writable values go to the elevated side.
            foreach (var kv in engine.Variables)
            {
                IInstallationVariable var = kv.Value as IInstallationVariable;
                if (var != null && !var.IsReadOnly)
                    writeableVars.Add(var);
            }

            // The count must come before the pairs, because ReadInitialize sizes its loop from it.
            // The pairs are written after filtering so the count matches exactly.
            m_writer.Write(writeableVars.Count);

            // Write the name-value pairs to send
            foreach (IInstallationVariable var in writeableVars)
            {
                m_writer.Write(var.ID);
                // BinaryWriter rejects a null string with ArgumentNullException. If that happens,
                // the partly written packet stays in m_writeBuffer and is never sent. The next
                // BeginWritePacket rewrites the buffer from offset 0.
                m_writer.Write(var.Value);
            }
            
            EndWritePacket();
        }


        /// <summary>
        /// End the write of a packet.
        /// </summary>
        private void EndWritePacket()
        {
            // Position is the end of this packet's bytes. m_writeBuffer is reused and never
            // shrinks, so stale bytes from a longer earlier packet can lie beyond this point. Only
            // the first currentPos bytes are sent.
            long currentPos = m_writeBuffer.Position;
            m_writeBuffer.Seek(sizeof(Int32), SeekOrigin.Begin);
            // This overwrites the placeholder size written by BeginWritePacket. For example, a
            // LogMessage with text "hi" has a payload of 4 (type) + 1 (length prefix) + 2 (UTF-8
            // bytes) = 7, so 15 bytes are sent in total.
            m_writer.Write((Int32)(currentPos - PacketHeaderSize));
            // GetBuffer exposes the backing array without copying. That is why the length argument
            // must be currentPos and not the array length.
            m_baseStream.Write(m_writeBuffer.GetBuffer(), 0, (int)currentPos);
            // The base stream is flushed on every packet, so the peer can act on each message
            // without waiting for later ones.
            m_baseStream.Flush();
        }


        /// <summary>
        /// Begin the write of a packet by writing its header with a placeholder payload size.
        /// </summary>
        /// <param name="id">
        /// The packet type ID (see <see cref="ElevatedInstallationPacketID"/>).
        /// </param>
        private void BeginWritePacket(ElevatedInstallationPacketID id)
        {
            // Seeking to 0 starts each packet over the previous one. Write calls must not
            // interleave across threads, because they share this buffer.
            m_writeBuffer.Seek(0, SeekOrigin.Begin);
            m_writer.Write((Int32)id);
            // This is a placeholder for the payload size. EndWritePacket fills it in once the
            // payload length is known.
            m_writer.Write(0);
        }


        /// <summary>
        /// Write a packet with results from an elevated install operation
        /// </summary>
        /// <param name="state">
        /// The error code.
        /// </param>
        public void WriteInstallationOperationComplete(MSIErrorCodes state)
        {
            BeginWritePacket(ElevatedInstallationPacketID.InstallationOperationComplete);
            // The enum is sent as a 32-bit value. ReadInstallationOperationComplete casts it back
            // without checking it against defined values.
            m_writer.Write((Int32)state);
            EndWritePacket();
        }


        /// <summary>
        /// Write a packet with max progress of goal feature / overall installation.
        /// </summary>
        /// <param name="maxProgress">
        /// The begin (maximum) progress.
        /// </param>
        public void WriteInstallationOperationBegin(long maxProgress)
        {
            BeginWritePacket(ElevatedInstallationPacketID.InstallationOperationBegin);
            m_writer.Write(maxProgress);
            EndWritePacket();
        }


        /// <summary>
        /// Write a packet with beginning of a feature install operation.
        /// </summary>
        /// <param name="id">
        /// The action block ID.
        /// </param>
        /// <param name="displayName">
        /// The displayable name (or path) of the action block.
        /// </param>
        /// <param name="currentProgress">
        /// The current progress of the action block.
        /// </param>
        /// <param name="maxProgress">
        /// The maximum progress of the action block.
        /// </param>
        public void WriteBeginFeatureInstallationOperation(string id, string displayName, long currentProgress, long maxProgress)
        {
            BeginWritePacket(ElevatedInstallationPacketID.BeginFeatureInstallationOperation);
            m_writer.Write(id);
            m_writer.Write(displayName);
            m_writer.Write(currentProgress);
            m_writer.Write(maxProgress);
            EndWritePacket();
        }


        /// <summary>
        /// Write a packet with the end of a feature install operation.
        /// </summary>
        /// <param name="id">
        /// The ID of the feature.
        /// </param>
        /// <param name="displayName">
        /// The action block's friendly text / label.
        /// </param>
        public void WriteEndFeatureInstallationOperation(string id, string displayName)
        {
            BeginWritePacket(ElevatedInstallationPacketID.EndFeatureInstallationOperation);
            m_writer.Write(id);
            m_writer.Write(displayName);
            EndWritePacket();
        }


        /// <summary>
        /// Write a packet with the start of a feature rollback operation.
        /// </summary>
        /// <param name="id">
        /// The action block ID.
        /// </param>
        /// <param name="displayName">
        /// The displayable name (or path) of the action block.
        /// </param>
        /// <param name="currentProgress">
        /// The current progress of the action block.
        /// </param>
        /// <param name="maxProgress">
        /// The maximum progress of the action block.
        /// </param>
        public void WriteBeginFeatureRollback(string id, string displayName, long currentProgress, long maxProgress)
        {
            BeginWritePacket(ElevatedInstallationPacketID.BeginFeatureRollback);
            m_writer.Write(id);
            m_writer.Write(displayName);
            m_writer.Write(currentProgress);
            m_writer.Write(maxProgress);
            EndWritePacket();
        }


        /// <summary>
        /// Write a packet with the end of a feature rollback operation.
        /// </summary>
        /// <param name="id">
        /// The ID of the feature.
        /// </param>
        /// <param name="displayName">
        /// The action block's friendly text / label.
        /// </param>
        public void WriteEndFeatureFeatureRollback(string id, string displayName)
        {
            BeginWritePacket(ElevatedInstallationPacketID.EndFeatureRollback);
            m_writer.Write(id);
            m_writer.Write(displayName);
            EndWritePacket();
        }


        /// <summary>
        /// Write a packet with the progress update of a feature.
        /// </summary>
        /// <param name="id">
        /// The action block ID.
        /// </param>
        /// <param name="displayName">
        /// The displayable name (or path) of the action block.
        /// </param>
        /// <param name="currentProgress">
        /// The current progress of the action block.
        /// </param>
        /// <param name="maxProgress">
        /// The maximum progress of the action block.
        /// </param>
        public void WriteUpdateFeatureProgress(string id, string displayName, long currentProgress, long maxProgress)
        {
            BeginWritePacket(ElevatedInstallationPacketID.UpdateFeatureProgress);
            m_writer.Write(id);
            m_writer.Write(displayName);
            m_writer.Write(currentProgress);
            m_writer.Write(maxProgress);
            EndWritePacket();
        }


        /// <summary>
        /// Write a packet in order to update the overall progress of the current installation.
        /// </summary>
        /// <param name="currentProgress">
        /// The current progress.
        /// </param>
        /// <param name="maxProgress">
        /// The maximum progress.
        /// </param>
        public void WriteUpdateOverallProgress(long currentProgress, long maxProgress)
        {
            BeginWritePacket(ElevatedInstallationPacketID.UpdateOverallProgress);
            m_writer.Write(currentProgress);
            m_writer.Write(maxProgress);
            EndWritePacket();
        }


        /// <summary>
        /// Write a packet with a log message to the main log of the original process.
        /// </summary>
        /// <param name="msgType">
        /// The log message type.
        /// </param>
        /// <param name="message">
        /// The log message text.
        /// </param>
        public void WriteLogMessage(LogMessageType msgType, string message)
        {
            // The null check comes before BeginWritePacket, so a rejected call leaves no partial
            // packet in the write buffer.
            if (message == null)
                throw new ArgumentNullException(nameof(message));

            BeginWritePacket(ElevatedInstallationPacketID.LogMessage);
            m_writer.Write((Int32)msgType);
            m_writer.Write(message);
            EndWritePacket();
        }


        /// <summary>
        /// Signal the unelevated process that the user requested to cancel the installation.
        /// </summary>
        public void WriteUserCancel()
        {
            // This packet has a header only, with a payload size of 0.
            BeginWritePacket(ElevatedInstallationPacketID.UserCancel);
            EndWritePacket();
        }


        /// <summary>
        /// Write a packet indicating the beginning of a dependency installation operation.
        /// </summary>
        /// <param name="id">
        /// The action block ID.
        /// </param>
        /// <param name="displayName">
        /// The displayable name (or path) of the action block.
        /// </param>
        /// <param name="currentProgress">
        /// The current progress of the action block.
        /// </param>
        /// <param name="maxProgress">
        /// The maximum progress of the action block.
        /// </param>
        public void WriteBeginDependencyInstallationOperation(string id, string displayName, long currentProgress, long maxProgress)
        {
            BeginWritePacket(ElevatedInstallationPacketID.BeginDependencyInstallationOperation);
            m_writer.Write(id);
            m_writer.Write(displayName);
            m_writer.Write(currentProgress);
            m_writer.Write(maxProgress);
            EndWritePacket();
        }


        /// <summary>
        /// Write a packet indicating the end of a dependency installation operation.
        /// </summary>
        /// <param name="id">
        /// The action block ID.
        /// </param>
        /// <param name="displayName">
        /// The displayable name (or path) of the action block.
        /// </param>
        public void WriteEndDependencyInstallationOperation(string id, string displayName)
        {
            BeginWritePacket(ElevatedInstallationPacketID.EndDependencyInstallationOperation);
            m_writer.Write(id);
            m_writer.Write(displayName);
            EndWritePacket();
        }


        /// <summary>
        /// Write a packet indicating the beginning of a dependency rollback operation.
        /// </summary>
        /// <param name="id">
        /// The action block ID.
        /// </param>
        /// <param name="displayName">
        /// The displayable name (or path) of the action block.
        /// </param>
        /// <param name="currentProgress">
        /// The current progress of the action block.
        /// </param>
        /// <param name="maxProgress">
        /// The maximum progress of the action block.
        /// </param>
        public void WriteBeginDependencyRollback(string id, string displayName, long currentProgress, long maxProgress)
        {
            BeginWritePacket(ElevatedInstallationPacketID.BeginDependencyRollback);
            m_writer.Write(id);
            m_writer.Write(displayName);
            m_writer.Write(currentProgress);
            m_writer.Write(maxProgress);
            EndWritePacket();
        }


        /// <summary>
        /// Write a packet indicating the end of a dependency rollback operation.
        /// </summary>
        /// <param name="id">
        /// The action block ID.
        /// </param>
        /// <param name="displayName">
        /// The displayable name (or path) of the action block.
        /// </param>
        public void WriteEndDependencyFeatureRollback(string id, string displayName)
        {
            BeginWritePacket(ElevatedInstallationPacketID.EndDependencyRollback);
            m_writer.Write(id);
            m_writer.Write(displayName);
            EndWritePacket();
        }


        /// <summary>
        /// Write a packet indicating a progress update of a dependency progress.
        /// </summary>
        /// <param name="id">
        /// The action block ID.
        /// </param>
        /// <param name="displayName">
        /// The displayable name (or path) of the action block.
        /// </param>
        /// <param name="currentProgress">
        /// The current progress of the action block.
        /// </param>
        /// <param name="maxProgress">
        /// The maximum progress of the action block.
        /// </param>
        public void WriteUpdateDependencyProgress(string id, string displayName, long currentProgress, long maxProgress)
        {
            BeginWritePacket(ElevatedInstallationPacketID.UpdateDependencyProgress);
            m_writer.Write(id);
            m_writer.Write(displayName);
            m_writer.Write(currentProgress);
            m_writer.Write(maxProgress);
            EndWritePacket();
        }


        /// <summary>
        /// Reads a single packet previously read into the read buffer until a full packet can be read or no bytes are read.
        /// Updates the read buffer to remove data for the read packet.
        /// </summary>
        private PacketBase ReadPacketFromReadBuffer()
        {
            // Position, not Length, marks how much data is buffered. Callers must append only
            // whole reads and leave Position at the end of the data.
            long readBufferStreamLength = m_readBuffer.Position;
            if (readBufferStreamLength < PacketHeaderSize)
                throw new InvalidDataException($"Cannot read packet from stream with position ({readBufferStreamLength}) < the packet header size ({PacketHeaderSize}).");

            m_readBuffer.Position = 0;

            ElevatedInstallationPacketID pktID = (ElevatedInstallationPacketID)m_readBufReader.ReadInt32();
            Int32 payloadSize = m_readBufReader.ReadInt32();
            // The size check ensures the whole payload is already buffered before any field is
            // parsed. It is done in long arithmetic so a large size cannot overflow. A failure
            // here happens before the try block, so the bad bytes stay in the buffer.
            if (payloadSize < 0 || (long)PacketHeaderSize + payloadSize > readBufferStreamLength)
                throw new InvalidDataException($"Invalid packet payload size {payloadSize}.");

            PacketBase ret;
            try
            {
                // The field readers rely on each packet's layout matching its Write method field
                // for field. A mismatch is not detected against payloadSize. Compaction below
                // still skips exactly payloadSize bytes.
                switch (pktID)
                {
                case ElevatedInstallationPacketID.Initialize:
                    ret = ReadInitialize();
                    break;
                case ElevatedInstallationPacketID.InstallationOperationComplete:
                    ret = ReadInstallationOperationComplete();
                    break;
                case ElevatedInstallationPacketID.InstallationOperationBegin:
                    ret = ReadInstallationOperationBegin();
                    break;
                case ElevatedInstallationPacketID.BeginFeatureInstallationOperation:
                case ElevatedInstallationPacketID.BeginFeatureRollback:
                case ElevatedInstallationPacketID.UpdateFeatureProgress:
                case ElevatedInstallationPacketID.BeginDependencyInstallationOperation:
                case ElevatedInstallationPacketID.BeginDependencyRollback:
                case ElevatedInstallationPacketID.UpdateDependencyProgress:
                    ret = ReadUpdateProgress(pktID);
                    break;
                case ElevatedInstallationPacketID.EndFeatureInstallationOperation:
                case ElevatedInstallationPacketID.EndFeatureRollback:
                case ElevatedInstallationPacketID.EndDependencyInstallationOperation:
                case ElevatedInstallationPacketID.EndDependencyRollback:
                    ret = ReadEndActionBlock(pktID);
                    break;
                case ElevatedInstallationPacketID.UpdateOverallProgress:
                    ret = ReadUpdateOverallProgress();
                    break;
                case ElevatedInstallationPacketID.LogMessage:
                    ret = ReadLogMessage();
                    break;
                case ElevatedInstallationPacketID.UserCancel:
                    ret = new PacketBase(ElevatedInstallationPacketID.UserCancel);
                    break;
                default:
                    // The ID is shown unsigned so negative raw values print as their bit pattern.
                    throw new InvalidDataException($"Unrecognized packet ID {(UInt32)pktID}.");
                }
            }
            finally
            {
                // Packet retrieved... update the read buffer to remove written data
                // skip dealing with reinitializing positions of the read buffer reader/writer
                // We don't need this yet, and this is a private method... if it gets used in another place then we implement that stuff.
                long fullPacketSize = (long)PacketHeaderSize + payloadSize;

                // This block runs even when parsing throws, including for an unknown ID. The
                // failed packet's bytes are still removed, so the next read starts at the
                // following header. Example: with 20 bytes buffered and a 15-byte packet, 5 bytes
                // move to the front and Position becomes 5.
                if (readBufferStreamLength > fullPacketSize)
                {
                    // Move data past end of packet to beginning of the buffer
                    byte[] bufferData = m_readBuffer.GetBuffer();
                    long remaining = readBufferStreamLength - fullPacketSize;
                    {
                        long dstIdx = 0;
                        long srcIdx = fullPacketSize;

                        // A forward byte-by-byte copy is correct here because the source index is
                        // always ahead of the destination, so no byte is read after being
                        // overwritten.
                        while (dstIdx < remaining)
                        {
                            bufferData[dstIdx] = bufferData[srcIdx];
                            ++dstIdx;
                            ++srcIdx;
                        }
                    }

                    // Bytes past Position are stale and are ignored, since Position marks the end
                    // of the data.
                    m_readBuffer.Position = remaining;
                }
                else
                {
                    // Buffer is empty, so reset stream positions
                    m_readBuffer.Position = 0;
                }
            }

            return ret;
        }


        [SuppressMessage("Usage", "VSTHRD002:Avoid problematic synchronous waits", Justification = "This synchronous overload uses only async operations")]
        public PacketBase ReadPacket()
        {
            var cancel = new CancellationTokenSource();
            try
            {
                // Task.Run moves the await off any caller synchronization context, so blocking on
                // Result cannot deadlock on a continuation that needs that context. The token is
                // never cancelled, so this returns only with a packet, with null at end of stream,
                // or by throwing. Exceptions surface wrapped in AggregateException.
                return Task.Run(async () => { return await ReadPacketAsync(cancel.Token).ConfigureAwait(false); }).Result;
            }
            finally
            {
                cancel?.Dispose();
            }
        }


        /// <summary>
        /// Read the next packet having type <see cref="ElevatedInstallationPacketID"/> from the next packet received
        /// from the elevated process.
        /// </summary>
        public async Task<PacketBase> ReadPacketAsync(CancellationToken cancel)
        {
            bool hasHeader = false;
            var packetLength = 0;

            // Check if we have a partial packet in our read buffer, and if so parse its header info and try to reconstitute it
            if (m_readBuffer.Position >= PacketHeaderSize)
            {
                long posWas = m_readBuffer.Position;
                m_readBuffer.Position = 0;

                // Skip packet ID
                m_readBufReader.ReadInt32();
                packetLength = m_readBufReader.ReadInt32();
                if (packetLength < 0)
                    throw new InvalidDataException($"Invalid packet payload size {packetLength}.");
                // Position is restored so new bytes are appended after the existing data rather
                // than over the header.
                m_readBuffer.Position = posWas;
                hasHeader = true;

                // If we have the data after the end of this packet, we can just parse the data we have
                if (posWas >= (long)PacketHeaderSize + packetLength)
                    return ReadPacketFromReadBuffer();
            }

            int bytesRead;
            do
            {
                // A zero-byte read means the peer closed the stream.
                bytesRead = await m_baseStream.ReadAsync(m_readTempBuf, 0, m_readTempBuf.Length, cancel).ConfigureAwait(false);

                if (bytesRead > 0)
                {
                    m_readBuffer.Write(m_readTempBuf, 0, bytesRead);

                    // The header is parsed only once per packet, as soon as 8 bytes are available.
                    // This can happen after a read that split the header.
                    if (!hasHeader && m_readBuffer.Position >= PacketHeaderSize)
                    {
                        hasHeader = true;
                        long posWas = m_readBuffer.Position;
                        m_readBuffer.Position = 0;

                        // Skip packet ID
                        m_readBufReader.ReadInt32();
                        packetLength = m_readBufReader.ReadInt32();
                        if (packetLength < 0)
                            throw new InvalidDataException($"Invalid packet payload size {packetLength}.");
                        m_readBuffer.Position = posWas;
                    }

                    // This matches the check on line 806. Any bytes beyond this packet stay
                    // buffered for the next call.
                    if (hasHeader && (m_readBuffer.Position - PacketHeaderSize) >= packetLength)
                        return ReadPacketFromReadBuffer();
                }
            }
            while (bytesRead > 0 && !cancel.IsCancellationRequested);

            // Null means the stream ended, or cancellation was seen, before a complete packet
            // arrived. Any partial bytes remain buffered.
            return null;
        }

        public async Task<PacketBase> ReadPacketAsync()
        {
            // This token is never cancelled, so the only effect is a reusable call to the token
            // overload.
            var cancel = new CancellationTokenSource();
            try
            {
                return await ReadPacketAsync(cancel.Token).ConfigureAwait(false);
            }
            finally
            {
                cancel?.Dispose();
            }
        }


        /// <summary>
        /// Read an <see cref="ElevatedInstallationPacketID.Initialize"/> packet from the stream.
        /// </summary>
        private PacketInitialize ReadInitialize()
        {
            Int32 installationLevel = m_readBufReader.ReadInt32();
            InstallationType installationType = (InstallationType)m_readBufReader.ReadInt32();
            // The count comes from the peer, so it is validated before allocating the list with
            // that capacity.
            int numVars = m_readBufReader.ReadInt32();

            // Each variable takes at least two bytes (the length prefixes of its key and value)
            long bytesLeft = m_readBuffer.Length - m_readBuffer.Position;
            if (numVars < 0 || numVars > bytesLeft / 2)
                throw new InvalidDataException($"Invalid variable count {numVars}.");

            var variables = new List<InstallationVariable>(numVars);
            for (int i = 0; i < numVars; i++)
            {
                // Keys and values are read in the same order WriteInitialize writes them: ID, then
                // value.
                string key = m_readBufReader.ReadString();
                string value = m_readBufReader.ReadString();
                variables.Add(new InstallationVariable(key, value));
            }

            return new PacketInitialize(installationLevel, installationType, variables);
        }


        /// <summary>
        /// Read an <see cref="ElevatedInstallationPacketID.InstallationOperationComplete"/> packet from the stream.
        /// </summary>
        private PacketInstallationOperationComplete ReadInstallationOperationComplete()
        {
            return new PacketInstallationOperationComplete((MSIErrorCodes)m_readBufReader.ReadInt32());
        }


        /// <summary>
        /// Read an <see cref="ElevatedInstallationPacketID.InstallationOperationBegin"/> packet from the stream.
        /// </summary>
        private PacketInstallationOperationBegin ReadInstallationOperationBegin()
        {
            return new PacketInstallationOperationBegin(m_readBufReader.ReadInt64());
        }


        /// <summary>
        /// Read an <see cref="ElevatedInstallationPacketID.BeginFeatureInstallationOperation"/>,
        /// <see cref="ElevatedInstallationPacketID.BeginFeatureRollback"/>, or
        /// <see cref="ElevatedInstallationPacketID.UpdateFeatureProgress"/>
        /// packet from the stream.
        /// </summary>
        private PacketUpdateProgress ReadUpdateProgress(ElevatedInstallationPacketID pktID)
        {
            string id = m_readBufReader.ReadString();
            string displayName = m_readBufReader.ReadString();
            Int64 currentProgress = m_readBufReader.ReadInt64();
            Int64 maxProgress = m_readBufReader.ReadInt64();
            return new PacketUpdateProgress(pktID, id, displayName, currentProgress, maxProgress);
        }


        /// <summary>
        /// Read an <see cref="ElevatedInstallationPacketID.EndFeatureInstallationOperation"/> or
        /// <see cref="ElevatedInstallationPacketID.EndFeatureRollback"/> packet from the stream.
        /// </summary>
        private PacketEndActionBlockOperation ReadEndActionBlock(ElevatedInstallationPacketID pktID)
        {
            string id = m_readBufReader.ReadString();
            string displayName = m_readBufReader.ReadString();
            return new PacketEndActionBlockOperation(pktID, id, displayName);
        }


        /// <summary>
        /// Read an <see cref="ElevatedInstallationPacketID.UpdateOverallProgress"/> packet from the stream.
        /// </summary>
        private PacketUpdateOverallProgress ReadUpdateOverallProgress()
        {
            Int64 currentProgress = m_readBufReader.ReadInt64();
            Int64 maxProgress = m_readBufReader.ReadInt64();
            return new PacketUpdateOverallProgress(currentProgress, maxProgress);
        }


        /// <summary>
        /// Read an <see cref="ElevatedInstallationPacketID.LogMessage"/> packet from the stream.
        /// </summary>
        private PacketLogMessage ReadLogMessage()
        {
            Int32 msgType = m_readBufReader.ReadInt32();
            string message = m_readBufReader.ReadString();
            return new PacketLogMessage((LogMessageType)msgType, message);
        }
        

        /// <summary>
        /// Close the stream to the elevated process
        /// </summary>
        public void Dispose()
        {
            // Only the in-memory streams and their readers and writers are released here.
            // m_baseStream stays open.
            m_writer.Dispose();
            m_writeBuffer.Dispose();

            m_readBufWriter.Dispose();
            m_readBufReader.Dispose();
            m_readBuffer.Dispose();
        }
    }
}
