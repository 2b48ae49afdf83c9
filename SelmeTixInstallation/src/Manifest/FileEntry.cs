using System;
using System.Collections.Generic;
using System.IO;

namespace SelmeTix.Installation.Manifest
{
    /// <summary>
    /// An entry in the file table.
    /// </summary>
    [Serializable]
    public class FileEntry : IManifestAction, IReadOnlyInstallationVariable
    {
        /// <summary>
        /// Through this interface a file entry acts as a variable whose value is its source path,
        /// so the ID can be substituted like any other variable.
        /// </summary>
        string IReadOnlyInstallationVariable.ID => ID;
        string IReadOnlyInstallationVariable.Value => Source;

        /// <summary>
        /// The ID used to reference this entry with substitution parameters.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// The source (path) that contains the location of the file to be packaged.
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// True if this is the primary executable file, false otherwise.
        /// </summary>
        public bool IsPrimaryExecutable { get; set; }

        /// <summary>
        /// Gets the hash code for the lower-cased source path.
        /// </summary>
        /// <returns>
        /// Calculated hash code.
        /// </returns>
        public virtual int GetSourceHashCode()
        {
            // A null source yields 0. PackageFile also reports 0 on failure, so 0 does not prove a
            // file was found.
            if (Source == null)
                return 0;

            // This hashes the path exactly as written, not the full path. It can differ from the
            // fileIDHash that PackageFile computes for the same entry.
            return Source.ToLower().GetHashCode();
        }

