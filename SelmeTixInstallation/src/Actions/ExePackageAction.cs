using SelmeTix.Installation.Conditional;
using SelmeTix.Installation.Manifest;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Security.AccessControl;
using System.Text;

namespace SelmeTix.Installation.Actions
{
    /// <summary>
    /// An action that represents a dependency (extracted from the embedded manifest).
    /// </summary>
    public class ExePackageAction : IDependency, IActionBlock
    {
        #region Constants

        // Pipe message types of the Burn protocol.
        private enum BURN_PIPE_MESSAGE_TYPE : uint
        {
            BURN_PIPE_MESSAGE_TYPE_LOG = 0xF0000001,
            BURN_PIPE_MESSAGE_TYPE_COMPLETE = 0xF0000002,
            BURN_PIPE_MESSAGE_TYPE_TERMINATE = 0xF0000003,
        }

        // Message types that are sent to the elevated process.
        public enum BURN_ELEVATION_MESSAGE_TYPE
        {
            UNKNOWN,
            APPLY_INITIALIZE,
            APPLY_UNINITIALIZE,
            SESSION_BEGIN,
            SESSION_RESUME,
            SESSION_END,
            SAVE_STATE,
            LAYOUT_BUNDLE,
            CACHE_OR_LAYOUT_CONTAINER_OR_PAYLOAD,
            CACHE_CLEANUP,
            PROCESS_DEPENDENT_REGISTRATION,
            EXECUTE_EXE_PACKAGE,
            EXECUTE_MSI_PACKAGE,
            EXECUTE_MSP_PACKAGE,
            EXECUTE_MSU_PACKAGE,
            EXECUTE_PACKAGE_PROVIDER,
            EXECUTE_PACKAGE_DEPENDENCY,
            LOAD_COMPATIBLE_PACKAGE,
            LAUNCH_EMBEDDED_CHILD,
            CLEAN_PACKAGE,
            LAUNCH_APPROVED_EXE,
            EXECUTE_PROGRESS,
            EXECUTE_ERROR,
            EXECUTE_MSI_MESSAGE,
            EXECUTE_FILES_IN_USE,
            LAUNCH_APPROVED_EXE_PROCESSID
        }

        // Message types read from the embedded executable's embedded UI protocol.
        public enum BURN_EMBEDDED_MESSAGE_TYPE
        {
            UNKNOWN,
            ERROR,
            PROGRESS
        }

        #endregion

        /// <summary>
        /// The default success return codes.
        /// </summary>
        public static readonly int[] DefaultSuccessReturnCodes = new int[1] { 0 };

        private ConditionalExpression m_installExpression;
        private ConditionalExpression m_detectExpression;

        /// <summary>
        /// The file hash of the executable.
        /// </summary>
        public Int32 FileTableHashCode { get; private set; }

        /// <summary>
        /// The method that is used to install.
        /// </summary>
        public ExePackageProtocol Protocol { get; private set; }

        /// <summary>
        /// Determines if the package can be uninstalled.
        /// </summary>
        public bool Permanent { get; private set; }

        /// <summary>
        /// Determines if the installation requires elevation.
        /// </summary>
        public bool RunElevated { get; private set; }

        /// <summary>
        /// The string expression that must return true for the installation to proceed.
        /// </summary>
        public string InstallCondition { get; private set; }

        /// <summary>
        /// The string expression that must return true to prevent the installation of the MSI package. Can be blank (meaning no detection).
        /// </summary>
        /// <remarks>
        /// Length: Between 0 and 255. Example: "SOME_PROP >= 8" would only detect when the value of the SOME_PROP property is 8 or higher.
        /// </remarks>
        public string DetectCondition { get; private set; }

        /// <summary>
        /// Command arguments for install.
        /// </summary>
        public string InstallCommand { get; private set; }

        /// <summary>
        /// An optional uninstall command for the product.
        /// </summary>
        public string UninstallCommand { get; private set; }

        /// <summary>
        /// An optional repair command for the product.
        /// </summary>
        public string RepairCommand { get; private set; }

        /// <summary>
        /// A human-readable name for a package that is rendered in the error messages to the user.
        /// </summary>
        public string DisplayName { get; private set; }
        
        /// <summary>
        /// <para>
        /// Determines if the package is a vital component in the install process.
        /// </para>
        /// If the package fails to install and Vital is false, the success return codes will be treated as not
        /// required.
        /// </summary>
        public bool Vital { get; private set; } = true;

