/*
 * Links an elevated child process to its parent over two named pipes: it writes progress and log
 * packets to one and reads initialization and cancel packets from the other, named with a "_send"
 * suffix. Create connects both pipes, builds the engine through the supplied delegate and applies
 * the parent's Initialize packet before it wraps everything in a client. If any of this fails, it
 * disposes whatever it has built and returns null. The constructor subscribes to eight engine
 * events, and each handler forwards its event as a packet on the outbound stream. RunInstallation
 * runs the engine while a background task listens for a UserCancel packet that cancels the
 * engine's token.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.IO.Pipes;
using System.Security;
using System.Threading;

namespace SelmeTix.Installation
{
    /// <summary>
    /// Represents a client session for an elevated installation.
    /// </summary>
    public class ElevatedInstallationClient : IDisposable
    {
        /// <summary>
        /// The engine whose events are forwarded to the parent. ExitCode is also read from it.
        /// </summary>
        private IInstallationEngine m_engine;
        /// <summary>
        /// Outbound pipe. The parent reads progress, completion and log packets from it.
        /// </summary>
        private NamedPipeClientStream m_sendPipe;
        /// <summary>
        /// Every event handler writes through this stream and skips the write when it is null.
        /// </summary>
        private ElevatedInstallationPacketStream m_sendPktStream;

        /// <summary>
        /// Inbound pipe, connected to the parent's pipe named with the "_send" suffix.
        /// RunInstallation disposes it once the engine returns.
        /// </summary>
        private NamedPipeClientStream m_recvPipe;
        private ElevatedInstallationPacketStream m_recvPktStream;

        /// <summary>
        /// Gets the exit code.
        /// </summary>
        public MSIErrorCodes ExitCode => m_engine.ExitCode;

        /// <summary>
        /// Takes ownership of both pipes and packet streams from Create. It hooks the engine
        /// events, so packets flow to the parent from construction onward.
        /// </summary>
        private ElevatedInstallationClient(IInstallationEngine engine,
            NamedPipeClientStream recvPipe,
            ElevatedInstallationPacketStream recvPktStream,
            NamedPipeClientStream sendPipe,
            ElevatedInstallationPacketStream sendPktStream)
        {
            m_engine = engine;
            m_recvPipe = recvPipe;
            m_recvPktStream = recvPktStream;
            m_sendPipe = sendPipe;
            m_sendPktStream = sendPktStream;

            m_engine.BeginFeatureInstallationOperation += Engine_BeginFeatureInstallationOperation;
            m_engine.BeginFeatureRollback += Engine_BeginFeatureRollback;
            m_engine.EndFeatureInstallationOperation += Engine_EndFeatureInstallationOperation;
            m_engine.EndFeatureRollback += Engine_EndFeatureRollback;
            m_engine.InstallationOperationBegin += Engine_InstallationOperationBegin;
            m_engine.InstallationOperationCompleted += Engine_InstallationOperationCompleted;
            m_engine.UpdateFeatureProgress += Engine_UpdateFeatureProgress;
            m_engine.UpdateOverallProgress += Engine_UpdateOverallProgress;
        }

        private void Engine_UpdateOverallProgress(long currentProgress, long maxProgress)
        {
            if (m_sendPktStream != null)
            {
                m_sendPktStream.WriteUpdateOverallProgress(currentProgress, maxProgress);
            }
        }

        private void Engine_UpdateFeatureProgress(string id, string displayName, long currentProgress, long maxProgress)
        {
            if (m_sendPktStream != null)
            {
                m_sendPktStream.WriteUpdateFeatureProgress(id, displayName, currentProgress, maxProgress);
            }
        }

        /// <summary>
        /// Only the completion state crosses the pipe. The installation type is dropped.
        /// </summary>
        private void Engine_InstallationOperationCompleted(InstallationType installationType, MSIErrorCodes completionState)
        {
            if (m_sendPktStream != null)
            {
                m_sendPktStream.WriteInstallationOperationComplete(completionState);
            }
        }

        /// <summary>
        /// Only the maximum progress is sent. The installation type is not.
        /// </summary>
        private void Engine_InstallationOperationBegin(InstallationType installationType, long maxProgress)
        {
            if (m_sendPktStream != null)
            {
                m_sendPktStream.WriteInstallationOperationBegin(maxProgress);
            }
        }

        private void Engine_EndFeatureRollback(string id, string displayName)
        {
            if (m_sendPktStream != null)
            {
                m_sendPktStream.WriteEndFeatureFeatureRollback(id, displayName);
            }
        }

        private void Engine_EndFeatureInstallationOperation(string id, string displayName)
        {
            if (m_sendPktStream != null)
            {
                m_sendPktStream.WriteEndFeatureInstallationOperation(id, displayName);
            }
        }

        private void Engine_BeginFeatureRollback(string id, string displayName, long currentProgress, long maxProgress)
        {
            if (m_sendPktStream != null)
            {
                m_sendPktStream.WriteBeginFeatureRollback(id, displayName, currentProgress, maxProgress);
            }
        }

        private void Engine_BeginFeatureInstallationOperation(string id, string displayName, long currentProgress, long maxProgress)
        {
            if (m_sendPktStream != null)
            {
                m_sendPktStream.WriteBeginFeatureInstallationOperation(id, displayName, currentProgress, maxProgress);
            }
        }

        /// <summary>
        /// Creates an installation client to be used by an elevated child process for isntallation.
        /// </summary>
        /// <param name="pipeName">Name of the pipe to connect to.</param>
        /// <param name="errCode">Used to return an error code.</param>
        /// <returns>Installation client or null if invalid arguments.</returns>
        public static ElevatedInstallationClient Create(string pipeName, ref MSIErrorCodes errCode, ElevatedCreateEngine createEngine)
        {
            if (createEngine == null) { throw new ArgumentNullException(nameof(createEngine)); }

            // The child writes to the pipe named pipeName and reads from pipeName + "_send", so
            // the parent must serve both names.
            var pipeClient = new NamedPipeClientStream(".", pipeName, PipeDirection.Out, PipeOptions.Asynchronous);
            var recvPipeClient = new NamedPipeClientStream(".", pipeName + "_send", PipeDirection.In, PipeOptions.Asynchronous);

            ElevatedInstallationPacketStream pktStream = null;
            ElevatedInstallationPacketStream recvPktStream = null;

            ElevatedPacketStreamLogger engineLogger = null;
            bool engineCreateFailed = false;

            try
            {
                // Try to connect to both pipes
                if (!Task.WaitAll(new Task[] {
                    pipeClient.ConnectAsync(1000),
                    recvPipeClient.ConnectAsync(1000)
                }, 1000) || !pipeClient.IsConnected || !recvPipeClient.IsConnected)
                {
                    // Task.WaitAll gives both ConnectAsync calls a shared one-second limit. If
                    // either pipe is still unconnected when it returns, the result is Failure.
                    errCode = MSIErrorCodes.Failure;
                    pipeClient.Dispose();
                    return null;
                }

                pktStream = new ElevatedInstallationPacketStream(pipeClient);
                recvPktStream = new ElevatedInstallationPacketStream(recvPipeClient);
                // Log lines from here on travel to the parent as packets on the outbound stream,
                // including those the engine writes through this logger.
                engineLogger = new ElevatedPacketStreamLogger(pktStream);

                engineLogger.WriteInfo("Child process connected to pipe, creating installation engine...");

                // Attempt to create engine.
                IInstallationEngine engine;
                // The delegate sets errCode itself on failure. engineCreateFailed keeps the catch
                // block from replacing that code with Failure.
                if(!createEngine(engineLogger, ref errCode, out engine))
                {
                    engineCreateFailed = true;
                    throw new Exception("Failed to create engine.");
                }
                
                engineLogger.WriteInfo("Installation engine created, waiting for initialization packet...");

                // Read initialization packet
                var reply = recvPktStream.ReadPacket();
                // The first packet on the inbound pipe must be Initialize. A null packet or any
                // other ID throws, and the catch block turns that into a null return with Failure.
                if(reply != null && reply.PacketID == ElevatedInstallationPacketID.Initialize)
                {
                    var init = (ElevatedInstallationPacketStream.PacketInitialize)reply;
                    engine.InstallationLevel = init.InstallationLevel;
                    engine.InstallationType = init.InstallationType;

                    foreach(var itr in init.Variables)
                    {
                        IInstallationVariable variable;
                        // Merge rule for parent variables: an existing writable variable takes the
                        // parent's value, and an existing read-only one keeps its own. An unknown
                        // ID is added. For example, a read-only variable "X" keeps its engine
                        // value even if the parent sends X = 5.
                        if(engine.TryGetVariable(itr.ID, out variable))
                        {
                            if (!variable.IsReadOnly)
                            {
                                engineLogger.WriteInfo($"Overwriting variable from server: {itr.ID} = {itr.Value}");
                                variable.Value = itr.Value;
                            }
                            else
                            {
                                engineLogger.WriteInfo($"Skipping variable from server {itr.ID} because it's readonly.");
                            }
                        }
                        else
                        {
                            engineLogger.WriteInfo($"Adding variable from server: {itr.ID} = {itr.Value}");
                            // This will add it as a write-once variable.
                            engine.AddVariable(itr);
                        }
                    }

                    engineLogger.WriteInfo("Installation engine initialized.");
                }
                else
                {
                    engineLogger.WriteError("Failed to initialize installation engine.");
                    throw new InvalidOperationException("Expected an initialization packet and instead received a packet with ID " + reply?.PacketID);
                }

                // The receive pipe and stream come before the send pair, matching the
                // constructor's parameter order.
                return new ElevatedInstallationClient(engine, recvPipeClient, recvPktStream, pipeClient, pktStream);
            }
            catch(Exception e)
            {
                // On any failure, errCode is set to Failure unless engine creation already set
                // it, every stream created so far is disposed, and the method returns null.
                var err = e.ToString();
                if (engineLogger != null)
                {
                    engineLogger.WriteError(err);
                }
                
                if (!engineCreateFailed)
                {
                    errCode = MSIErrorCodes.Failure;
                }
                // The logger writes through pktStream, so it is disposed before that stream.
                if(engineLogger != null && engineLogger is IDisposable)
                {
                    ((IDisposable)engineLogger).Dispose();
                }

                if(pktStream != null)
                {
                    pktStream.Dispose();
                }

                if(recvPktStream != null)
                {
                    recvPktStream.Dispose();
                }
                
                // Each pipe is disposed in its own try, so a throw from the first does not keep
                // the second open.
                try { pipeClient.Dispose(); } catch (Exception) { }
                try { recvPipeClient.Dispose(); } catch (Exception) { }
            }
            // Only the catch path reaches this line, because the successful path returns inside
            // the try.
            return null;
        }
        
        /// <summary>
        /// Runs the installation.
        /// </summary>
        public MSIErrorCodes RunInstallation()
        {
            // Its token goes to the engine. The listener task cancels it when the parent sends
            // UserCancel. The finally block disposes it after the engine has returned.
            CancellationTokenSource userCancelSrc = new CancellationTokenSource();

            try
            {
                // This source only stops the listener. It is cancelled once the engine finishes.
                using (CancellationTokenSource cancelSrc = new CancellationTokenSource())
                {
                    m_engine.Logger.WriteInfo("Running installation.");

                    var cancelToken = cancelSrc.Token;

                    // This tasks listens for packets send over the pipe indicating that
                    // the user cancelled the operation.
                    var listenTask = Task.Run(async () => {
                        try
                        {
                            ElevatedInstallationPacketStream.PacketBase pkt = null;
                            do
                            {
                                // The read observes cancelToken. The loop ends on a null packet, a
                                // UserCancel packet or cancellation, whichever comes first.
                                pkt = await m_recvPktStream
                                    .ReadPacketAsync(cancelToken)
                                    .ConfigureAwait(false);
                                if(pkt != null &&
                                pkt.PacketID == ElevatedInstallationPacketID.UserCancel)
                                {
                                    // Only the first UserCancel matters, because the loop
                                    // condition exits right after it.
                                    userCancelSrc.Cancel();
                                }
                            } while (pkt != null &&
                                pkt.PacketID != ElevatedInstallationPacketID.UserCancel &&
                                !cancelToken.IsCancellationRequested);
                        }
                        catch (Exception) { }
                        // Any exception from the read, including a cancellation, is swallowed
                        // here. This lets listenTask.Wait below return normally instead of
                        // throwing.
                        return;
                    }, cancelToken);
                    
                    // Runs the main installation code.
                    var ret = m_engine.RunInstallation(userCancelSrc.Token);
                    
                    // Kill listening tasks.
                    cancelSrc.Cancel();
                    // The inbound pipe is closed after cancelling the listener. Any exception this
                    // raises in a pending read is absorbed by the listener's catch.
                    m_recvPipe.Dispose();

                    // Wait for the listening task to quit before continuing back to main.
                    listenTask.Wait();

                    // Return the installation routine result
                    return ret;
                }
            }
            finally
            {
                if(userCancelSrc != null)
                {
                    userCancelSrc.Dispose();
                }
            }
        }
        
        /// <summary>
        /// Each packet stream is disposed in its own try, so the engine is still disposed if one of
        /// them throws. The engine is disposed only if it implements IDisposable.
        /// </summary>
        public void Dispose()
        {
            try
            {
                m_sendPktStream.Dispose();
            }
            catch (Exception) { }
            try
            {
                m_recvPktStream.Dispose();
            }
            catch (Exception) { }
            if (m_engine is IDisposable)
            {
                ((IDisposable)m_engine).Dispose();
            }
        }
    }
}
