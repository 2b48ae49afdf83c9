using SelmeTix.Installation.Actions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

namespace SelmeTix.Installation
{
    /// <summary>
    /// Manages the installation action log that is used to resume an installation or rollback when the system encounters a failure such that
    /// the system can resume after user intervention (e.g. Power Outage or Blue Screen).
    /// </summary>
    public class ActionLog : IDisposable
    {
        /// <summary>
        /// Load rejects any file whose version field differs from this value, so a change to the
        /// on-disk layout must also change this value.
        /// </summary>
        private const uint LatestVersion = 1;
        /// <summary>
        /// Load checks this value first and returns null on mismatch, so files in any other format
        /// are never parsed as a log.
        /// </summary>
        private const uint Magic = 0x928DC34A;

        // Size of an action
        private const int ActionSize =
            4 + //< Action ID
            1 + //< IsExecute
            1 + //< IsComplete
            1 ; //< IsValidated

        // Bytes from end of stream where result flags is written.
        private const int ResultFlagsOffsetFromEnd = 2;

        // Bytes from the beginning to write result flags.
        private const int ResultFlagsOffsetFromBegin =
            4 + //< Action ID
            1; //< Is Execute

        // Offset of the validated flag from the start of the result flags.
        private const int ValidatedByteOffset = 1;

        /// <summary>
        /// Gets the total number of actions that are being managed by the <see cref="ActionLog"/>
        /// </summary>
        public int ActionCount => m_actions.Count;

        /// <summary>
        /// Holds the in-memory mirror of one fixed-size record of ActionSize bytes. StreamPosition
        /// is the offset of the record's first byte, the action ID, and result flags are written
        /// relative to it.
        /// </summary>
        private class ActionEntry
        {
            /// <summary>
            /// Stream containing the action log.
            /// </summary>
            public Stream Stream;

            /// <summary>
            /// The number of bytes from the beginning of the stream to write the result flags.
            /// </summary>
            public long StreamPosition;

            /// <summary>
            /// Gets the action entry.
            /// </summary>
            public IInstallationAction Action;

            /// <summary>
            /// Gets a value indicating whether the action is to be executed or rolled back.
            /// </summary>
            public bool IsExecute;

            /// <summary>
            /// Gets or sets a value indicating whether the action has been completed.
            /// </summary>
            public bool IsComplete;

            /// <summary>
            /// Gets or sets a value indicating whether the action has been validated after an on-failure recovery.
            /// </summary>
            public bool IsValidated;

            public ActionEntry()
            {

            }

            public ActionEntry(Stream stream, long streamPosition, IInstallationAction action, bool isExecute, bool isComplete, bool isValidated)
            {
                Stream = stream;
                StreamPosition = streamPosition;
                Action = action;
                IsExecute = isExecute;
                IsComplete = isComplete;
                IsValidated = isValidated;
            }
        }

        /// <summary>
        /// Entry i corresponds to the record at header end + i * ActionSize, so entries are only
        /// ever appended and never reordered.
        /// </summary>
        private List<ActionEntry> m_actions = new List<ActionEntry>();

        /// <summary>
        /// A value of -1 means no action has been attempted. Otherwise this is the index of the
        /// last attempted action, and the stream should sit just after its record.
        /// </summary>
        private int m_currentAction = -1;

        /// <summary>
        /// Gets the current action that is being operated upon.
        /// </summary>
        public int CurrentActionIndex => m_currentAction;