        /// <summary>
        /// The return codes that are not errors if returned after installing/uninstalling the executable.
        /// </summary>
        /// <remarks>
        /// If zero (0), the default (0) will be used.
        /// </remarks>
        public int[] SuccessReturnCodes { get; private set; } = DefaultSuccessReturnCodes;

        /// <inheritdoc />
        public string ID { get; private set; }

        /// <inheritdoc />
        public ushort ActionID => 5;

        /// <inheritdoc />
        public bool RequiresElevation => RunElevated;

        /// <inheritdoc />
        public bool FlushValidators => false;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExePackageAction"/> class.
        /// </summary>
        /// <param name="id">
        /// The ID of the package.
        /// </param>
        /// <param name="fileTableHashCode">
        /// The file hash of the executable in the file table.
        /// </param>
        /// <param name="protocol">
        /// The protocol to use..
        /// </param>
        /// <param name="permanent">
        /// Set if the payload is permanent.
        /// </param>
        /// <param name="runElevated">
        /// True if the installation process needs to run as elevated.
        /// </param>
        /// <param name="installCondition">
        /// The installation condition.
        /// </param>
        /// <param name="detectCondition">
        /// The detection condition.
        /// </param>
        /// <param name="installCommand">
        /// The installation command.
        /// </param>
        /// <param name="uninstallCommand">
        /// The uninstallation command.
        /// </param>
        /// <param name="repairCommand">
        /// The repair command.
        /// </param>
        /// <param name="displayName">
        /// The display name.
        /// </param>
        /// <param name="vital">
        /// <para>
        /// Determines if the package is a vital component in the install process.
        /// </para>
        /// If the package fails to install and Vital is false, the success return codes will be treated as not
        /// required.
        /// </param>
        /// <param name="successReturnCodes">
        /// <para>
        /// The return codes that are not errors if returned after installing/uninstalling the executable.
        /// </para>
        /// <para>If zero (0), the default (0) will be used.</para>
        /// </param>
        public ExePackageAction(string id, Int32 fileTableHashCode, ExePackageProtocol protocol, bool permanent, bool runElevated, string installCondition, string detectCondition, string installCommand, string uninstallCommand, string repairCommand, string displayName, bool vital, int[] successReturnCodes)
        {
            ID = id;
            FileTableHashCode = fileTableHashCode;
            Protocol = protocol;
            Permanent = permanent;
            RunElevated = runElevated;
            InstallCondition = installCondition;
            DetectCondition = detectCondition;
            InstallCommand = installCommand;
            UninstallCommand = uninstallCommand;
            RepairCommand = repairCommand;
            DisplayName = displayName;
            Vital = vital;
            // A null or empty array falls back to the shared default { 0 }, so later Contains
            // checks never see null.
            SuccessReturnCodes = successReturnCodes != null && successReturnCodes.Length > 0 ? successReturnCodes : DefaultSuccessReturnCodes;

            // Begin by parsing the install and detect conditions (if any).
            if (!String.IsNullOrWhiteSpace(installCondition) || !String.IsNullOrWhiteSpace(detectCondition))
            {
                // One parser serves both conditions; a condition that is blank or whitespace
                // leaves its expression null, which means "not detected" or "always install".
                var parser = new ExpressionParser();

                if (!String.IsNullOrWhiteSpace(installCondition))
                {
                    m_installExpression = parser.Parse(new MemoryStream(Encoding.UTF8.GetBytes(installCondition)));
                }

                if (!String.IsNullOrWhiteSpace(detectCondition))
                {
                    m_detectExpression = parser.Parse(new MemoryStream(Encoding.UTF8.GetBytes(detectCondition)));
                }
            }
        }

