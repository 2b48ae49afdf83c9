/*
 * Copies one file out of the engine's file table into a component's directory, and deletes it
 * again on undo. Each path is built by TryCombineInDirectory from the component's directory
 * variable and the table entry's file name, and names that resolve outside that directory are
 * rejected. Execute streams the entry's bytes into a new file and reports progress as it goes. On
 * success it returns a ValidateFileAction that keeps the written file open, so its SHA-256 can
 * later be compared with the hash in the table. The same resolved path is also exposed as a
 * read-only installation variable.
 */
using System;
using System.IO;

namespace SelmeTix.Installation.Actions {
	public class ExtractFileAction : IInstallationAction, IInstallationEngineVariable, IInstallationVariable, IReadOnlyInstallationVariable {
		/// <summary>
		/// Gets the Component Info this file is installed to.
		/// </summary>
		public IComponentInfo ComponentInfo { get; private set; }
		/// <summary>
		/// Gets the unique ID of this action.
		/// </summary>
		public string ID { get; private set; }
		/// <summary>
		/// Gets the file table hash code for this action.
		/// </summary>
		public int FileTableHashCode { get; private set; }
		/// <inheritdoc/>
		public ushort ActionID => (ushort)SharedActions.ExtractFile;
		/// <inheritdoc/>
		public bool RequiresElevation => false;
		/// <inheritdoc/>
		public bool FlushValidators => false;
		/// <inheritdoc/>
		public IInstallationEngine Engine { get; private set; }

		/// <summary>
		/// As an installation variable, the ID is the action's ID and the value is the resolved
		/// target path, which is computed again on each read.
		/// </summary>
		string IInstallationVariable.ID => ID;
		string IInstallationVariable.Value {
			get => PropertyGetFilePath();
			set {
				// The variable is read-only, so assigning a value always throws.
				throw new NotSupportedException();
			}
		}
		bool IInstallationVariable.IsReadOnly => true;

		string IReadOnlyInstallationVariable.ID => ID;
		string IReadOnlyInstallationVariable.Value => PropertyGetFilePath();
		
		public ExtractFileAction(IInstallationEngine engine, string id, int fileTableHashCode, IComponentInfo component) {
			ID = id;
			FileTableHashCode = fileTableHashCode;
			ComponentInfo = component;
			Engine = engine;
		}

		/// <summary>
		/// Resolves the target path for the variable getters. Execute and Undo log and return error
		/// codes, but this throws InvalidDataException when the directory variable, the file table
		/// entry or the containment check fails.
		/// </summary>
		private string PropertyGetFilePath() {
			if (!Engine.TryGetProcessedVariableValue(ComponentInfo.Directory, out string directory))
				throw new InvalidDataException($"Failed to retrieve path for directory '{ComponentInfo.Directory}' for component '{ComponentInfo.Guid.ToString()}'.");

			if (!Engine.FileTable.TryGetEntryByName(FileTableHashCode, out FileTableEntry entry))
				throw new InvalidDataException($"Failed to retrieve file table entry for File '{ID}' with file table hash code {FileTableHashCode}.");

			if (!TryCombineInDirectory(directory, entry.FileName, out string path))
				throw new InvalidDataException($"File name '{entry.FileName}' for File '{ID}' resolves to a path outside of directory '{directory}'.");

			return path;
		}

		/// <summary>
		/// Combines the two parts, then checks that the full path starts with the full directory
		/// path, compared case-insensitively. For example, directory C:\App with name sub\a.dat
		/// gives C:\App\sub\a.dat, which starts with C:\App\ and passes, while name ..\a.dat
		/// resolves to C:\a.dat and fails. A rooted file name replaces the directory in
		/// Path.Combine, so it passes only if it still lies under that directory.
		/// </summary>
		private static bool TryCombineInDirectory(string directory, string fileName, out string path) {
			path = Path.Combine(directory, fileName);
			// An empty or null directory is treated as the current working directory.
			string basePath = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory);
			// Adds a trailing separator so that a sibling such as C:\AppData does not count as
			// being inside C:\App.
			if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) && !basePath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
				basePath += Path.DirectorySeparatorChar;
			return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Result returned by a successful Execute; it owns the open output stream and disposes it.
		/// </summary>
		private class ValidateFileAction : ActionFinishedWithValidation {
			private FileStream m_file;
			private SHA256Hash m_hash;
			private string m_path;

