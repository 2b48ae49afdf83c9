/*
 * Runs an installation in a child process started with the runas verb, and mirrors the child's
 * progress back to this process. RunInstallation creates two single-instance named pipes before it
 * launches the child. It then waits until the child connects to both pipes or exits. After
 * connecting, it sends an initialize packet on the outgoing pipe, plus one cancel packet if the
 * token is cancelled. A background task reads packets from the incoming pipe and hands each to
 * ProcessPacket, which raises the matching event or writes the child's log text through the engine
 * logger. m_completionState is written from both threads and is returned once the child has exited
 * and the reader has finished.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SelmeTix.Installation
{
	/// <summary>
	/// Subscribers are called only from the background reader task inside RunInstallation. They are
	/// not called on the thread that invoked RunInstallation.
	/// </summary>
	public class ElevatedInstallationServer : IInstallationEngineEvents
	{
		/// <summary>
		/// For a pipe name P, the server reads on P and writes on P + "_send".
		/// </summary>
		public const string SendPipeSuffix = "_send";
		private String m_path;
		private IInstallationEngine m_engine;
		private String m_pipeName;
		private String m_arguments;
		/// <summary>
		/// Value that RunInstallation returns. It is reset to Success on each call, then set by a
		/// launch failure, by a cancel, by an InstallationOperationComplete packet on the reader
		/// task, and finally by the child's exit code.
		/// </summary>
		private MSIErrorCodes m_completionState;
		/// <summary>
		/// Backing delegates for the events below. Each is invoked only through its matching On*
		/// method, which skips null and swallows listener exceptions.
		/// </summary>
		private UpdateActionBlockProgressDelegate m_eventBeginFeatureInstallationOperation;
		private EndActionBlockProgDelegate m_eventEndFeatureInstallationOperation;
		private UpdateActionBlockProgressDelegate m_eventBeginFeatureRollback;
		private EndActionBlockProgDelegate m_eventEndFeatureRollback;
		private UpdateActionBlockProgressDelegate m_eventUpdateFeatureProgress;
		private UpdateOverallProgressDelegate m_eventUpdateOverallProgress;
		private InstallationOperationCompletedDelegate m_eventInstallationOperationCompleted;
		private InstallationOperationBeginDelegate m_eventInstallationOperationBegin;
		private UpdateActionBlockProgressDelegate m_eventBeginDependencyInstallationOperation;
		private EndActionBlockProgDelegate m_eventEndDependencyInstallationOperation;
		private UpdateActionBlockProgressDelegate m_eventBeginDependencyRollback;
		private EndActionBlockProgDelegate m_eventEndDependencyRollback;
		private UpdateActionBlockProgressDelegate m_eventUpdateDependencyProgress;

		public event UpdateActionBlockProgressDelegate BeginFeatureInstallationOperation
		{
			add { m_eventBeginFeatureInstallationOperation += value; }
			remove { m_eventBeginFeatureInstallationOperation -= value; }
		}

		public event EndActionBlockProgDelegate EndFeatureInstallationOperation
		{
			add { m_eventEndFeatureInstallationOperation += value; }
			remove { m_eventEndFeatureInstallationOperation -= value; }
		}

		public event UpdateActionBlockProgressDelegate BeginFeatureRollback
		{
			add { m_eventBeginFeatureRollback += value; }
			remove { m_eventBeginFeatureRollback -= value; }
		}

		public event EndActionBlockProgDelegate EndFeatureRollback
		{
			add { m_eventEndFeatureRollback += value; }
			remove { m_eventEndFeatureRollback -= value; }
		}

		public event UpdateActionBlockProgressDelegate UpdateFeatureProgress
		{
			add { m_eventUpdateFeatureProgress += value; }
			remove { m_eventUpdateFeatureProgress -= value; }
		}

		public event UpdateOverallProgressDelegate UpdateOverallProgress
		{
			add { m_eventUpdateOverallProgress += value; }
			remove { m_eventUpdateOverallProgress -= value; }
		}

		public event InstallationOperationCompletedDelegate InstallationOperationCompleted
		{
			add { m_eventInstallationOperationCompleted += value; }
			remove { m_eventInstallationOperationCompleted -= value; }
		}

		public event InstallationOperationBeginDelegate InstallationOperationBegin
		{
			add { m_eventInstallationOperationBegin += value; }
			remove { m_eventInstallationOperationBegin -= value; }
		}

		public event UpdateActionBlockProgressDelegate BeginDependencyInstallationOperation
		{
			add { m_eventBeginDependencyInstallationOperation += value; }
			remove { m_eventBeginDependencyInstallationOperation -= value; }
		}

		public event EndActionBlockProgDelegate EndDependencyInstallationOperation
		{
			add { m_eventEndDependencyInstallationOperation += value; }
			remove { m_eventEndDependencyInstallationOperation -= value; }
		}

		public event UpdateActionBlockProgressDelegate BeginDependencyRollback
		{
			add { m_eventBeginDependencyRollback += value; }
			remove { m_eventBeginDependencyRollback -= value; }
		}

		public event EndActionBlockProgDelegate EndDependencyRollback
		{
			add { m_eventEndDependencyRollback += value; }
			remove { m_eventEndDependencyRollback -= value; }
		}

		public event UpdateActionBlockProgressDelegate UpdateDependencyProgress
		{
			add { m_eventUpdateDependencyProgress += value; }
			remove { m_eventUpdateDependencyProgress -= value; }
		}

		/// <summary>
		/// Scratch buffer for splitting LogMessage packets into lines. It is used only by
		/// ProcessPacket on the reader task and is left empty after each packet.
		/// </summary>
		private StringBuilder m_lineBldr = new StringBuilder();

		/// <summary>
		/// Only stores its arguments; nothing is opened or started until RunInstallation runs.
		/// </summary>
		public ElevatedInstallationServer(String path, IInstallationEngine engine, String pipeName, String arguments)
		{
			m_path = path;
			m_engine = engine;
			m_pipeName = pipeName;
			m_arguments = arguments;
		}

		/// <summary>
		/// Blocks until the child exits, fails to start, or exits before connecting. Before the
		/// connection, cancel is looked at only after the child has exited, to pick UserExit over
		/// Failure. After the connection, it is polled every 250 ms.
		/// </summary>
		public MSIErrorCodes RunInstallation(CancellationToken cancel)
		{
			m_completionState = MSIErrorCodes.Success;

			m_engine.Logger.WriteInfo(String.Format("Creating named pipe {0} for elevated sub-process chaining.", m_pipeName));
			// Both pipes allow one server instance and are asynchronous, so their connection waits
			// can be polled with a timeout below.
			using (var srvrRecv = new System.IO.Pipes.NamedPipeServerStream(
				m_pipeName,
				System.IO.Pipes.PipeDirection.In,
				1,
				System.IO.Pipes.PipeTransmissionMode.Byte,
				System.IO.Pipes.PipeOptions.Asynchronous))
			{
				using (var srvrSend = new System.IO.Pipes.NamedPipeServerStream(
					m_pipeName + SendPipeSuffix,
					System.IO.Pipes.PipeDirection.Out,
					1,
					System.IO.Pipes.PipeTransmissionMode.Byte,
					System.IO.Pipes.PipeOptions.Asynchronous))
				{
					m_engine.Logger.WriteInfo("Pipes created, waiting for incoming connection.");
					// The connection waits start before the child is launched, so a child that
					// connects at once finds a listening server.
					Task[] tsks = new Task[] {
						srvrRecv.WaitForConnectionAsync(),
						srvrSend.WaitForConnectionAsync(),
					};

					using (var proc = new Process())
					{
						proc.StartInfo.FileName = m_path;
						// The runas verb takes effect only through the shell, so UseShellExecute
						// must stay true.
						proc.StartInfo.UseShellExecute = true;
						proc.StartInfo.Arguments = m_arguments;
						proc.StartInfo.Verb = "runas";

						m_engine.Logger.WriteInfo("Launching elevated sub-process...");
						try
						{
							// Start returning false and any exception from Start both end the call
							// with Failure. Leaving through return disposes the pipes.
							if (!proc.Start())
							{
								m_engine.Logger.WriteError("Failed to start elevated sub-process.");
								m_completionState = MSIErrorCodes.Failure;
								return MSIErrorCodes.Failure;
							}
						}
						catch (Exception ex)
						{
							m_engine.Logger.WriteError("Failed to start elevated sub-process.");
							m_engine.Logger.WriteError(ex.ToString());
							m_completionState = MSIErrorCodes.Failure;
							return MSIErrorCodes.Failure;
						}

						m_engine.Logger.WriteInfo("Elevated sub-process started, waiting for connection.");
						// Polls in 100 ms steps. Task.WaitAll returns true once both pipes are
						// connected, and the loop also stops if the child exits first.
						do
						{
						}
						while (!proc.HasExited && !Task.WaitAll(tsks, 100));

						// This is checked after the loop, so a child that connected and then
						// exited at once still takes this early-exit path.
						if (proc.HasExited)
						{
							m_engine.Logger.WriteInfo(String.Format("Elevated sub-process exited with code {0} before establishing a connection.", proc.ExitCode));
							m_completionState = (cancel.IsCancellationRequested ? MSIErrorCodes.UserExit : MSIErrorCodes.Failure);
							return m_completionState;
						}

						m_engine.Logger.WriteInfo("Connection accepted, initializing connection.");
						using (var pktStrmRecv = new ElevatedInstallationPacketStream(srvrRecv))
						{
							using (var pktStrmSend = new ElevatedInstallationPacketStream(srvrSend))
							{
								// Reader task. Any exception, including one thrown by
								// ProcessPacket for an unknown packet, is logged and ends the loop
								// for good, because the catch sits outside the do-while.
								using (var tsk = Task.Run(async () =>
								{
									try
									{
										// Listen for packets until the pipe closes.
										do
										{
											// ConfigureAwait(false) keeps the continuations on the
											// thread pool, since the calling thread stays blocked
											// in Sleep and Wait below.
											var pkt = await pktStrmRecv.ReadPacketAsync().ConfigureAwait(false);
											if (pkt == null)
											{
												// An empty packet will be send just before disposing.
												// Stop listening.
												m_engine.Logger.WriteInfo("Elevated Server: An empty packet was received, killing packet stream.");
												break;
											}

											// Process the incoming packet.
											ProcessPacket(pkt, pktStrmRecv);
										}
										while (srvrRecv.IsConnected);
									}
									catch (Exception ex)
									{
										m_engine.Logger.WriteError(ex.ToString());
									}

									m_engine.Logger.WriteInfo("Elevated Server: Packet stream closing...");
								}))
								{
									// The first packet on the outgoing pipe; it is always written
									// before any cancel packet.
									pktStrmSend.WriteInitialize(m_engine);

									bool userCancelSent = false;
									// The cancel packet is written at most once. The UserExit set
									// here lasts only until the exit code replaces it below.
									while (!proc.HasExited)
									{
										if (cancel.IsCancellationRequested && !userCancelSent)
										{
											pktStrmSend.WriteUserCancel();
											m_completionState = MSIErrorCodes.UserExit;
											userCancelSent = true;
										}

										System.Threading.Thread.Sleep(250);
									}

									// The raw exit code is cast to MSIErrorCodes and overrides any
									// completion code received by packet before this point. The
									// log shows both the enum name and the raw number.
									m_completionState = (MSIErrorCodes) proc.ExitCode;
									m_engine.Logger.Write(
										InstallationUtil.IsErrorCodeSuccess(m_completionState) ? LogMessageType.Info : LogMessageType.Error,
										String.Format("Elevated child process exited with exit code '{0} ({1})'.", m_completionState, proc.ExitCode));

									m_engine.Logger.WriteInfo("Elevated Server: Waiting for elevated process packet stream to close...");
									// Lets the reader drain the remaining packets, so late
									// progress and log lines arrive before returning. A completion
									// packet read in this time still writes m_completionState.
									// Task.Dispose also needs a finished task.
									tsk.Wait();
								}
							}
						}

						m_engine.Logger.WriteInfo("Elevated Server: Elevated process packet stream has closed.");
					}
				}
			}

			m_engine.Logger.WriteInfo(String.Format("Elevated installation server returning completion state '{0}'.", m_completionState));
			return m_completionState;
		}

		/// <summary>
		/// Casts the packet to the class expected for its PacketID and forwards its fields. A class
		/// that does not match the ID throws InvalidCastException, and an unknown ID throws
		/// InvalidOperationException; either one ends the reader loop.
		/// </summary>
		private void ProcessPacket(ElevatedInstallationPacketStream.PacketBase packet, ElevatedInstallationPacketStream pktStrm)
		{
			switch (packet.PacketID)
			{
				case ElevatedInstallationPacketID.BeginFeatureInstallationOperation:
					{
						var pkt = (ElevatedInstallationPacketStream.PacketUpdateProgress) packet;
						OnBeginFeatureInstallationOperation(pkt.ID, pkt.DisplayName, pkt.CurrentProgress, pkt.MaxProgress);
						return;
					}
				case ElevatedInstallationPacketID.BeginFeatureRollback:
					{
						var pkt = (ElevatedInstallationPacketStream.PacketUpdateProgress) packet;
						OnBeginFeatureRollback(pkt.ID, pkt.DisplayName, pkt.CurrentProgress, pkt.MaxProgress);
						return;
					}
				case ElevatedInstallationPacketID.EndFeatureInstallationOperation:
					{
						var pkt = (ElevatedInstallationPacketStream.PacketEndActionBlockOperation) packet;
						OnEndFeatureInstallationOperation(pkt.ID, pkt.DisplayName);
						return;
					}
				case ElevatedInstallationPacketID.EndFeatureRollback:
					{
						var pkt = (ElevatedInstallationPacketStream.PacketEndActionBlockOperation) packet;
						OnEndFeatureRollback(pkt.ID, pkt.DisplayName);
						return;
					}
				case ElevatedInstallationPacketID.InstallationOperationBegin:
					{
						var pkt = (ElevatedInstallationPacketStream.PacketInstallationOperationBegin)packet;
						OnInstallationOperationBegin(pkt.MaxProgress);
						return;
					}
				case ElevatedInstallationPacketID.InstallationOperationComplete:
					{
						var pkt = (ElevatedInstallationPacketStream.PacketInstallationOperationComplete) packet;
						// Stored before the event is raised, so listeners see the same code the
						// method would return unless the exit code later replaces it.
						m_completionState = pkt.ExitCode;
						OnInstallationOperationCompleted(m_completionState);
						return;
					}
				case ElevatedInstallationPacketID.UpdateFeatureProgress:
					{
						var pkt = (ElevatedInstallationPacketStream.PacketUpdateProgress) packet;
						OnUpdateFeatureProgress(pkt.ID, pkt.DisplayName, pkt.CurrentProgress, pkt.MaxProgress);
						return;
					}
				case ElevatedInstallationPacketID.UpdateOverallProgress:
					{
						var pkt = (ElevatedInstallationPacketStream.PacketUpdateOverallProgress) packet;
						OnUpdateOverallProgress(pkt.CurrentProgress, pkt.MaxProgress);
						return;
					}
				case ElevatedInstallationPacketID.LogMessage:
					{
						var msg = (ElevatedInstallationPacketStream.PacketLogMessage) packet;
						// Splits the text on '\n' and logs each line with the "[Elevated Child] "
						// prefix and the sender's message type. A '\r' just before the '\n' has
						// already been appended, so shortening the builder by one drops it. For
						// example, "a\r\nb" logs "[Elevated Child] a" and then "[Elevated Child]
						// b".
						m_lineBldr.Length = 0;
						m_lineBldr.Append("[Elevated Child] ");
						for (int i = 0; i < msg.Message.Length; ++i)
						{
							if (msg.Message[i] == '\n')
							{
								if (i > 0 && msg.Message[i - 1] == '\r')
								{
									--m_lineBldr.Length;
								}

								// Flush the message.
								m_engine.Logger.Write(msg.MessageType, m_lineBldr.ToString());
								m_lineBldr.Length = 0;
								m_lineBldr.Append("[Elevated Child] ");
							}
							else
							{
								m_lineBldr.Append(msg.Message[i]);
							}
						}

						// Writes any trailing text that had no final newline. For "a\n" nothing is
						// left, so no prefix-only line is written. An empty line between two
						// newlines is still written as the bare prefix.
						if (m_lineBldr.Length > "[Elevated Child] ".Length)
						{
							m_engine.Logger.Write(msg.MessageType, m_lineBldr.ToString());
						}

						m_lineBldr.Length = 0;
						return;
					}
				case ElevatedInstallationPacketID.BeginDependencyInstallationOperation:
					{
						var pkt = (ElevatedInstallationPacketStream.PacketUpdateProgress) packet;
						OnBeginDependencyInstallationOperation(pkt.ID, pkt.DisplayName, pkt.CurrentProgress, pkt.MaxProgress);
						return;
					}
				case ElevatedInstallationPacketID.BeginDependencyRollback:
					{
						var pkt = (ElevatedInstallationPacketStream.PacketUpdateProgress) packet;
						OnBeginDependencyRollback(pkt.ID, pkt.DisplayName, pkt.CurrentProgress, pkt.MaxProgress);
						return;
					}
				case ElevatedInstallationPacketID.EndDependencyInstallationOperation:
					{
						var pkt = (ElevatedInstallationPacketStream.PacketEndActionBlockOperation) packet;
						OnEndDependencyInstallationOperation(pkt.ID, pkt.DisplayName);
						return;
					}
				case ElevatedInstallationPacketID.EndDependencyRollback:
					{
						var pkt = (ElevatedInstallationPacketStream.PacketEndActionBlockOperation) packet;
						OnEndDependencyRollback(pkt.ID, pkt.DisplayName);
						return;
					}
				case ElevatedInstallationPacketID.UpdateDependencyProgress:
					{
						var pkt = (ElevatedInstallationPacketStream.PacketUpdateProgress) packet;
						OnUpdateDependencyProgress(pkt.ID, pkt.DisplayName, pkt.CurrentProgress, pkt.MaxProgress);
						return;
					}
			}

			throw new InvalidOperationException("Unsupported packedt: " + packet.PacketID);
		}

		/// <summary>
		/// Each On* method calls its delegate only when it has subscribers and swallows listener
		/// exceptions, so a throwing handler cannot end the reader loop. As with any multicast
		/// delegate, handlers after the one that throws are skipped.
		/// </summary>
		private void OnBeginFeatureInstallationOperation(String id, String displayName, Int64 currentProgress, Int64 maxProgress)
		{
			if (m_eventBeginFeatureInstallationOperation != null)
			{
				try
				{
					m_eventBeginFeatureInstallationOperation(id, displayName, currentProgress, maxProgress);
				}
				catch (Exception)
				{
				}
			}
		}

		private void OnEndFeatureInstallationOperation(String id, String displayName)
		{
			if (m_eventEndFeatureInstallationOperation != null)
			{
				try
				{
					m_eventEndFeatureInstallationOperation(id, displayName);
				}
				catch (Exception)
				{
				}
			}
		}

		private void OnBeginFeatureRollback(String id, String displayName, Int64 currentProgress, Int64 maxProgress)
		{
			if (m_eventBeginFeatureRollback != null)
			{
				try
				{
					m_eventBeginFeatureRollback(id, displayName, currentProgress, maxProgress);
				}
				catch (Exception)
				{
				}
			}
		}

		private void OnEndFeatureRollback(String id, String displayName)
		{
			if (m_eventEndFeatureRollback != null)
			{
				try
				{
					m_eventEndFeatureRollback(id, displayName);
				}
				catch (Exception)
				{
				}
			}
		}

		private void OnUpdateFeatureProgress(String id, String displayName, Int64 currentProgress, Int64 maxProgress)
		{
			if (m_eventUpdateFeatureProgress != null)
			{
				try
				{
					m_eventUpdateFeatureProgress(id, displayName, currentProgress, maxProgress);
				}
				catch (Exception)
				{
				}
			}
		}

		private void OnUpdateOverallProgress(Int64 currentProgress, Int64 maxProgress)
		{
			if (m_eventUpdateOverallProgress != null)
			{
				try
				{
					m_eventUpdateOverallProgress(currentProgress, maxProgress);
				}
				catch (Exception)
				{
				}
			}
		}

		private void OnInstallationOperationCompleted(MSIErrorCodes completionState)
		{
			if (m_eventInstallationOperationCompleted != null)
			{
				try
				{
					// The installation type comes from the local engine, not from the packet.
					m_eventInstallationOperationCompleted(m_engine.InstallationType, completionState);
				}
				catch (Exception)
				{
				}
			}
		}

		private void OnInstallationOperationBegin(Int64 maxProgress)
		{
			if (m_eventInstallationOperationBegin != null)
			{
				try
				{
					m_eventInstallationOperationBegin(m_engine.InstallationType, maxProgress);
				}
				catch (Exception)
				{
				}
			}
		}

		private void OnBeginDependencyInstallationOperation(String id, String displayName, Int64 currentProgress, Int64 maxProgress)
		{
			if (m_eventBeginDependencyInstallationOperation != null)
			{
				try
				{
					m_eventBeginDependencyInstallationOperation(id, displayName, currentProgress, maxProgress);
				}
				catch (Exception)
				{
				}
			}
		}

		private void OnEndDependencyInstallationOperation(String id, String displayName)
		{
			if (m_eventEndDependencyInstallationOperation != null)
			{
				try
				{
					m_eventEndDependencyInstallationOperation(id, displayName);
				}
				catch (Exception)
				{
				}
			}
		}

		private void OnBeginDependencyRollback(String id, String displayName, Int64 currentProgress, Int64 maxProgress)
		{
			if (m_eventBeginDependencyRollback != null)
			{
				try
				{
					m_eventBeginDependencyRollback(id, displayName, currentProgress, maxProgress);
				}
				catch (Exception)
				{
				}
			}
		}

		private void OnEndDependencyRollback(String id, String displayName)
		{
			if (m_eventEndDependencyRollback != null)
			{
				try
				{
					m_eventEndDependencyRollback(id, displayName);
				}
				catch (Exception)
				{
				}
			}
		}

		private void OnUpdateDependencyProgress(String id, String displayName, Int64 currentProgress, Int64 maxProgress)
		{
			if (m_eventUpdateDependencyProgress != null)
			{
				try
				{
					m_eventUpdateDependencyProgress(id, displayName, currentProgress, maxProgress);
				}
				catch (Exception)
				{
				}
			}
		}
	}
}