        /// <inheritdoc />
        public IInstallationActionResult Execute(InstallationContext context)
        {
            bool detected = false;

            if (m_detectExpression != null)
            {
                // Parse errors are kept on the expression and only reported here, so a bad
                // condition fails the action at run time, not at construction.
                if (m_detectExpression.Errors.Count > 0)
                {
                    context.Engine.Logger.WriteError($"ExePackage '{ID}' detect condition failed due to parsing errors:");

                    foreach (var error in m_detectExpression.Errors)
                    {
                        context.Engine.Logger.WriteError(error.Message);
                    }

                    return new ActionFinishedNoValidation(MSIErrorCodes.BadQuerySyntax);
                }

                context.Engine.Logger.WriteInfo($"Running ExePackage '{ID}' detection condition '{DetectCondition}'.");

                detected = m_detectExpression.Execute(context.Engine);
            }

            context.Engine.Logger.WriteInfo($"ExePackage '{ID}' detected: {detected}");

            // Only install if not detected and actually installing.
            if (!detected && InstallationUtil.IsInstalling(context.Engine))
            {
                bool install = true;

                // Execute the installation condition, if any.
                if (m_installExpression != null)
                {
                    if (m_installExpression.Errors.Count > 0)
                    {
                        context.Engine.Logger.WriteError($"ExePackage '{ID}' install condition failed due to parsing errors:");

                        foreach (var error in m_installExpression.Errors)
                        {
                            context.Engine.Logger.WriteError(error.Message);
                        }

                        return new ActionFinishedNoValidation(MSIErrorCodes.BadQuerySyntax);
                    }

                    context.Engine.Logger.WriteInfo($"Running ExePackage '{ID}' installation condition '{InstallCondition}'.");

                    install = m_installExpression.Execute(context.Engine);
                }

                context.Engine.Logger.WriteInfo($"Install ExePackage '{ID}': {install}");

                if (install)
                {
                    if (ExePackageProtocol.ReturnCode == Protocol)
                    {
                        return ExecuteReturnCode(context.Engine, context.ProgressDelegate);
                    }
                    else
                    {
                        return ExecuteBurn(context.Engine, context.ProgressDelegate);
                    }
                }
            }

            return new ActionFinishedNoValidation(MSIErrorCodes.Success);
        }

        #region Unpacking Executable

        /// <summary>
        /// Wraps a file-table stream and deletes its backing file after the base class has released
        /// it on Dispose.
        /// </summary>
        protected class UnpackedStreamInfo : FileTableStreamInfo
        {
            public UnpackedStreamInfo(FileTableEntry entry, BinaryReader stream, string path)
                : base(entry, stream, path)
            {
            }

            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);