			/// <summary>
			/// A null stream marks the result as TransformFailure from the start.
			/// </summary>
			public ValidateFileAction(FileStream file, SHA256Hash hash, string filePath) : base(file != null ? MSIErrorCodes.Success : MSIErrorCodes.TransformFailure) {
				m_file = file;
				m_hash = hash;
				m_validationDelegate = ValidateFile;
				m_path = filePath;
			}

			protected override void Dispose(bool disposing) {
				if (disposing) {
					m_file.Dispose();
				}

				base.Dispose(disposing);
			}

			private MSIErrorCodes ValidateFile(IInstallationEngine engine) {
				// After copying, the stream sits at its end, so it is rewound before hashing what
				// was actually written.
				m_file.Seek(0, SeekOrigin.Begin);

				var hash = SHA256Hash.Create(m_file);
				if (!hash.Equals(m_hash)) {
					engine.Logger.WriteError($"Validating sha256 for file '{m_path}' failed. The expected hash is {m_hash.ToString()} but the installed hash was {hash.ToString()}.");
					return MSIErrorCodes.TransformFailure;
				}

				return MSIErrorCodes.Success;
			}
		}
		/// <inheritdoc/>
		public IInstallationActionResult Execute(InstallationContext context) {
			// Stays null on every early return, so only the final return hands an open stream to
			// ValidateFileAction.
			FileStream file = null;
			string path = null;
			SHA256Hash hash;

			try {
				if (!context.Engine.TryGetProcessedVariableValue(ComponentInfo.Directory, out string directory)) {
					context.Engine.Logger.WriteError($"Failed to retrieve path for directory '{ComponentInfo.Directory}' for component '{ComponentInfo.Guid.ToString()}'.");
					return new ActionFinishedNoValidation(MSIErrorCodes.InvalidData);
				}

				// Relative directories are rejected here, before anything is written.
				if (!Path.IsPathRooted(directory)) {
					context.Engine.Logger.WriteError($"Directory '{ComponentInfo.Directory}' returned a path that isn't an absolute path '{directory}'.");
					return new ActionFinishedNoValidation(MSIErrorCodes.InvalidData);
				}

				// The file table entry supplies the name, size and expected hash. The source
				// stream is disposed when this block ends, but the output file stays open.
				using (var fileStreamInfo = context.Engine.FileTable.OpenStreamByName(FileTableHashCode)) {
					hash = fileStreamInfo.Entry.FileContentsHashCode;
					if (!TryCombineInDirectory(directory, fileStreamInfo.Entry.FileName, out path)) {
						context.Engine.Logger.WriteError($"File name '{fileStreamInfo.Entry.FileName}' for file '{ID}' resolves to a path outside of directory '{directory}'.");
						return new ActionFinishedNoValidation(MSIErrorCodes.InvalidData);
					}

					if (File.Exists(path) && context.Engine.InstallationType != InstallationType.Repair) {
						// It's a failure to delete the file or to leave it there, so this is an an error case.
						context.Engine.Logger.WriteError($"Cannot create file '{path}' because it already exists.");

						return new ActionFinishedNoValidation(MSIErrorCodes.TransformFailure);
					}

					context.Engine.Logger.WriteInfo($"Creating file '{path}'.");

					// A repair overwrites and truncates an existing file. Otherwise CreateNew
					// throws if the file appeared after the existence check, and the catch below
					// turns that into InvalidTable.
					if (context.Engine.InstallationType == InstallationType.Repair) {
						file = File.Open(path, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
					} else {
						file = File.Open(path, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.Read);
					}

					var reader = fileStreamInfo.Stream;
					long totalBytesRead = 0;
					byte[] buffer = new byte[4096];
					int bytesRead;
					// Copies at most FileSize bytes in 4096-byte chunks, even if the source stream
					// is longer; a 10000-byte entry is read as 4096, 4096 and 1808 bytes.
					long sizeOnDisk = fileStreamInfo.Entry.FileSize;

					// The loop also stops when Read returns 0, which leaves totalBytesRead short
					// and triggers the size check below.
					while (totalBytesRead < sizeOnDisk && (bytesRead = reader.Read(buffer, 0, (int)Math.Min(buffer.Length, sizeOnDisk - totalBytesRead))) != 0) {
						file.Write(buffer, 0, bytesRead);
						totalBytesRead += bytesRead;

						if (context.ProgressDelegate != null) {
							try {
								// If an exception is thrown inside a CLR transition boundary, it aborts the runtime.
								// Swallow the exception in that case to allow us to prevent an abort. 
								context.ProgressDelegate(totalBytesRead, fileStreamInfo.Entry.FileSize);
							} catch(Exception) {
								// Do nothing
							}
						}
					}

					// A short copy leaves the partial file on disk, but the open file is disposed
					// first so Undo can remove it.
					if (totalBytesRead != sizeOnDisk) {
						file.Dispose();
						file = null;
						context.Engine.Logger.WriteError($"Failed to copy entire file '{ID}' hash 0x{FileTableHashCode.ToString("X")}. {totalBytesRead} bytes copied whereas {sizeOnDisk} was expected.");
						return new ActionFinishedNoValidation(MSIErrorCodes.InvalidData);
					}
				}
			} catch (Exception ex) {
				// Any exception inside the try, whether from opening the table stream, creating
				// the file or copying, closes the output file and ends as InvalidTable with the
				// exception logged.
				if (file != null) {
					file.Dispose();
					file = null;
				}

				context.Engine.Logger.WriteError($"Failed to retrieve file table entry for file '{ID}' hash 0x{FileTableHashCode.ToString("X")}.");
				context.Engine.Logger.WriteError(ex.ToString());

				return new ActionFinishedNoValidation(MSIErrorCodes.InvalidTable);
			}

			// The output file stays open with FileShare.Read, so other processes can read it but
			// not write it until the validation result is disposed.
			return new ValidateFileAction(file, hash, path);
		}

		/// <inheritdoc/>
		public IInstallationActionResult Undo(InstallationContext context) {
			// Undo resolves the path the same way Execute does, so it targets the same file.
			if (!context.Engine.TryGetProcessedVariableValue(ComponentInfo.Directory, out string directory)) {
				context.Engine.Logger.WriteError($"Failed to retrieve path for directory '{ComponentInfo.Directory}' for component '{ComponentInfo.Guid.ToString()}'.");
				return new ActionFinishedNoValidation(MSIErrorCodes.InvalidData);
			}

			if (!context.Engine.FileTable.TryGetEntryByName(FileTableHashCode, out var entry)) {
				context.Engine.Logger.WriteError($"Failed to retrieve file table entry for file '{ID}' hash 0x{FileTableHashCode.ToString("X")}'.");
				return new ActionFinishedNoValidation(MSIErrorCodes.InvalidTable);
			}

			if (!TryCombineInDirectory(directory, entry.FileName, out var path)) {
				context.Engine.Logger.WriteError($"File name '{entry.FileName}' for file '{ID}' resolves to a path outside of directory '{directory}'.");
				return new ActionFinishedNoValidation(MSIErrorCodes.InvalidData);
			}

			if (File.Exists(path)) {
				context.Engine.Logger.WriteInfo($"Deleting file '{path}'.");

				// Clears attributes such as read-only first, because File.Delete refuses to remove
				// a read-only file.
				File.SetAttributes(path, FileAttributes.Normal);
				File.Delete(path);

				if (File.Exists(path)) {
					// It's not an error if some files cannot be deleted, but log it.
					context.Engine.Logger.WriteWarning($"Attempted to delete file '{path}' but it still exists.");
				}
			} else {
				context.Engine.Logger.WriteInfo($"Attempted to delete file '{path}' but it doesn't exist.");
			}

			// Undo reports Success even when the file was missing or could not be deleted.
			return new ActionFinishedNoValidation(MSIErrorCodes.Success);
		}

		/// <inheritdoc/>
		public long GetEstimatedSizeOnDisk(IInstallationEngine engine) {
			// A missing table entry throws InvalidDataException rather than returning a size.
			if(engine.FileTable.TryGetEntryByName(FileTableHashCode, out var entry)) {
				return entry.FileSize;
			}
			throw new InvalidDataException();
		}

		/// <inheritdoc/>
		public long GetProgressMaximum(IInstallationEngine engine) {
			// The progress maximum equals the file size, matching the byte counts Execute passes
			// to the progress delegate.
			return GetEstimatedSizeOnDisk(engine);
		}

		/// <inheritdoc/>
		public string[] GetDirectories() {
			return new string[] { };
		}
	}
}