        /// <summary>
        /// Gets the last action that has been attempted, and returns it.
        /// Returns null if no action has been performed.
        /// </summary>
        public IInstallationAction LastAction
        {
            get
            {
                if (m_currentAction >= 0)
                {
                    return m_actions[m_currentAction].Action;
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the type of installation currently being maintained by this log.
        /// </summary>
        public InstallationType InstallationType { get; private set; }

        /// <summary>
        /// Gets the version of the application being installed.
        /// </summary>
        public Version Version { private set; get; }

        /// <summary>
        /// Gets the variables used during install/restore.
        /// </summary>
        public IReadOnlyDictionary<string, string> Variables { private set; get; }

        /// <summary>
        /// Gets a list of features that are being managed by this log.
        /// </summary>
        public Guid[] Features { private set; get; }

        /// <summary>
        /// Gets a list of components that are being managed by this log.
        /// </summary>
        public Guid[] Components { private set; get; }
        
        private Stream m_stream;
        private BinaryReader m_reader;
        private BinaryWriter m_writer;

        private bool m_isInitialized;
        /// <summary>
        /// Set only by Initialize on a matching log. It relaxes the head-of-log checks in
        /// PerformAction so existing entries can be replayed from the current pointer.
        /// </summary>
        private bool m_isRepairing;

        /// <summary>
        /// private Constructor for <see cref="ActionLog"/>
        /// </summary>
        /// <param name="strm">The stream containing the action log.</param>
        /// <param name="installationType">Installation type.</param>
        /// <param name="version">Version being installed.</param>
        /// <param name="variables">List of variables being written.</param>
        /// <param name="features">Supported features.</param>
        /// <param name="components">Supported components.</param>
        private ActionLog(Stream strm, InstallationType installationType, Version version, List<KeyValuePair<string,string>> variables, IReadOnlyList<Guid> features, IReadOnlyList<Guid> components)
        {
            if (strm == null) { throw new ArgumentNullException(nameof(strm)); }
            if (!strm.CanRead) { throw new ArgumentException("Action log must be readable."); }
            if (!strm.CanWrite) { throw new ArgumentException("Action log must be writeable."); }
            if (!strm.CanSeek) { throw new ArgumentException("Action log must be seekable."); }
            m_stream = strm;
            // Both reader and writer leave the stream open, so Dispose closes the stream
            // separately.
            m_reader = new BinaryReader(strm, Encoding.UTF8, true);
            m_writer = new BinaryWriter(strm, Encoding.UTF8, true);

            InstallationType = installationType;
            Version = version;
            Features = features.ToArray();
            Components = components.ToArray();

            var vcopy = new Dictionary<string, string>();
            foreach(var itr in variables)
            {
                vcopy[itr.Key] = itr.Value;
            }
            Variables = vcopy;
        }

        /// <summary>
        /// Initializes the action log.
        /// </summary>
        /// <param name="features">Features enumerator.</param>
        /// <param name="components">Components enumerator.</param>
        /// <param name="actions">Actions enumerator.</param>
        /// <param name="isExecute">Execution</param>
        /// <returns>True if the initialization succeeded meaning that the current install directory is part of the log and
        /// repair can occur, or if its the same directory and this is a new install; false if the system fails to initialize such
        /// that when <see cref="PerformAction(bool, IInstallationAction, InstallationContext)"/> the action log is overwritten.
        /// When false, the new action log may be saved to a different directory or the current directory action log may be backed up.
        /// </returns>
        public bool Initialize(IReadOnlyList<Guid> features, IReadOnlyList<Guid> components, IReadOnlyList<IInstallationAction> actions, bool isExecute)
        {
            if (m_isInitialized) { throw new InstallationException("Action log is already initialized."); }
            // A log is reusable only when its feature and component lists match in both order and
            // content. Any difference returns false without touching the stream.
            if (features.Count != Features.Length || components.Count != Components.Length) { return false; }
            for (int i = 0; i < features.Count; ++i)
            {
                if (features[i] != Features[i]) { return false; }
            }
            for (int i = 0; i < components.Count; ++i)
            {
                if (components[i] != Components[i]) { return false; }
            }

            // Initialize expects the stream to be positioned just past the header, where Load
            // leaves it. Every action record is located relative to this point.
            long streamStart = m_stream.Position;

            // Find out how much data is remaining.
            m_stream.Seek(0, SeekOrigin.End);
            // diff is the number of bytes holding action records. For example, 21 bytes give 3
            // records, while 20 bytes fail the following modulus check as a torn write.
            long diff = m_stream.Position - streamStart;
            m_stream.Position = streamStart;

            // Check that we have the right amount of data.
            if ((diff % ActionSize) != 0) { return false; }
            int numEntries = (int)(diff / ActionSize);

            // Check that the amount of data is reasonable.
            bool hasIncompleteAction = false;
            // A log holding more records than the current action list cannot belong to this
            // sequence.
            if (numEntries > actions.Count) { return false; }

            // Read in and validate the list of actions
            for(int i = 0; i < numEntries; i++)
            {
                long streamPosition = m_stream.Position;

                int actionID = m_reader.ReadInt32();

                // Check that the action is part of the original sequence.
                if (actionID != actions[i].ActionID) { return false; }

                bool entryIsExecute = m_reader.ReadBoolean();
                bool isComplete = m_reader.ReadBoolean();
                bool isValidated = m_reader.ReadBoolean();

                // Every record must share the requested direction, so an execute log is never
                // resumed as an undo run or the reverse.
                if (entryIsExecute != isExecute) { return false; }

                // Read the data.
                m_actions.Add(new ActionEntry(m_reader.BaseStream, streamPosition, actions[i], entryIsExecute, isComplete, isValidated));

                // Only the first record that is not both complete and validated sets the resume
                // point. Records after it are still loaded, but they do not move the pointer.
                if(!hasIncompleteAction)
                {
                    if (!isComplete ||
                        !isValidated)
                    {
                        hasIncompleteAction = true;
                        // This points at the action before the unfinished one, so the next
                        // PerformAction reuses the unfinished entry at index i. If i is 0 the
                        // result is -1, meaning a fresh start.
                        m_currentAction = i - 1;
                    }
                }
            }
            
            if(!hasIncompleteAction)
            {
                // If they're all finished, return the last complete action.
                m_currentAction = numEntries - 1;
            }

            // Seek to the action after the current action.
            if (m_currentAction >= 0)
            {
                // This puts the stream at the start of record m_currentAction + 1, which is the
                // record PerformAction writes next. When m_currentAction is -1, the stream goes
                // back to the first record.
                m_stream.Position = streamStart + (m_currentAction + 1) * ActionSize;
            }
            else
            {
                m_stream.Position = streamStart;
            }
            m_isInitialized = true;
            // Only a reused log sets this; a log from Create starts with no entries and strict
            // head-of-log checks.
            m_isRepairing = true;
            return true;
        }

        /// <summary>
        /// Creates a new <see cref="ActionLog"/> at the specified path.
        /// </summary>
        /// <param name="installationType"></param>
        /// <param name="path">Path to save the <see cref="ActionLog"/> to.</param>
        /// <param name="version">Version</param>
        /// <param name="variables">Variables used to write. Duplicates not allowed.</param>
        /// <param name="features">List of guids to be used for the features.</param>
        /// <param name="components">List of guids used to be used for the components.</param>
        /// <returns>Action log.</returns>
        /// <exception cref="IOException">Thrown if the action log could not be created at the specified directory.</exception>
        public static ActionLog Create(InstallationType installationType, string path, Version version, List<KeyValuePair<string, string>> variables, IReadOnlyList<Guid> features, IReadOnlyList<Guid> components)
        {
            // CreateNew throws if the file already exists, so an old log is never silently
            // overwritten. FileShare.Delete still allows the file to be removed while it is open.
            var fs = File.Open(path, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.Delete);
            try
            {
                var actionLog = new ActionLog(fs, installationType, version, variables, features, components);
                actionLog.m_writer.Write(Magic);
                actionLog.m_writer.Write(LatestVersion);
                actionLog.m_writer.Write((int)installationType);
                // The version is normalised before writing, and Load applies the same
                // normalisation, so the two compare equal after a round trip.
                actionLog.m_writer.Write(version.SetUnusedToZero().ToString());

                actionLog.m_writer.Write(variables.Count);
                foreach(var itr in variables)
                {
                    actionLog.m_writer.Write(itr.Key);
                    actionLog.m_writer.Write(itr.Value);
                }

                actionLog.m_writer.Write(features.Count);
                foreach(var itr in features)
                {
                    actionLog.m_writer.Write(itr.ToByteArray());
                }
                actionLog.m_writer.Write(components.Count);
                foreach(var itr in components)
                {
                    actionLog.m_writer.Write(itr.ToByteArray());
                }
                // The header is flushed before the first action record, so a crash never leaves
                // records without a header.
                actionLog.m_writer.Flush();

                actionLog.m_isInitialized = true;

                return actionLog;
            }
            catch(Exception)
            {
                fs.Dispose();
                try
                {
                    // A half-written file is removed so that a later Create with CreateNew does
                    // not fail on it. Errors from the delete itself are ignored so that the
                    // original exception is the one rethrown.
                    File.Delete(path);
                }
                catch (Exception) { }
                throw;
            }
        }

        /// <summary>
        /// Loads an existing <see cref="ActionLog"/> from the specified path.
        /// </summary>
        /// <param name="path">Path.</param>
        /// <returns>Action log.</returns>
        public static ActionLog Load(string path)
        {
            // If the header is fully read, the returned log takes ownership of this stream. Every
            // early-return or exception path disposes it instead.
            var fs = File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.Delete);
            try
            {
                using(var reader = new BinaryReader(fs, Encoding.UTF8, true))
                {
                    // The first bytes of the action log contain the magic.
                    if (reader.ReadUInt32() != Magic)
                    {
                        fs.Dispose();
                        return null;
                    }

                    // Check that the version matches the writer.
                    if(reader.ReadUInt32() != LatestVersion)
                    {
                        fs.Dispose();
                        return null;
                    }

                    var installationType = (InstallationType)reader.ReadInt32();
                    var version = new Version(reader.ReadString()).SetUnusedToZero();

                    var variableCount = reader.ReadInt32();
                    var variables = new List<KeyValuePair<string, string>>(variableCount);
                    for(int i = 0; i < variableCount; i++)
                    {
                        var variableName = reader.ReadString();
                        var variableValue = reader.ReadString();
                        variables.Add(new KeyValuePair<string, string>(variableName, variableValue));
                    }

                    var featureCount = reader.ReadInt32();
                    var buffer = new byte[16];
                    var features = new List<Guid>(featureCount);
                    for(int i = 0; i < featureCount; i++)
                    {
                        // A short read means the file was truncated inside the GUID lists, so the
                        // file is treated as not being a log.
                        if(reader.Read(buffer, 0, buffer.Length) != buffer.Length)
                        {
                            fs.Dispose();
                            return null;
                        }
                        features.Add(new Guid(buffer));
                    }

                    var componentCount = reader.ReadInt32();
                    var components = new List<Guid>(componentCount);
                    for (int i = 0; i < componentCount; i++)
                    {
                        if (reader.Read(buffer, 0, buffer.Length) != buffer.Length)
                        {
                            fs.Dispose();
                            return null;
                        }
                        components.Add(new Guid(buffer));
                    }
                    
                    // The stream is left just past the header, which is where Initialize expects
                    // to start reading action records.
                    return new ActionLog(fs, installationType, version, variables, features, components);
                }
            }
            catch (Exception)
            {
                fs.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Performs the specified action.
        /// Throws if a previous invocation with the same action failed.
        /// </summary>
        /// <param name="execute">True to invoke the <see cref="IInstallationAction.Execute(InstallationContext)"/>
        /// method or false to invoke <see cref="IInstallationAction.Undo(InstallationContext)"/>.
        /// This parameter is provided to disambiguate action IDs that perform different functionality based on <see cref="InstallationType"/>.
        /// i.e. <see cref="PruneFilesystemAction"/> and <see cref="PruneRegistryAction"/>
        /// </param>
        /// <param name="action">Action to perform.</param>
        /// <param name="context">Action context.</param>
        /// <returns>Result.</returns>
        public IActionLogResult PerformAction(bool execute, IInstallationAction action, InstallationContext context)
        {
            // We must always be head on the action log, and cannot be running a previously invoked action.
            if(!m_isRepairing && m_currentAction != m_actions.Count - 1) { throw new InstallationException("Cannot execute action because the action pointer is not pointing to the last action."); }
            // A failed previous action blocks any new action until the log is repaired or rolled
            // back.
            if (!m_isRepairing && m_currentAction >= 0 && !m_actions[m_currentAction].IsComplete) { throw new InstallationException("Cannot execute action, previous action failed."); }
            if(!m_isInitialized) { throw new InstallationException("Action log has not been properly initialized."); }

            ActionEntry entry;
            // At the head of the log a new record is appended at the current position. Otherwise
            // the existing entry after the pointer is reused and its record is rewritten in place.
            if (m_currentAction >= (m_actions.Count - 1))
            {
                entry = new ActionEntry(m_writer.BaseStream, m_writer.BaseStream.Position, action, execute, false, false);
                m_actions.Add(entry);
            }
            else
            {
                entry = m_actions[m_currentAction + 1];
                // If there's an existing entry, make sure its execute value matches.
                if(entry.IsExecute != execute)
                {
                    throw new InstallationException("Execute type differs between existing action log entry and new entry.");
                }
            }

            m_currentAction++;

            IInstallationActionResult result = null;
            try
            {
                // The record is written and flushed with the entry's current flags before the
                // action runs. After a crash, the action then shows as started but not complete,
                // and Initialize resumes from it.
                m_writer.Write((int)action.ActionID);
                m_writer.Write(execute);
                m_writer.Write(entry.IsComplete);
                m_writer.Write(entry.IsValidated);
                m_writer.Flush();

                if (execute)
                {
                    result = action.Execute(context);
                }
                else
                {
                    result = action.Undo(context);
                }

                entry.IsComplete = InstallationUtil.IsErrorCodeSuccess(result.Result);

                // When an action needs validation, IsValidated keeps its old value here.
                // WriteValidationStatusToActionLog sets it later, once validation has run.
                if((result.Flags & InstallationActionResultFlags.RequiresValidation) != InstallationActionResultFlags.RequiresValidation)
                {
                    entry.IsValidated = InstallationUtil.IsErrorCodeSuccess(result.Result);
                }

                // After the 7-byte record, the stream is 2 bytes past the IsComplete byte.
                // Stepping back 2 bytes overwrites only IsComplete and IsValidated.
                m_writer.Seek(-ResultFlagsOffsetFromEnd, SeekOrigin.Current);
                m_writer.Write(entry.IsComplete);
                m_writer.Write(entry.IsValidated);
                m_writer.Flush();
            }
            catch (Exception e)
            {
                context.Engine.Logger.WriteError(e.ToString());
                // Any exception, whether from IO or from the action, is reported as
                // TransformFailure. The pointer has already advanced, so this entry now counts as
                // the failed current action.
                result = new ActionFinishedNoValidation(MSIErrorCodes.TransformFailure);
            }
            return new ActionResult(entry, result);
        }

        /// <summary>
        /// Invoked when installation must rollback from an error.
        /// Repeatedly invokes the installation action given by the current action pointer and rotates backwards.
        /// If the <see cref="IInstallationActionResult.Result"/> is not <see cref="MSIErrorCodes.Success"/>,
        /// the current action pointer does not rotate, and the action is assumed to be required for rollback and the system
        /// issues RollbackDisable.  The caller may be able to recover after displaying a dialog to the user.
        /// 
        /// Throws an exception if the current action is not complete and executed.
        /// </summary>
        /// <param name="context">Context.</param>
        /// <returns>Result.</returns>
        public IActionLogResult UndoCurrentAction(InstallationContext context)
        {
            if(!m_isInitialized) { throw new InstallationException("Action log has not been properly initialized."); }
            if(m_currentAction >= 0)
            {
                if (!m_actions[m_currentAction].IsComplete)
                {
                    // An incomplete action has nothing to undo, so the pointer steps back past its
                    // record. The caller still gets a failure result.
                    --m_currentAction;
                    m_writer.Seek(-ActionSize, SeekOrigin.Current);
                    return new ActionResultFail();
                }
                var entry = m_actions[m_currentAction];
                IInstallationActionResult result = null;
                try
                {
                    if (entry.IsExecute)
                    {
                        result = entry.Action.Undo(context);
                    }
                    else
                    {
                        result = entry.Action.Execute(context);
                    }

                    // The flags are cleared and the pointer rotates only on success. On failure
                    // they stay as they are, so a later rollback attempt retries this action.
                    if (InstallationUtil.IsErrorCodeSuccess(result.Result))
                    {
                        // Since we undone the action, we would still like to eventually redo the action,
                        // so it will stay execute IsExecute = false, but we can unset the completion and validation flags.
                        entry.IsComplete = false;
                        entry.IsValidated = false;
                        // Here the stream sits at the end of the current record, so stepping back
                        // 2 bytes lands on IsComplete.
                        m_writer.Seek(-ResultFlagsOffsetFromEnd, SeekOrigin.Current);
                        m_writer.Write(entry.IsComplete);
                        m_writer.Write(entry.IsValidated);
                        m_writer.Flush();

                        // Skip back to the IsExecute byte of the current action entry
                        m_writer.Seek(-ActionSize, SeekOrigin.Current);

                        // Note that we are decrementing current action after making SURE we began execution of this action, which may interrupt IO.
                        --m_currentAction;
                    }
                }
                catch(Exception e)
                {
                    context.Engine.Logger.WriteError(e.ToString());
                    return new ActionResultFail();
                }
                return new ActionResult(entry, result);
            }
            return new ActionResultFail();
        }

        private class ActionResult : IActionLogResult, IDisposable
        {
            ActionEntry m_entry;
            IInstallationActionResult m_result;

            /// <summary>
            /// Gets the result of the action.
            /// </summary>
            public MSIErrorCodes Result => m_result.Result;

            /// <summary>
            /// Gets flags that indicate properties of the installation action result.
            /// </summary>
            public InstallationActionResultFlags Flags => m_result.Flags;

            /// <summary>
            /// Gets a value indicating the result of the software validation after an on failure recovery. Must return <see cref="MSIErrorCodes.Success"/> for successful validation.
            /// </summary>
            public Task<MSIErrorCodes> ValidationResult => m_result.ValidationResult;

            public ActionResult(ActionEntry entry, IInstallationActionResult result)
            {
                m_entry = entry;
                m_result = result;
            }

            public Task<MSIErrorCodes> ExecuteValidation(IInstallationEngine engine)
            {
                return m_result.ExecuteValidation(engine);
            }

            public virtual void WriteValidationStatusToActionLog()
            {
                m_entry.IsValidated =
                    InstallationUtil.IsErrorCodeSuccess(ValidationResult.Result) &&
                    InstallationUtil.IsResultSuccess(this);

                long oldStreamPosition = m_entry.Stream.Position;
                try
                {
                    // The target is computed from the record's own start, so it does not depend on
                    // where the shared stream currently sits. For a record at offset 100, the byte
                    // written is at 100 + 5 + 1 = 106.
                    m_entry.Stream.Position = m_entry.StreamPosition +
                        ResultFlagsOffsetFromBegin +
                        ValidatedByteOffset;

                    m_entry.Stream.WriteByte(m_entry.IsValidated ? (byte)0x01 : (byte)0);
                    m_entry.Stream.Flush();
                }
                finally
                {
                    // The shared position is restored, because PerformAction and UndoCurrentAction
                    // seek relative to it.
                    m_entry.Stream.Position = oldStreamPosition;
                }
            }

            public void Dispose()
            {
                if(m_result is IDisposable)
                {
                    ((IDisposable)m_result).Dispose();
                }
            }
        }

        private class ActionResultFail : ActionResult
        {
            /// <summary>
            /// The null entry is never dereferenced, because the override below skips the log
            /// write.
            /// </summary>
            public ActionResultFail() : 
                base(null, new ActionFinishedNoValidation(MSIErrorCodes.TransformFailure))
            {
                
            }

            public override void WriteValidationStatusToActionLog()
            {
                
            }
        }

        /// <summary>
        /// Disposes of the action log.
        /// </summary>
        public void Dispose()
        {
            // Reader and writer are created with leaveOpen, so the stream must be disposed
            // explicitly.
            m_writer.Dispose();
            m_reader.Dispose();
            m_stream.Dispose();
        }
    }
}