                if (disposing)
                {
                    // Try to delete the temporary file.
                    try
                    {
                        File.Delete(Path);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Unpacks the executable.
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="progress"></param>
        /// <param name="tempPath"></param>
        /// <returns></returns>
        protected bool UnpackExecutable(IInstallationEngine engine, UpdateOverallProgressDelegate progress, out string tempPath)
        {
            // GetTempFileName creates an empty file, so this opens and overwrites it rather than
            // making a new name.
            tempPath = Path.GetTempFileName();
            bool unpacked = false;

            engine.Logger.WriteInfo($"Unpacking executable 0x{FileTableHashCode.ToString("X")} to '{tempPath}'...");

            using (var dest = File.Open(tempPath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                unpacked = engine.FileTable.UnpackFileToStreamByName(dest, FileTableHashCode);
            }

            // Attempt to delete the temporary file on failure.
            if (!unpacked)
            {
                try
                {
                    File.Delete(tempPath);
                }
                catch (Exception)
                {
                }
            }

            return unpacked;
        }

        #endregion

        #region Return Code Methods

        private IInstallationActionResult ExecuteReturnCode(IInstallationEngine engine, UpdateOverallProgressDelegate progress)
        {
            string tempPath;

            // An exception from unpacking is reported as a table problem, while a plain false
            // return is a general failure.
            try
            {
                if (!UnpackExecutable(engine, progress, out tempPath))
                {
                    engine.Logger.WriteError($"Failed to unpack file for ExePackage '{ID}'.");
                    return new ActionFinishedNoValidation(MSIErrorCodes.Failure);
                }
            }
            catch (Exception ex)
            {
                engine.Logger.WriteError($"Failed to retrieve file table entry for file hash 0x{FileTableHashCode.ToString("X")}.");
                engine.Logger.WriteError(ex.ToString());
                return new ActionFinishedNoValidation(MSIErrorCodes.InvalidTable);
            }

            try
            {
                using (var proc = new Process())
                {
                    proc.StartInfo.FileName = tempPath;
                    proc.StartInfo.UseShellExecute = false;
                    // A null install command runs the executable with no arguments.
                    proc.StartInfo.Arguments = InstallCommand ?? "";

                    try
                    {
                        if (!proc.Start())
                        {
                            engine.Logger.WriteError($"Failed to start process for ExePackage '{ID}'.");
                            return new ActionFinishedNoValidation(MSIErrorCodes.Failure);
                        }

                        return WaitForProcExitReturnExitCode(engine, proc);
                    }
                    catch (Exception ex)
                    {
                        engine.Logger.WriteError($"Failed to start process for ExePackage '{ID}'.");
                        engine.Logger.WriteError(ex.ToString());
                        return new ActionFinishedNoValidation(MSIErrorCodes.Failure);
                    }
                }
            }
            finally
            {
                try
                {
                    File.Delete(tempPath);
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion

        #region Burn Methods

        protected IInstallationActionResult ExecuteBurn(IInstallationEngine engine, UpdateOverallProgressDelegate progress)
        {
            string tempPath;

            try
            {
                if (!UnpackExecutable(engine, progress, out tempPath))
                {
                    engine.Logger.WriteError($"Failed to unpack file for ExePackage '{ID}'.");
                    return new ActionFinishedNoValidation(MSIErrorCodes.Failure);
                }
            }
            catch (Exception ex)
            {
                engine.Logger.WriteError($"Failed to retrieve file table entry for file hash 0x{FileTableHashCode.ToString("X")}.");
                engine.Logger.WriteError(ex.ToString());
                return new ActionFinishedNoValidation(MSIErrorCodes.InvalidTable);
            }

            try
            {
                using (var proc = new Process())
                {
                    proc.StartInfo.FileName = tempPath;
                    proc.StartInfo.UseShellExecute = false;
                    proc.StartInfo.Arguments = InstallCommand ?? "";

                    // Begin the Burn process.
                    string connectionName = $"BurnPipe.{System.Guid.NewGuid().ToString("B")}";
                    string secretKey = System.Guid.NewGuid().ToString("B");

                    return RunPipe(engine, proc, connectionName, secretKey);
                }
            }
            finally
            {
                try
                {
                    File.Delete(tempPath);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Reads an exact number of bytes from the pips or until disconnected.
        /// </summary>
        /// <param name="pipe">
        /// The pipe.
        /// </param>
        /// <param name="buffer">
        /// The buffer to read into.
        /// </param>
        /// <param name="count">
        /// The number of bytes to read.
        /// </param>
        /// <returns>
        /// The number of bytes actually read.
        /// </returns>
        private int ReadPipeBytes(NamedPipeServerStream pipe, byte[] buffer, int count)
        {
            int read = 0;
            int curread = 0;

            do
            {
                // A zero-byte read means the writer closed, which ends the loop with a short
                // count.
                curread = pipe.Read(buffer, read, count - read);
                read += curread;
            }
            while (curread > 0 && read < count && pipe.IsConnected);

            return read;
        }

        /// <summary>
        /// Reads a message body of the given size, growing the buffer only as data arrives.
        /// </summary>
        /// <param name="pipe">
        /// The pipe.
        /// </param>
        /// <param name="buffer">
        /// The buffer to read into, replaced with a larger one when needed.
        /// </param>
        /// <param name="count">
        /// The number of bytes to read.
        /// </param>
        /// <returns>
        /// The number of bytes actually read.
        /// </returns>
        private int ReadPipeMessage(NamedPipeServerStream pipe, ref byte[] buffer, int count)
        {
            int read = 0;
            int curread = 0;

            do
            {
                // Reads at most 4096 bytes at a time so a large declared size only grows the
                // buffer as data actually arrives.
                int chunk = Math.Min(count - read, 4096);

                if (buffer == null || buffer.Length < read + chunk)
                {
                    // Grows to at least what this chunk needs, doubling up to count; e.g. length
                    // 4096, count 20000 gives 8192.
                    var grown = new byte[Math.Max(read + chunk, (int)Math.Min((long)count, (buffer?.Length ?? 0) * 2L))];
                    if (buffer != null)
                    {
                        // Only the bytes already read are carried over; the rest of the old buffer
                        // is not needed.
                        Buffer.BlockCopy(buffer, 0, grown, 0, read);
                    }
                    buffer = grown;
                }

                curread = pipe.Read(buffer, read, chunk);
                read += curread;
            }
            while (curread > 0 && read < count && pipe.IsConnected);

            return read;
        }

        /// <summary>
        /// Waits for the proc to exit and returns the exit code as a result.
        /// </summary>
        /// <param name="engine">
        /// The engine.
        /// </param>
        /// <param name="proc">
        /// The proc.
        /// </param>
        /// <returns>
        /// The installation result.
        /// </returns>
        private IInstallationActionResult WaitForProcExitReturnExitCode(IInstallationEngine engine, Process proc)
        {
            proc.WaitForExit();

            engine.Logger.WriteInfo($"Process for ExePackage '{ID}' exited with code 0x{proc.ExitCode.ToString("X")}.");

            // A non-vital package always reports Success whatever its exit code.
            return new ActionFinishedNoValidation(Vital && !SuccessReturnCodes.Contains(proc.ExitCode) ? MSIErrorCodes.Failure : MSIErrorCodes.Success);
        }

        /// <summary>
        /// Runs the pipe manager.
        /// </summary>
        /// <param name="engine">
        /// The engine.
        /// </param>
        /// <param name="proc">
        /// The proc.
        /// </param>
        /// <param name="connectionName">
        /// The connection name.
        /// </param>
        /// <param name="connectionSecret">
        /// The connection secret.
        /// </param>
        /// <returns>
        /// The result.
        ///</returns>
        private IInstallationActionResult RunPipe(IInstallationEngine engine, Process proc, string connectionName, string connectionSecret)
        {
            engine.Logger.WriteInfo($"Running ExePackage '{ID}' using the Burn protocol...");

            uint procid;

            using (var curproc = Process.GetCurrentProcess())
            {
                procid = (uint)curproc.Id;
            }

            // Appended after the install or uninstall arguments; the child uses the name, secret
            // and this process ID to connect back.
            proc.StartInfo.Arguments += $" -burn.embedded {connectionName} {connectionSecret} {procid}";

            var security = new PipeSecurity();

            // SYSTEM and administrators get full access; everyone else gets only read, write and
            // synchronize, enough to connect as a client.
            security.SetSecurityDescriptorSddlForm("D:(A;;GA;;;SY)(A;;GA;;;BA)(A;;GRGW0x00100000;;;WD)", AccessControlSections.All);

            engine.Logger.WriteInfo("Creating Burn server.");

            // Created before the process starts so the pipe exists when the child tries to
            // connect; one instance only.
            using (var pipe = new NamedPipeServerStream(connectionName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 4096, 4096, security))
            {
                // Start the process.
                engine.Logger.WriteInfo($"Starting process for ExePackage '{ID}'.");

                if (!proc.Start())
                {
                    engine.Logger.WriteError($"Failed to start process for ExePackage '{ID}'.");
                    return new ActionFinishedNoValidation(MSIErrorCodes.Failure);
                }

                // Wait for the connection to the service to be established.
                engine.Logger.WriteInfo("Waiting for Burn connection...");

                var connectTask = pipe.WaitForConnectionAsync();

                // Gives up after one minute; the started process is left running.
                if (!connectTask.Wait(TimeSpan.FromMinutes(1)))
                {
                    engine.Logger.WriteError($"Burn protocol failed to make a connection when starting process for ExePackage '{ID}'.");
                    return new ActionFinishedNoValidation(MSIErrorCodes.Failure);
                }

                engine.Logger.WriteInfo($"Burn connection established, beginning handshake...");

                connectTask.Dispose();

                // Complete the handshake.
                byte[] header = new byte[8];

                // The secret goes as UTF-16 bytes with a 4-byte length prefix, followed by this
                // process ID.
                byte[] ack = Encoding.Unicode.GetBytes(connectionSecret);

                // Write the acknowledgement.
                var writer = new BinaryWriter(pipe, Encoding.Unicode, leaveOpen: true);
                writer.Write(ack.Length);
                writer.Write(ack);
                writer.Write(procid);

                // The reply is a 4-byte value that is only counted, not checked.
                var readTask = pipe.ReadAsync(header, 0, 4);

                if (!readTask.Wait(TimeSpan.FromMinutes(1)))
                {
                    engine.Logger.WriteError($"Burn protocol failed to make a connection due to a missing ACK when starting process for ExePackage '{ID}'.");
                    return new ActionFinishedNoValidation(MSIErrorCodes.Failure);
                }

                if (readTask.Result != 4)
                {
                    engine.Logger.WriteError($"Burn protocol failed to make a connection due to an invalid ACK when starting process for ExePackage '{ID}'.");
                    return new ActionFinishedNoValidation(MSIErrorCodes.Failure);
                }

                engine.Logger.WriteInfo($"Burn handshake complete. Running package.");

                byte[] buffer = null;

                // Keep reading while connected to the child process.
                while (pipe.IsConnected && !proc.HasExited)
                {
                    int count = this.ReadPipeBytes(pipe, header, header.Length);

                    if (count != header.Length)
                    {
                        // A short header after the child exits or disconnects is a normal end, not
                        // an error.
                        if (proc.HasExited || !pipe.IsConnected)
                        {
                            break;
                        }
                        else if (count != 0)
                        {
                            engine.Logger.WriteError($"Burn protocol failed for ExePackage '{ID}' because a packet header could not be read. Expected {header.Length} bytes but instead got {count}.");
                            return new ActionFinishedNoValidation(MSIErrorCodes.Failure);
                        }
                        else
                        {
                            break;
                        }
                    }

                    uint msgType = (uint)(header[0] | header[1] << 8 | header[2] << 16 | header[3] << 24);
                    uint msgSize = (uint)(header[4] | header[5] << 8 | header[6] << 16 | header[7] << 24);

                    // Sizes above int.MaxValue cannot be cast to the int count and are treated as
                    // corruption.
                    if (msgSize > int.MaxValue)
                    {
                        engine.Logger.WriteError($"Burn protocol failed due to a corrupt byte stream for ExePackage '{this.ID}'. Packet 0x{msgType.ToString("X")} declared an invalid size of {msgSize} bytes.");
                        return new ActionFinishedNoValidation(MSIErrorCodes.Failure);
                    }

                    if (msgSize > 0)
                    {
                        count = this.ReadPipeMessage(pipe, ref buffer, (int)msgSize);

                        if (count != msgSize)
                        {
                            if (proc.HasExited)
                            {
                                break;
                            }
                            else if (!pipe.IsConnected)
                            {
                                break;
                            }

                            engine.Logger.WriteError($"Burn protocol failed due to a corrupt byte stream for ExePackage '{this.ID}'. Tried to read {msgSize} bytes from stream for packet 0x{msgType.ToString("X")} but only received {count} bytes.");
                            return new ActionFinishedNoValidation(MSIErrorCodes.Failure);
                        }
                    }

                    // Small types (1, 2) come from the embedded UI protocol; the 0xF000000x types
                    // fall through to the pipe protocol below.
                    switch ((BURN_EMBEDDED_MESSAGE_TYPE)msgType)
                    {
                        case BURN_EMBEDDED_MESSAGE_TYPE.ERROR: // Error
                            if (buffer != null && msgSize >= 8)
                            {
                                using (var ms = new MemoryStream(buffer, 0, (int)msgSize))
                                using (var reader = new BinaryReader(ms))
                                {
                                    uint errorCode = reader.ReadUInt32();
                                    uint count2 = reader.ReadUInt32();
                                    // Body is error code, character count, UTF-16 text, then a
                                    // 4-byte buttons value; e.g. msgSize 18 allows count2 at most
                                    // 3 with 4 bytes left.
                                    if (count2 > (msgSize - 8) / 2 || msgSize - 8 - count2 * 2 < 4)
                                    {
                                        engine.Logger.WriteError($"Burn protocol failed due to a corrupt error message for ExePackage '{this.ID}'.");
                                        return new ActionFinishedNoValidation(MSIErrorCodes.Failure);
                                    }
                                    string msg = Encoding.Unicode.GetString(buffer, 8, (int)count2 * 2);
                                    reader.ReadBytes((int)count2 * 2);
                                    uint buttons = reader.ReadUInt32();
                                    engine.Logger.WriteError($"An error has been received from the child executable with error code {errorCode} and allowed results {buttons}:");
                                    engine.Logger.WriteError(msg);
                                }
                            }
                            else
                            {
                                engine.Logger.WriteError($"An unknown error message has been received from the ExePackage.");
                            }
                            break;

                        case BURN_EMBEDDED_MESSAGE_TYPE.PROGRESS: // Progress messages are ignored.
                            break;

                        default:

                            switch ((BURN_PIPE_MESSAGE_TYPE)msgType)
                            {
                                case BURN_PIPE_MESSAGE_TYPE.BURN_PIPE_MESSAGE_TYPE_LOG: // Log

                                    if (msgSize > 0)
                                    {
                                        // buffer may be larger than this message, so only msgSize
                                        // bytes are decoded.
                                        string m = Encoding.UTF8.GetString(buffer, 0, (int)msgSize);
                                        engine.Logger.WriteInfo(m);
                                    }

                                    break;

                                case BURN_PIPE_MESSAGE_TYPE.BURN_PIPE_MESSAGE_TYPE_COMPLETE: // Complete

                                    // COMPLETE must carry exactly one 4-byte return code.
                                    if (msgSize != 4 || buffer == null || buffer.Length < 4)
                                    {
                                        engine.Logger.WriteError($"Burn protocol failed to read complete message for ExePackage '{ID}'.");
                                        return new ActionFinishedNoValidation(MSIErrorCodes.Failure);
                                    }

                                    uint ret = (uint)(buffer[0] | buffer[1] << 8 | buffer[2] << 16 | buffer[3] << 24);

                                    engine.Logger.WriteInfo($"ExePackage '{ID}' completed with return code {ret}");

                                    // Pass through the return code along with probable MSI installation requirements.
                                    return new ActionFinishedNoValidation(Vital && !SuccessReturnCodes.Contains((int)ret) ? MSIErrorCodes.Failure : MSIErrorCodes.Success);

                                case BURN_PIPE_MESSAGE_TYPE.BURN_PIPE_MESSAGE_TYPE_TERMINATE: // Termination
                                    {
                                        if (msgSize < 4 || buffer == null || buffer.Length < 4)
                                        {
                                            engine.Logger.WriteError($"Burn protocol failed to read terminate message for ExePackage '{ID}'.");
                                            return new ActionFinishedNoValidation(MSIErrorCodes.Failure);
                                        }

                                        uint burnRet = (uint)(buffer[0] | buffer[1] << 8 | buffer[2] << 16 | buffer[3] << 24);
                                        uint restartRet = 0;
                                        // The restart flag is read only when the message is exactly
                                        // 8 bytes; a shorter message leaves it at 0.
                                        if (msgSize == 8 && buffer.Length >= 8)
                                        {
                                            restartRet = (uint)(buffer[4] | buffer[5] << 8 | buffer[6] << 16 | buffer[7] << 24);
                                        }

                                        // A success code maps to Success or
                                        // SuccessRebootRequired; otherwise a vital package fails
                                        // and a non-vital one still succeeds.
                                        var terminateResult = SuccessReturnCodes.Contains((int)burnRet) ? (restartRet == 0 ? MSIErrorCodes.Success : MSIErrorCodes.SuccessRebootRequired) : (Vital ? MSIErrorCodes.Failure : MSIErrorCodes.Success);

                                        engine.Logger.WriteInfo($"Received Burn termination with error code {terminateResult}, Burn return code {burnRet}, and restart {(restartRet != 0 ? "required" : "not required")}.");

                                        // Pass through the return code along with probable MSI installation requirements.
                                        return new ActionFinishedNoValidation(terminateResult);
                                    }

                                default:
                                    // An unknown message type ends the run with Failure without
                                    // waiting for the process.
                                    return new ActionFinishedNoValidation(MSIErrorCodes.Failure);
                            }

                            break;
                    }

                    // Write the acknowledgement.
                    writer.Write((uint)BURN_PIPE_MESSAGE_TYPE.BURN_PIPE_MESSAGE_TYPE_COMPLETE);
                    writer.Write((uint)4);
                    writer.Write((uint)0);
                }
            }

            engine.Logger.WriteInfo($"Waiting for Burn process to exit...");
            // Reached when the loop ends without COMPLETE or TERMINATE; the exit code then decides
            // the result.
            var result = WaitForProcExitReturnExitCode(engine, proc);
            engine.Logger.WriteInfo($"Burn process for ExePackage {ID} has completed with exit code {proc.ExitCode} and result {result.Result}.");

            return result;
        }

        /// <inheritdoc />
        public long GetEstimatedSizeOnDisk(IInstallationEngine engine)
        {
            if (engine.FileTable.TryGetEntryByName(FileTableHashCode, out var fte))
            {
                return fte.FileSize;
            }
            else
            {
                // A missing file-table entry counts as zero size.
                return 0L;
            }
        }

        /// <inheritdoc />
        public long GetProgressMaximum(IInstallationEngine engine)
        {
            return 1L;
        }

        #endregion

        #region Undo

        private bool ParseUninstallString(out string cmd, out string arguments)
        {
            if (String.IsNullOrWhiteSpace(UninstallCommand))
            {
                cmd = "";
                arguments = "";
                return false;
            }

            var cmdBuild = new StringBuilder();
            var str = UninstallCommand.Trim();

            int i;

            for (i = 0; i < str.Length && !Char.IsWhiteSpace(str[i]); i++)
            {
                // Check for quoted strings.
                if (str[i] == '\'' || str[i] == '"')
                {
                    char quote = str[i];
                    i++;
                    for (; i < str.Length && str[i] != quote; i++)
                    {
                        cmdBuild.Append(str[i]);
                    }
                }
                else
                {
                    cmdBuild.Append(str[i]);
                }
            }

            cmd = cmdBuild.ToString();
            arguments = i < str.Length ? str.Substring(i).Trim() : "";

            // A token of only quotes, such as "\"\"", yields an empty command and fails.
            return cmd.Length > 0;
        }

        private IInstallationActionResult UndoReturnCode(IInstallationEngine engine, UpdateOverallProgressDelegate progress, string cmd, string args)
        {
            using (var proc = new Process())
            {
                proc.StartInfo.FileName = cmd;
                // Shell execute lets the command be resolved by the shell, unlike the install path
                // which runs the unpacked file directly.
                proc.StartInfo.UseShellExecute = true; // We're elevating already, assume that we'll receive valid error codes through the underlying execution engine.
                proc.StartInfo.Arguments = args;

                try
                {
                    if (!proc.Start())
                    {
                        engine.Logger.WriteError($"Failed to start process for ExePackage '{ID}' during uninstallation.");
                        return new ActionFinishedNoValidation(MSIErrorCodes.Failure);
                    }

                    return WaitForProcExitReturnExitCode(engine, proc);
                }
                catch (Exception ex)
                {
                    engine.Logger.WriteError($"Failed to start process for ExePackage '{ID}'.");
                    engine.Logger.WriteError(ex.ToString());
                    return new ActionFinishedNoValidation(MSIErrorCodes.Failure);
                }
            }
        }

        protected IInstallationActionResult UndoBurn(IInstallationEngine engine, UpdateOverallProgressDelegate progress, string cmd, string args)
        {
            using (var proc = new Process())
            {
                proc.StartInfo.FileName = cmd;
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.Arguments = args;

                // Begin the Burn process.
                string connectionName = $"BurnPipe.{Guid.NewGuid().ToString("B")}";
                string secretKey = Guid.NewGuid().ToString("B");

                return RunPipe(engine, proc, connectionName, secretKey);
            }
        }

        /// <inheritdoc />
        public IInstallationActionResult Undo(InstallationContext context)
        {
            // Permanent packages are never uninstalled and always report Success.
            if (Permanent)
            {
                return new ActionFinishedNoValidation(MSIErrorCodes.Success);
            }

            // Ensure we have an uninstall command.
            if (String.IsNullOrWhiteSpace(UninstallCommand))
            {
                context.Engine.Logger.WriteError($"Failed to uninstall ExePackage {ID} due to an invalid uninstall command '{UninstallCommand}'.");
                return new ActionFinishedNoValidation(MSIErrorCodes.BadConfiguration);
            }

            // Parse the command into the command and arguments parts.
            if (!ParseUninstallString(out string cmd, out string args))
            {
                context.Engine.Logger.WriteError($"Failed to uninstall ExePackage {ID} due to an invalid uninstall command '{UninstallCommand}'.");
                return new ActionFinishedNoValidation(MSIErrorCodes.BadConfiguration);
            }

            // The executable can be directly executed.
            if (ExePackageProtocol.ReturnCode == Protocol)
            {
                return UndoReturnCode(context.Engine, context.ProgressDelegate, cmd, args);
            }
            else
            {
                // The uninstall command runs directly from its parsed path, not from an unpacked
                // copy.
                return UndoBurn(context.Engine, context.ProgressDelegate, cmd, args);
            }
        }
        
        /// <inheritdoc />
        public string[] GetDirectories()
        {
            return new string[0];
        }
        #endregion
    }
}