        /// <summary>
        /// Processes a file to be packaged with the installer.
        ///
        /// </summary>
        /// <param name="manifest">
        /// The manifest that contains the file.
        /// </param>
        /// <param name="buildObj">
        /// The object that is considered to be the current compilation or build
        /// object (e.g., the registry file for a registry key that is having a
        /// file packaged).
        /// </param>
        /// <param name="source">
        /// The source path for the file.
        /// </param>
        /// <param name="state">
        /// The state of the build.
        /// </param>
        /// <param name="fileIDHash">
        /// The file ID hash code of the file.
        /// </param>
        /// <returns>
        /// True if the file was processed, false otherwise.
        /// 
        /// If false, this means there was an error packaging the file, so the state
        /// will be populated with the reason.
        /// </returns>
        public static bool PackageFile(IPlatformManifest manifest, object buildObj, string source, BuildState state, out int fileIDHash)
        {
            // Resolving relative paths first means two spellings of the same file hash alike. For
            // example, "bin\a.exe" and "C:\work\bin\a.exe" match when the working directory is
            // C:\work.
            source = Path.GetFullPath(source);

            FileInfo fileSource = new FileInfo(source);
            if (!fileSource.Exists)
            {
                state.AddError(new BuildError(manifest, buildObj, string.Format("File '{0}' could not be found.", source)));
                fileIDHash = 0;
                return false;
            }

            // String.GetHashCode values are only stable within one process, so this hash should
            // not be compared across separate builds. Different paths can also collide.
            fileIDHash = source.ToLower().GetHashCode();

            // Path.GetTempFileName creates a zero-byte file on disk. Every branch that does not
            // fill it must delete it.
            FileInfo compressedSource = manifest.Product.Info.Compression != ProductCompressionType.None
                ? new FileInfo(Path.GetTempFileName())
                : null;

            ValidatedFileInfo file = new ValidatedFileInfo(fileSource, compressedSource, fileIDHash);

            // If the file is already registered or an earlier error occurred, nothing is hashed or
            // compressed. The method still returns true, so duplicate references are not errors.
            if (state.AddFileIfNotExists(file) && state.Succeeded)
            {
                using (FileStream fsSource = fileSource.Open(FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    file.Sha256Hash = SHA256Hash.Create(fsSource);
                    // Hashing reads the stream to its end, so it must be rewound before
                    // compression copies it.
                    fsSource.Seek(0, SeekOrigin.Begin);

                    if (compressedSource != null)
                    {
                        Stream destZipStream = null;

                        switch (manifest.Product.Info.Compression)
                        {
                            case ProductCompressionType.GZip:
                                destZipStream = new System.IO.Compression.GZipStream(compressedSource.Open(FileMode.Create, FileAccess.Write, FileShare.None), System.IO.Compression.CompressionMode.Compress);
                                break;
                            // The error is recorded but the method still returns true. Callers
                            // must check state.Succeeded to catch this.
                            default:
                                state.AddError(new BuildError(manifest, buildObj, string.Format("Unsupported compression type '{0}'.", manifest.Product.Info.Compression)));
                                break;
                        }

                        // Disposing the GZip stream flushes the trailer and closes the underlying
                        // temp file. Without it the compressed output would be truncated.
                        if (destZipStream != null)
                            using (destZipStream)
                            {
                                InstallationUtil.CopyStream(fsSource, destZipStream);
                            }
                    }
                }
            }
            else
            {
                // Removes the temp file that was created but never used.
                if (compressedSource != null)
                    compressedSource.Delete();
            }

            return true;
        }

        /// <summary>
        /// Converts this entry or entries into a serializable action or actions.
        /// </summary>
        /// <param name="manifest"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public virtual ISerializableAction[] ToSerializableActions(IPlatformManifest manifest, BuildState state)
        {
            try
            {
                // An exception thrown inside, such as from an invalid path or an unreadable file,
                // is reported as a packaging error below instead of propagating.
                if (PackageFile(manifest, this, this.Source, state, out int fileIDHash))
                {
                    // The capacity of 2 covers the file record plus an optional primary-executable
                    // record.
                    List<ISerializableAction> l = new List<ISerializableAction>(2);

                    l.Add(new SerializationInfo(ID, fileIDHash));

                    if (IsPrimaryExecutable)
                    {
                        // This builds the string "$(ID)". Processing it checks that the entry's
                        // own variable resolves, but the resolved value is discarded.
                        string varName = string.Format("{0}({1})", '$', ID);         //Always the custom variable

                        if (!state.ProcessString(varName, out string value, (name, message) =>
                        {
                            state.AddError(new BuildError(manifest, this, message));
                        }))
                        {
                            state.AddError(new BuildError(manifest, this, string.Format(
                                "An internal error has processed the primary executable registry entry from being processed for File '{0}'.", ID)));
                        }

                        // Even after an error the marker is still added, so it always follows the
                        // file record. Its value is left empty.
                        l.Add(new PrimaryExecutableSerializationInfo(varName, ""));
                    }

                    return l.ToArray();
                }
            }
            catch (Exception)
            {
                state.AddError(new BuildError(manifest, this, string.Format("File '{0}' could not be packaged. Make sure it exists.", Source)));
            }

            // An empty array on failure lets callers concatenate results without a null check.
            return new ISerializableAction[0];
        }

        /// <summary>
        /// Serializable information regarding this entry.
        /// </summary>
        public class SerializationInfo : ISerializableAction
        {
            /// <summary>
            /// The human-readable description, or ID used to reference this entry whenever
            /// a file from this entry must be retrieved.
            /// </summary>
            public string ID { get; private set; }

            /// <summary>
            /// The hash code of the source path. Used to locate the
            /// file within the package.
            /// </summary>
            public int FileTableHashCode { get; private set; }

            /// <summary>
            /// Creates a new instance of <see cref="SerializationInfo"/> with the
            /// specified ID and hash code.
            /// </summary>
            /// <param name="id"></param>
            /// <param name="fileTableHashCode"></param>
            public SerializationInfo(string id, int fileTableHashCode)
            {
                this.ID = id;
                this.FileTableHashCode = fileTableHashCode;
            }

            /// <summary>
            /// Performs serialization to the specified <see cref="BinaryWriter"/>.
            /// </summary>
            /// <param name="writer"></param>
            public virtual void Serialize(BinaryWriter writer)
            {
                // The version tag comes first so that readers can pick a layout before reading the
                // remaining fields.
                writer.Write((ushort)1);           //VERSION_1 Tag
                // BinaryWriter throws on a null string, so an empty string is written in its
                // place.
                writer.Write(ID ?? "");
                writer.Write(FileTableHashCode);
            }
        }
    }
}
