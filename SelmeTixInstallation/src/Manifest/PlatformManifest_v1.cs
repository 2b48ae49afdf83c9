/*
 * Turns an XML installation manifest into an in-memory product model, and that model into a binary
 * deployment package. LoadProduct reads the product element and any Fragment documents. The Load
 * and Parse methods check attributes and children, run values through the preprocessor, and add
 * each problem to the shared m_manifestErrors list instead of throwing. Each accepted ID goes into
 * m_namedObjects, and files, directories and variables also go into m_variables; that is how
 * duplicate IDs are caught and how component-group references are resolved at build time.
 * BuildDeployment needs an error-free load; it builds components in parallel through a BuildState,
 * then writes a header, chunks, a file table and the file contents.
 */
using SelmeTix.Installation.Package;
using SelmeTix.WebFrontend;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace SelmeTix.Installation.Manifest
{
    /// <summary>
    /// TProductEntry is chosen by the derived class. It is created through CreateProductEntry and
    /// passed to the ParseProductElement hook, while Product exposes it only as the base
    /// ProductEntry. Callers must run LoadProduct before BuildDeployment, because m_product stays
    /// null until then.
    /// </summary>
    public abstract class PlatformManifest_v1<TProductEntry> : IPlatformManifest where TProductEntry : ProductEntry
    {
        /// <summary>
        /// Passed to CreateProductEntry by LoadProduct. The deployment header is later written from
        /// Product.EngineVersion, which LoadProduct sets to the same value 1.
        /// </summary>
        public const int EngineVersion = 1;
        public const char VariableDelimiter = '$';
        protected const string ElemDirectoriesName = "Directories";
        protected const string ElemFileName = "File";
        protected const string IDName = "ID";
        protected const string SourceName = "Source";
        protected const string DirectoryName = "Directory";
        protected const string GuidName = "Guid";
        protected const string NameName = "Name";
        protected const string PrimaryExecutableName = "IsPrimaryExecutable";
        private const string ComponentsName = "Components";
        private const string VariablesName = "Variables";
        private const string ComponentName = "Component";
        private const string ComponentGroupName = "ComponentGroup";
        private const string FileSearchVariableName = "FileSearchVariable";
        /// <summary>
        /// Read once per constructed generic type, because static fields of a generic class are per
        /// closed type. The set of characters depends on the platform the manifest compiler runs
        /// on, so the same directory name can pass on one OS and fail on another.
        /// </summary>
        private static readonly char[] InvalidFileNameChars = Path.GetInvalidFileNameChars();
        /// <summary>
        /// One ID namespace shared by predefined variables, files, directories, variables, packages
        /// and component groups. Every parser checks it before adding, so an ID can name only one
        /// object of any kind. BuildState receives this same dictionary, and BuildFeature resolves
        /// ComponentGroupRef IDs through it.
        /// </summary>
        protected Dictionary<string, object> m_namedObjects = new Dictionary<string, object>();
        /// <summary>
        /// Holds only the named objects that can be used as installation variables: predefined
        /// placeholders, files, directories and declared variables. Every key here is also written
        /// into m_namedObjects.
        /// </summary>
        protected Dictionary<string, IReadOnlyInstallationVariable> m_variables = new Dictionary<string, IReadOnlyInstallationVariable>();
        /// <summary>
        /// Keyed by component GUID while parsing, so a second Component with the same Guid
        /// attribute is reported as soon as it is read. Only the first entry with a given GUID is
        /// kept.
        /// </summary>
        private Dictionary<Guid, ComponentEntry> m_components = new Dictionary<Guid, ComponentEntry>();
        /// <summary>
        /// Keyed by feature GUID while parsing; when a duplicate is found, the error message names
        /// both feature IDs.
        /// </summary>
        private Dictionary<Guid, FeatureEntry> m_features = new Dictionary<Guid, FeatureEntry>();
        /// <summary>
        /// Supplied by the caller and appended to by every parse step. A single entry, even from an
        /// attribute that was otherwise handled, makes BuildDeployment and BuildPackageState throw.
        /// </summary>
        protected List<ManifestError> m_manifestErrors;
        protected ManifestPreprocessor m_preprocessor;
        /// <summary>
        /// Assigned only by LoadProduct, which replaces any earlier product. The Product property
        /// therefore returns null before the first load.
        /// </summary>
        private TProductEntry m_product;

        /// <summary>
        /// A null error list is rejected at once, because every parser appends to it without
        /// checking. The options object is only used to create the preprocessor that all attribute
        /// values pass through.
        /// </summary>
        public PlatformManifest_v1(List<ManifestError> manifestErrors, ManifestOptions options)
        {
            if (manifestErrors == null)
                throw new ArgumentNullException("manifestErrors");
            m_manifestErrors = manifestErrors;
            m_preprocessor = options.CreatePreprocessor();
            // Placeholders are added before any manifest is parsed and are mirrored into
            // m_namedObjects. As a result, a file, directory or variable that reuses a predefined
            // name is reported as a duplicate. The virtual call runs before a derived class's
            // constructor body, so an override must not depend on derived fields.
            PopulatePredefinedVariablePlaceholders(m_variables);
            foreach (var variable in m_variables)
                m_namedObjects[variable.Key] = variable.Value;
        }

        /// <summary>Gets the product the manifest defines.</summary>
        /// <value>The product.</value>
        public ProductEntry Product => m_product;

        /// <summary>Gets a collection of named objects that were defined in the manifest.</summary>
        /// <value>The named objects.</value>
        public IReadOnlyDictionary<string, object> NamedObjects => m_namedObjects;

        /// <summary>Gets the variables that were defined in the manifest.</summary>
        /// <value>The variables.</value>
        public IReadOnlyDictionary<string, IReadOnlyInstallationVariable> Variables => m_variables;

        /// <summary>Gets a collection of all errors in the manifest.</summary>
        /// <value>The manifest errors.</value>
        public IReadOnlyList<ManifestError> ManifestErrors => m_manifestErrors;

        /// <summary>
        /// Needs a product loaded with no manifest errors; otherwise it throws before building
        /// anything. It returns the BuildState in every non-throwing case. Callers must check its
        /// success: early returns leave dest untouched, and only a successful state gets the
        /// header, product info, manifest, file table and file data written to it.
        /// </summary>
        public virtual BuildState BuildDeployment(System.IO.Stream dest)
        {
            if (m_manifestErrors.Count > 0)
                throw new ManifestException("Cannot build a manifest with errors.");

            ProductEntry product = Product;
            if (product == null)
                throw new ManifestException("Cannot build a manifest with an invalid product.");

            // This runs the whole feature and component build before any bytes are produced. When
            // WaitForFinished reports false, the state is returned at once and nothing is written.
            BuildState state = BuildPackageState(product);
            if (!state.WaitForFinished())
                return state;

            ArraySegment<byte> compressedManifestPayload;
            ArraySegment<byte> rawProductPayload;
            ISerializableAction[] dependencies;
            ComponentBuildState[] components;

            try
            {
                // Despite its name, compressedManifestStream holds the uncompressed manifest
                // chunks. It is gzipped into a third stream only when the product asks for
                // compression. payloadStream holds the product info, which is never compressed.
                using (var compressedManifestStream = new MemoryStream())
                using (var payloadStream = new MemoryStream())
                {
                    using (var writer = new BinaryWriter(payloadStream, System.Text.Encoding.UTF8, true))
                        product.Info.Serialize(writer);

                    using (var writer = new BinaryWriter(compressedManifestStream, System.Text.Encoding.UTF8, true))
                    {
                        // Chunk order inside the manifest is Variables, Dependencies, Directories,
                        // Features, Components. Each chunk starts with its 2-byte ID and, except
                        // Directories, a 32-bit count. The reader of this format has to follow the
                        // same order.
                        WriteChunkHeader(INDChunkID.Variables, writer);
                        writer.Write(product.Variables.Length);
                        foreach (VariableEntryBase variable in product.Variables)
                            variable.Serialize(writer);

                        WriteChunkHeader(INDChunkID.Dependencies, writer);
                        writer.Write(product.Dependencies.Length);
                        // Dependencies are turned into serializable actions only at this point,
                        // after their count is written. A failure returns the state with only
                        // memory streams filled, so dest gets nothing, and the finally block still
                        // deletes compressed files.
                        dependencies = BuildDependencies(state);
                        if (!state.Succeeded)
                            return state;
                        foreach (ISerializableAction dependency in dependencies)
                            dependency.Serialize(writer);

                        WriteChunkHeader(INDChunkID.Directories, writer);
                        // Directories.Build resolves the parsed directory collection against this
                        // manifest and state. SerializeDirectories then writes the result as a
                        // nested tree.
                        SerializeDirectories(writer, product.Directories.Build(this, state));

                        WriteChunkHeader(INDChunkID.Features, writer);
                        writer.Write(product.Features.Length);
                        foreach (var feature in product.Features)
                        {
                            writer.Write(feature.DisplayName);
                            writer.Write(feature.ID);
                            writer.Write(feature.InstallationLevel);
                            writer.Write(feature.Guid.ToByteArray());

                            // Each feature record holds its display name, ID, installation level,
                            // 16 GUID bytes, then the count and GUID bytes of the components the
                            // state assigned to it while building.
                            Guid[] featureComponents = state.GetFeatureComponents(feature.Guid);
                            writer.Write(featureComponents.Length);
                            foreach (Guid featureComponent in featureComponents)
                                writer.Write(featureComponent.ToByteArray());
                        }

                        components = state.Components;
                        WriteChunkHeader(INDChunkID.Components, writer);
                        writer.Write(components.Length);
                        foreach (ComponentBuildState component in components)
                        {
                            // Result blocks until the component's actions are ready. They were
                            // queued during BuildPackageState, so normally they are already
                            // complete here.
                            ISerializableAction[] actions = component.SerializableActions.Result;

                            // Each component record holds its directory ID, its 16 GUID bytes and
                            // a counted list of its serialized actions. The order of
                            // state.Components decides the order in the package.
                            writer.Write(component.Component.Directory);
                            writer.Write(component.Component.Guid.ToByteArray());

                            writer.Write(actions.Length);
                            foreach (ISerializableAction action in actions)
                                action.Serialize(writer);
                        }
                    }

                    // GetBuffer returns the stream's internal array, which can be longer than the
                    // data written. That is why each segment is cut to the stream's Length instead
                    // of using the whole array.
                    if (Product.Info.Compression == ProductCompressionType.None)
                        compressedManifestPayload = new ArraySegment<byte>(compressedManifestStream.GetBuffer(), 0, (int)compressedManifestStream.Length);
                    else
                    {
                        using (var compressedPayloadStream = new MemoryStream())
                        {
                            // The GZipStream must be disposed before the length is read, because
                            // disposal flushes the final compressed block. leaveOpen=true keeps
                            // compressedPayloadStream usable for the segment taken just after.
                            using (var compressionStream = new GZipStream(compressedPayloadStream, CompressionMode.Compress, true))
                                compressionStream.Write(compressedManifestStream.GetBuffer(), 0, (int)compressedManifestStream.Length);

                            compressedManifestPayload = new ArraySegment<byte>(compressedPayloadStream.GetBuffer(), 0, (int)compressedPayloadStream.Length);
                        }
                    }

                    rawProductPayload = new ArraySegment<byte>(payloadStream.GetBuffer(), 0, (int)payloadStream.Length);
                }

                if (state.Succeeded)
                {
                    //NOTE: Data needs to be compressed by now.
                    using (var writer = new BinaryWriter(dest, Encoding.UTF8, true))
                    {
                        // Each size includes the 2-byte chunk ID that WriteChunkHeader writes
                        // before the payload. For example, a 300-byte product info and a 1000-byte
                        // compressed manifest give sizes of 302 and 1002.
                        var header = new INDHeader((ushort)Product.EngineVersion, Product.Platform)
                        {
                            ProductInfoSize = (uint)(rawProductPayload.Count + 2),
                            ManifestSize = (ulong)compressedManifestPayload.Count + 2
                        };
                        header.Serialize(writer);

                        // A single 4 KB buffer is reused to copy every file's contents into dest.
                        byte[] buff = new byte[4096];

                        WriteChunkHeader(INDChunkID.ProductInfo, writer);
                        writer.Write(rawProductPayload.Array, rawProductPayload.Offset, rawProductPayload.Count);

                        WriteChunkHeader(INDChunkID.Manifest, writer);
                        writer.Write(compressedManifestPayload.Array, compressedManifestPayload.Offset, compressedManifestPayload.Count);

                        // The file table lists each unique file once: hash code, file name,
                        // SHA-256, source length, and the compressed length or 0 when no
                        // compressed copy exists. The reader uses these lengths to split the data
                        // that follows.
                        WriteChunkHeader(INDChunkID.FileTable, writer);
                        var uniqueFiles = state.UniqueFiles;
                        writer.Write(uniqueFiles.Length);
                        foreach (var fileInfo in uniqueFiles)
                        {
                            writer.Write(fileInfo.HashCode);
                            writer.Write(fileInfo.SourceFileInfo.Name);
                            fileInfo.Sha256Hash.Serialize(writer);

                            writer.Write(fileInfo.SourceFileInfo.Length);
                            if (fileInfo.CompressedFileInfo != null)
                                writer.Write(fileInfo.CompressedFileInfo.Length);
                            else
                                writer.Write(0L);
                        }

                        // File contents follow the table in the same order, with no separators.
                        // The compressed copy is used when one exists, matching the second length
                        // in its table entry.
                        foreach (var fileInfo in uniqueFiles)
                        {
                            Stream src = null;
                            if (fileInfo.CompressedFileInfo != null)
                                src = fileInfo.CompressedFileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.Read);
                            else
                                src = fileInfo.SourceFileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.Read);

                            using (src)
                            {
                                int bytesRead = 0;
                                // The copy loop stops after a read shorter than the 4096-byte
                                // buffer. A 10,000-byte file is therefore copied in reads of 4096,
                                // 4096 and 1808 bytes.
                                do
                                {
                                    bytesRead = src.Read(buff, 0, buff.Length);
                                    if (bytesRead > 0)
                                        writer.Write(buff, 0, bytesRead);
                                } while (bytesRead == buff.Length);
                            }
                        }
                    }
                }
            }
            finally
            {
                // Runs on every exit after the build, including the early return and any
                // exception. Temporary compressed files therefore never outlive this call.
                state.DeleteCompressedFiles();
            }

            return state;
        }

        /// <summary>
        /// Sets up predefined variable placeholders.
        /// </summary>
        /// <param name="variables">The dictionary of variables that will be added too.</param>
        protected virtual void PopulatePredefinedVariablePlaceholders(Dictionary<string, IReadOnlyInstallationVariable> variables)
        {
            PredefinedVariables.CreatePredefinedVariablePlaceholders(variables);
        }

        /// <summary>
        /// Writes the chunk ID as a 2-byte unsigned value. The header size fields above add exactly
        /// this amount.
        /// </summary>
        protected static void WriteChunkHeader(INDChunkID id, BinaryWriter writer)
        {
            writer.Write((ushort)id);
        }

        /// <summary>
        /// Copies exactly streamSize bytes, or waits for more, by capping each read at the bytes
        /// still owed. For streamSize 10,000 and a 4096-byte buffer, the reads request 4096, 4096
        /// and then 1808.
        /// </summary>
        protected static void WriteStream(byte[] buffer, System.IO.Stream strm, ulong streamSize, BinaryWriter writer)
        {
            ulong totalBytesRead = 0;
            while (totalBytesRead < streamSize)
            {
                int bytesRead = strm.Read(buffer, 0, Math.Min(buffer.Length, (int)(streamSize - totalBytesRead)));
                if (bytesRead > 0)
                    writer.Write(buffer, 0, bytesRead);
                totalBytesRead += (ulong)bytesRead;
            }
        }

        /// <summary>
        /// Preprocessor failures are recorded against the node they came from, and the raw string
        /// is returned. Parsing therefore carries on and can report further errors in the same
        /// pass, while the recorded error still blocks the build.
        /// </summary>
        protected string Preprocess(XNode node, string str)
        {
            try
            {
                return m_preprocessor.Preprocess(str);
            }
            catch (ManifestException ex)
            {
                m_manifestErrors.Add(new ManifestError(node, ex.Message));
                return str;
            }
        }

        /// <summary>When overridden in a derived class, parses an unrecognized component attribute.</summary>
        /// <param name="attrib">The unrecognized attribute.</param>
        protected virtual void ParseComponentAttribute(XAttribute attrib)
        {
            // The default rejects every extra attribute. An override that accepts some attributes
            // must record its own errors for the rest, or bad attributes will pass silently.
            m_manifestErrors.Add(new UnknownAttributeManifestError(attrib));
        }

        /// <summary>When overridden in a derived class, parses a unrecognized component element.</summary>
        /// <param name="elem">The unrecognized element.</param>
        /// <param name="component">The component entry that's being created.</param>
        /// <returns>The parsed <see cref="IManifestAction"/>.</returns>
        protected virtual IManifestAction ParseComponentElement(XElement elem, ComponentEntry component)
        {
            // Returning null tells LoadComponent to drop the element. The recorded error is what
            // keeps the build from continuing.
            m_manifestErrors.Add(new UnknownElementManifestError(elem));
            return null;
        }

        /// <summary>When overridden in a derived class, parses an unrecognized product element.</summary>
        /// <param name="elem">The unrecognized element.</param>
        /// <param name="product">The product entry that's being created.</param>
        protected virtual void ParseProductElement(XElement elem, TProductEntry product)
        {
            // Reached for product children other than Components, Directories, Features, Variables
            // and Dependencies. It is never reached for children of a Fragment, which reports them
            // as unknown on its own.
            m_manifestErrors.Add(new UnknownElementManifestError(elem));
        }

        /// <summary>
        /// Called only after the File element has passed validation. ParseFile then overwrites ID,
        /// Source and IsPrimaryExecutable, so an override only needs to pick the FileEntry subtype.
        /// </summary>
        protected virtual FileEntry CreateNewFileEntry(XElement fileElem)
        {
            return new FileEntry();
        }

        /// <summary>
        /// Receives each child element of a File after the entry has been registered, so an
        /// override can fill in extra data on it.
        /// </summary>
        protected virtual void ParseFileElement(XElement elem, FileEntry entry)
        {
            m_manifestErrors.Add(new UnknownElementManifestError(elem));
        }

        /// <summary>
        /// Returns null when the ID or Source is missing or invalid, or when any unknown attribute
        /// is present. A bad IsPrimaryExecutable value or a duplicate ID only records an error,
        /// which still blocks the build.
        /// </summary>
        protected virtual FileEntry ParseFile(XElement elem)
        {
            string id = null;
            string source = null;
            bool errored = false;
            bool isPrimaryExe = false;

            foreach (var attrib in elem.Attributes())
            {
                switch (attrib.Name.LocalName)
                {
                    case PlatformManifest_v1<TProductEntry>.SourceName:
                        // The raw value is checked for blank input before preprocessing. Only
                        // after that is the preprocessed value turned into an absolute path,
                        // resolved against the current working directory. If GetFullPath throws,
                        // the message shows the raw attribute value, because source has not been
                        // reassigned yet.
                        try
                        {
                            source = attrib.Value;
                            if (String.IsNullOrWhiteSpace(source))
                            {
                                errored = true;
                                m_manifestErrors.Add(new ManifestError(elem, "Files must point to a valid source."));
                            }
                            else
                                source = Path.GetFullPath(Preprocess(elem, source));
                        }
                        catch (Exception)
                        {
                            errored = true;
                            m_manifestErrors.Add(new ManifestError(elem, string.Format("Could get full path for source '{0}'.", source ?? "")));
                        }
                        break;

                    case PlatformManifest_v1<TProductEntry>.IDName:
                        id = Preprocess(elem, attrib.Value);
                        break;

                    // Boolean.TryParse accepts only true or false, in any case, after
                    // preprocessing. On failure isPrimaryExe stays false.
                    case PrimaryExecutableName:
                        if (!Boolean.TryParse(Preprocess(elem, attrib.Value), out isPrimaryExe))
                            m_manifestErrors.Add(new ManifestError(elem, String.Format("Invalid value for {0} '{1}'.", PrimaryExecutableName, attrib.Value)));
                        break;

                    default:
                        errored = true;
                        m_manifestErrors.Add(new UnknownAttributeManifestError(attrib));
                        break;
                }
            }

            // The ID is checked after all attributes are read, so attribute order in the XML does
            // not matter. A predefined variable name counts as a duplicate because of the
            // constructor's placeholders.
            if (string.IsNullOrWhiteSpace(id))
            {
                errored = true;
                m_manifestErrors.Add(new ManifestError(elem, "Files must have an ID."));
            }
            else if (m_namedObjects.ContainsKey(id))
                m_manifestErrors.Add(new ManifestError(elem, string.Format("Could not create File '{0}' due to duplicate ID '{1}'.", source, id)));

            if (!errored)
            {
                FileEntry file = CreateNewFileEntry(elem);
                file.ID = id;
                file.Source = source;
                file.IsPrimaryExecutable = isPrimaryExe;

                // Files take part in both dictionaries, so other attribute values can refer to a
                // file by its ID as a variable.
                m_namedObjects[id] = file;
                m_variables[id] = file;

                foreach (var fileChildElemNode in elem.Nodes().ExcludeComments())
                    if (ParseElement(fileChildElemNode, out var fileChildElem))
                        ParseFileElement(fileChildElem, file);

                return file;
            }

            return null;
        }

        /// <summary>
        /// Parses a directory reference.
        /// </summary>
        /// <param name="elem">The element to parse.</param>
        /// <param name="directories">The directories collection to populate.</param>
        protected void ParseDirectoryRef(XElement elem, DirectoryEntryCollection directories)
        {
            string id = null;
            bool errored = false;

            foreach (var attrib in elem.Attributes())
            {
                string attributeName = attrib.Name.LocalName;
                switch (attributeName)
                {
                    case PlatformManifest_v1<TProductEntry>.IDName:
                        id = Preprocess(elem, attrib.Value);
                        break;

                    default:
                        errored = true;
                        m_manifestErrors.Add(new UnknownAttributeManifestError(attrib));
                        break;
                }
            }

            // A DirectoryRef with no ID, or with any unknown attribute, is skipped whole, and none
            // of its nested directories are parsed.
            if (string.IsNullOrWhiteSpace(id))
            {
                errored = true;
                m_manifestErrors.Add(new ManifestError(elem, "Directory references must have an ID."));
            }

            if (!errored)
            {
                // The referenced ID becomes a parent entry with the same ID and name and no parent
                // of its own. It is never added to the collection or to m_namedObjects; it only
                // gives the nested directories their ParentID.
                DirectoryEntry parent = new DirectoryEntry(id, id, null);

                foreach (var childElemNode in elem.Nodes().ExcludeComments())
                {
                    if (ParseElement(childElemNode, out var childElem))
                    {
                        if (childElem.Name.LocalName != DirectoryName)
                        {
                            errored = true;
                            m_manifestErrors.Add(new ManifestError(childElem, string.Format("Expecting '{0}' element but instead got '{1}'.", DirectoryName, childElem.Name.LocalName)));
                            continue;
                        }

                        ParseDirectory(childElem, parent, directories);
                    }
                }
            }
        }

        /// <summary>
        /// Parses a directory element.
        /// </summary>
        /// <param name="elem">Element to parse.</param>
        /// <param name="parent">Parent entry.</param>
        /// <param name="directories">Collection of directories to populate.</param>
        /// <returns>The parsed directory entry.</returns>
        protected virtual DirectoryEntry ParseDirectory(XElement elem, DirectoryEntry parent, DirectoryEntryCollection directories)
        {
            // Checks the ID, then the name. Only if both pass does it create the entry, register
            // it and recurse into child Directory elements. Returns null on failed validation, and
            // in that case the children are not parsed.
            if (parent == null)
                throw new ArgumentNullException("parent");

            string id = null;
            string name = null;
            bool errored = false;

            foreach (var attrib in elem.Attributes())
            {
                string attributeName = attrib.Name.LocalName;
                switch (attributeName)
                {
                    case IDName:
                        id = Preprocess(elem, attrib.Value);
                        break;

                    case NameName:
                        name = Preprocess(elem, attrib.Value);
                        break;

                    default:
                        errored = true;
                        m_manifestErrors.Add(new UnknownAttributeManifestError(attrib));
                        break;
                }
            }

            // An ID is refused when it is blank, a reserved predefined directory, or already used
            // by any named object. That includes files and variables, not only other directories.
            if (string.IsNullOrWhiteSpace(id))
            {
                errored = true;
                m_manifestErrors.Add(new ManifestError(elem, "Directories must have an ID."));
            }
            else if (DirectoryEntryCollection.IsPredefinedDirectory(id))
            {
                errored = true;
                m_manifestErrors.Add(new ManifestError(elem, string.Format("The directory ID '{0}' is reserved.", id)));
            }
            else if (m_namedObjects.TryGetValue(id, out object tempObj))
            {
                errored = true;
                m_manifestErrors.Add(new ManifestError(elem, string.Format("Directory '{0}' has the same ID as another object.", id)));
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                errored = true;
                m_manifestErrors.Add(new ManifestError(elem, "Directories must have a name on the target file system."));
            }
            else
            {
                //Check for valid characters.
                foreach (var ch in name)
                {
                    // Each invalid character adds its own error. On any platform '/' is invalid,
                    // so a name of "bin/x86" gives one error and blocks the directory.
                    if (InvalidFileNameChars.Contains(ch))
                    {
                        errored = true;
                        m_manifestErrors.Add(new ManifestError(elem, string.Format("The directory {0} has an invalid character ({1}) in its must have a name '{2}'.", id, ch, name)));
                    }
                }
            }

            DirectoryEntry current = null;
            if (!errored)
            {
                // The parent's ID becomes this entry's ParentID, so nesting in the XML becomes a
                // parent chain in the collection.
                current = new DirectoryEntry(id, name, parent.ID);
                if (!directories.TryAddDirectory(current))
                {
                    errored = true;
                    m_manifestErrors.Add(new ManifestError(elem, string.Format("Directory '{0}' has the same ID as another directory.", id)));
                }

                m_namedObjects[current.ID] = current;
                m_variables[current.ID] = current;

                // Only nested Directory elements are allowed; other elements are reported and
                // skipped, while their valid siblings are still parsed.
                foreach (var childElemNode in elem.Nodes().ExcludeComments())
                {
                    if (ParseElement(childElemNode, out var childElem))
                    {
                        if (childElem.Name.LocalName != DirectoryName)
                        {
                            errored = true;
                            m_manifestErrors.Add(new ManifestError(childElem, string.Format("Expecting '{0}' element but instead got '{1}'.", DirectoryName, childElem.Name.LocalName)));
                            continue;
                        }

                        ParseDirectory(childElem, current, directories);
                    }
                }
            }

            return current;
        }

        /// <summary>
        /// Lets callers skip non-element nodes safely: elem is null whenever false is returned, and
        /// the node type is recorded as a manifest error.
        /// </summary>
        protected bool ParseElement(XNode node, out XElement elem)
        {
            elem = node as XElement;
            if (elem == null)
            {
                m_manifestErrors.Add(new ManifestError(node, string.Format("Was expecting an XML element, instead got {0}.", node.NodeType)));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Always creates a new product entry, so loading again discards the earlier product. The
        /// steps are: attributes, required-field checks, product children, Fragment documents, then
        /// flattening the collected components into the product arrays.
        /// </summary>
        protected void LoadProduct(XElement product, IEnumerable<XDocument> fragments)
        {
            m_product = CreateProductEntry(EngineVersion);
            m_product.EngineVersion = 1;

            foreach (var productAttrib in product.Attributes())
            {
                string attributeName = productAttrib.Name.LocalName;

                switch (attributeName)
                {
                    // Enum names are matched case-insensitively after preprocessing. The error
                    // message shows the raw attribute value, not the preprocessed one.
                    case "Compression":
                        ProductCompressionType compressionType;
                        if (Enum.TryParse(Preprocess(product, productAttrib.Value), true, out compressionType))
                            m_product.Info.Compression = compressionType;
                        else
                            m_manifestErrors.Add(new ManifestError(product, string.Format("Invalid product compression type of '{0}'.", productAttrib.Value)));
                        break;

                    case "Version":
                        Version version;
                        // A parsed version is normalised with SetUnusedToZero before it is stored.
                        // An unparsable version leaves Info.Version null, which also triggers the
                        // missing-version error below.
                        if (Version.TryParse(Preprocess(product, productAttrib.Value), out version))
                            m_product.Info.Version = version.SetUnusedToZero();
                        else
                            m_manifestErrors.Add(new ManifestError(product, string.Format("Invalid product version '{0}'.", productAttrib.Value)));
                        break;

                    case "DisplayName":
                        m_product.Info.DisplayName = Preprocess(product, productAttrib.Value);
                        break;

                    case "HelpLink":
                        Uri helpLink;
                        if (Uri.TryCreate(Preprocess(product, productAttrib.Value), UriKind.Absolute, out helpLink))
                            m_product.Info.HelpLink = helpLink;
                        else
                            m_manifestErrors.Add(new ManifestError(product, string.Format("Invalid product help link '{0}'.", productAttrib.Value)));
                        break;

                    case "HelpTelephone":
                        m_product.Info.HelpTelephone = Preprocess(product, productAttrib.Value);
                        break;

                    case "InfoAboutLink":
                        Uri infoAboutLink;
                        if (Uri.TryCreate(Preprocess(product, productAttrib.Value), UriKind.Absolute, out infoAboutLink))
                            m_product.Info.InfoAboutLink = infoAboutLink;
                        else
                            m_manifestErrors.Add(new ManifestError(product, string.Format("Invalid product about info link '{0}'.", productAttrib.Value)));
                        break;

                    case "UpdateInfoLink":
                        Uri updateInfoLink;
                        if (Uri.TryCreate(Preprocess(product, productAttrib.Value), UriKind.Absolute, out updateInfoLink))
                            m_product.Info.UpdateInfoLink = updateInfoLink;
                        else
                            m_manifestErrors.Add(new ManifestError(product, string.Format("Invalid product update info link '{0}'.", productAttrib.Value)));
                        break;

                    case "Comments":
                        m_product.Info.Comments = Preprocess(product, productAttrib.Value);
                        break;

                    case "Contact":
                        m_product.Info.Contact = Preprocess(product, productAttrib.Value);
                        break;

                    case "DefaultHive":
                        InstallationHive hive;
                        if (Enum.TryParse(Preprocess(product, productAttrib.Value), true, out hive))
                            m_product.Info.DefaultHive = hive;
                        else
                            m_manifestErrors.Add(new ManifestError(product, string.Format("Invalid installation hive '{0}'.", productAttrib.Value)));
                        break;

                    case "CompanyName":
                        m_product.Info.CompanyName = Preprocess(product, productAttrib.Value);
                        break;

                    case "Platform":
                        ProductPlatform plat = 0;
                        // Unlike Compression and DefaultHive, the platform name is matched
                        // case-sensitively, because no ignoreCase argument is passed.
                        if (Enum.TryParse(Preprocess(product, productAttrib.Value), out plat))
                            m_product.Platform = plat;
                        else
                            m_manifestErrors.Add(new ManifestError(product, string.Format("Invalid platform '{0}'.", productAttrib.Value)));
                        break;

                    default:
                        m_manifestErrors.Add(new UnknownAttributeManifestError(productAttrib));
                        break;
                }
            }

            // Required fields are checked only after all attributes are read. A product with
            // several missing fields therefore gets one error for each.
            if (m_product.Platform == 0)
                m_manifestErrors.Add(new ManifestError(product, "A product must have a target platform."));
            if (m_product.Info.Version == null)
                m_manifestErrors.Add(new ManifestError(product, "A product must have a version number."));
            if (String.IsNullOrWhiteSpace(m_product.Info.DisplayName))
                m_manifestErrors.Add(new ManifestError(product, "A product must have a valid display name."));
            if (string.IsNullOrWhiteSpace(m_product.Info.CompanyName))
                m_manifestErrors.Add(new ManifestError(product, "A product must have a valid company name."));

            // Collects elements from the product and from all fragments in document order. The
            // product's own children come first, then each fragment in the order the sequence
            // yields them.
            var elements = new ProductElements();

            // Because elements is a ProductElements, this call binds to the private overload that
            // dispatches by element name, not to the virtual hook that takes TProductEntry.
            foreach (var curElemNode in product.Nodes().ExcludeComments())
                if (ParseElement(curElemNode, out var curElem))
                    ParseProductElement(curElem, elements);

            //Let's process all fragments to find more product elements.
            foreach (var fragmentDoc in fragments)
            {
                // Only the root's local name is compared, so a Fragment root in any namespace is
                // accepted. A fragment with another root is skipped entirely.
                if (fragmentDoc.Root.Name.LocalName != "Fragment")
                {
                    m_manifestErrors.Add(new UnknownElementManifestError(fragmentDoc.Root, String.Format("Invalid fragment document with root node '{0}'", fragmentDoc.Root.Name)));
                    continue;
                }

                ParseFragmentElement(fragmentDoc.Root, elements);
            }

            // Single components and component groups are both lists of components. Flattening them
            // in order gives the product one array that keeps declaration order.
            var components = new List<ComponentEntry>();
            //Flatten the components list. Preserve the order too.
            foreach (var componentOrGroup in elements.Components)
                components.AddRange(componentOrGroup);

            m_product.Components = components.ToArray();
            m_product.Features = elements.Features.ToArray();
            m_product.Variables = elements.Variables.ToArray();
            m_product.Dependencies = elements.Dependencies.ToArray();

            if (m_product.Components == null || m_product.Components.Length == 0)
                m_manifestErrors.Add(new ManifestError(product, "A product must have at least 1 component."));
            if (m_product.Features == null || m_product.Features.Length == 0)
                m_manifestErrors.Add(new ManifestError(product, "A product must have at least 1 feature."));
        }

        /// <summary>
        /// Gathers the results of the product element and all fragments before they are copied into
        /// arrays on the product.
        /// </summary>
        protected class ProductElements
        {
            public List<IReadOnlyList<ComponentEntry>> Components { get; } = new List<IReadOnlyList<ComponentEntry>>();
            public List<FeatureEntry> Features { get; } = new List<FeatureEntry>();
            public List<VariableEntryBase> Variables { get; } = new List<VariableEntryBase>();
            public List<IManifestAction> Dependencies { get; } = new List<IManifestAction>();
        }

        /// <summary>
        /// Fragments may hold Components, Variables, Directories, Features and Dependencies only.
        /// Any other element is reported here and never reaches the ParseProductElement hook.
        /// </summary>
        private void ParseFragmentElement(XElement fragmentElement, ProductElements elements)
        {
            foreach (var curElemNode in fragmentElement.Nodes().ExcludeComments())
            {
                if (!ParseElement(curElemNode, out var curElem))
                    continue;

                switch (curElem.Name.LocalName)
                {
                    case ComponentsName:
                        elements.Components.AddRange(LoadComponentsAndGroups(curElem));
                        break;

                    case VariablesName:
                        elements.Variables.AddRange(LoadVariables(curElem));
                        break;

                    case ElemDirectoriesName:
                        LoadDirectories(curElem, m_product.Directories);
                        break;

                    case "Features":
                    case "Dependencies":
                        ParseProductElement(curElem, elements);
                        break;

                    default:
                        m_manifestErrors.Add(new UnknownElementManifestError(curElem));
                        break;
                }
            }
        }

        /// <summary>
        /// Every product or fragment child passes through here. The five known names are parsed
        /// into elements or into the product's directory collection, and any other name goes to the
        /// virtual hook.
        /// </summary>
        private void ParseProductElement(XElement curElem, ProductElements elements)
        {
            switch (curElem.Name.LocalName)
            {
                case ComponentsName:
                    elements.Components.AddRange(LoadComponentsAndGroups(curElem));
                    break;

                case ElemDirectoriesName:
                    LoadDirectories(curElem, m_product.Directories);
                    break;

                case "Features":
                    elements.Features.AddRange(LoadFeatures(curElem));
                    break;

                case VariablesName:
                    elements.Variables.AddRange(LoadVariables(curElem));
                    break;

                case "Dependencies":
                    elements.Dependencies.AddRange(LoadDependencies(curElem));
                    break;

                default:
                    ParseProductElement(curElem, m_product);
                    break;
            }
        }

        /// <summary>
        /// The Dependencies element itself takes no attributes. Each child element is parsed, and
        /// those that fail are dropped from the returned list.
        /// </summary>
        private List<IManifestAction> LoadDependencies(XElement dependenciesElem)
        {
            List<IManifestAction> dependencies = new List<IManifestAction>();

            foreach (var attrib in dependenciesElem.Attributes())
                m_manifestErrors.Add(new UnknownAttributeManifestError(attrib));

            foreach (XNode childNode in dependenciesElem.Nodes().ExcludeComments())
            {
                if (!ParseElement(childNode, out var childElem))
                    continue;

                var dependency = ParseDependency(childElem);
                if (dependency != null)
                    dependencies.Add(dependency);
            }

            return dependencies;
        }

        /// <summary>
        /// ExePackage and INDPackage are the only dependency kinds. Any other element records an
        /// error and yields null.
        /// </summary>
        private IManifestAction ParseDependency(XElement dependencyElem)
        {
            switch (dependencyElem.Name.LocalName)
            {
                case "ExePackage":
                    return ParseExePackage(dependencyElem);

                case "INDPackage":
                    return ParseINDPackage(dependencyElem);

                default:
                    m_manifestErrors.Add(new UnknownElementManifestError(dependencyElem));
                    return null;
            }
        }

        /// <summary>
        /// The ID is claimed in m_namedObjects before ProductID is checked. A package with a
        /// missing ProductID therefore still reserves its ID, while its entry is returned as null.
        /// </summary>
        private SelmeTixPackageEntry ParseINDPackage(XElement pkgElem)
        {
            SelmeTixPackageEntry pkgEntry = new SelmeTixPackageEntry();
            int? productID = null;

            foreach (var attrib in pkgElem.Attributes())
            {
                string attributeName = attrib.Name.LocalName;
                switch (attributeName)
                {
                    case PlatformManifest_v1<TProductEntry>.IDName:
                        pkgEntry.ID = Preprocess(pkgElem, attrib.Value);
                        break;

                    case "ProductID":
                        int pid;
                        // ProductID must parse as a 32-bit integer after preprocessing; a bad
                        // value leaves productID empty, which triggers the missing-ID error below.
                        if (Int32.TryParse(Preprocess(pkgElem, attrib.Value), out pid))
                            productID = pid;
                        else
                            m_manifestErrors.Add(new ManifestError(pkgElem, string.Format("Invalid product ID '{0}'.", attrib.Value)));
                        break;

                    default:
                        m_manifestErrors.Add(new UnknownAttributeManifestError(attrib));
                        break;
                }
            }

            // INDPackage takes no child elements; each one found is reported as unknown.
            foreach (var childNode in pkgElem.Nodes().ExcludeComments())
            {
                if (ParseElement(childNode, out var childElem))
                    m_manifestErrors.Add(new UnknownElementManifestError(childElem));
            }

            //Do some final validly checks.
            if (string.IsNullOrWhiteSpace(pkgEntry.ID))
            {
                m_manifestErrors.Add(new ManifestError(pkgElem, "Invalid ID."));
                return null;
            }

            if (m_namedObjects.ContainsKey(pkgEntry.ID))
            {
                m_manifestErrors.Add(new ManifestError(pkgElem, string.Format("Could not create ExePackage due to duplicate ID '{0}'.", pkgEntry.ID)));
                return null;
            }
            m_namedObjects[pkgEntry.ID] = pkgEntry;

            if (!productID.HasValue)
            {
                m_manifestErrors.Add(new ManifestError(pkgElem, "An INDPackage must have a product ID."));
                return null;
            }

            pkgEntry.ProductID = productID.Value;
            return pkgEntry;
        }

        /// <summary>
        /// Reads all attributes into one entry, then rejects the package if it has no ID, a
        /// duplicate ID or no SourceFile. The ID is registered before the SourceFile check, so a
        /// package missing SourceFile still reserves its ID.
        /// </summary>
        private ExePackageEntry ParseExePackage(XElement pkgElem)
        {
            ExePackageEntry pkgEntry = new ExePackageEntry();

            foreach (var attrib in pkgElem.Attributes())
            {
                string attributeName = attrib.Name.LocalName;

                switch (attributeName)
                {
                    case PlatformManifest_v1<TProductEntry>.IDName:
                        pkgEntry.ID = Preprocess(pkgElem, attrib.Value);
                        break;

                    case "SourceFile":
                        pkgEntry.SourceFile = Preprocess(pkgElem, attrib.Value);
                        break;

                    case "Protocol":
                        {
                            ExePackageProtocol protocol;
                            if (Enum.TryParse(Preprocess(pkgElem, attrib.Value), true, out protocol))
                                pkgEntry.Protocol = protocol;
                            else
                                m_manifestErrors.Add(new ManifestError(pkgElem, string.Format("Invalid protocol '{0}'.", attrib.Value)));
                            break;
                        }

                    // bool.TryParse accepts only true or false, in any case. On failure the error
                    // is recorded and the entry's existing value is left unchanged.
                    case "Permanent":
                        {
                            bool val;
                            if (!bool.TryParse(Preprocess(pkgElem, attrib.Value), out val))
                            {
                                m_manifestErrors.Add(new ManifestError(pkgElem, string.Format("Invalid boolean value for {0} '{1}'.", "Permanent", attrib.Value)));
                                break;
                            }
                            pkgEntry.Permanent = val;
                            break;
                        }

                    case "RunElevated":
                        {
                            bool val;
                            if (!bool.TryParse(Preprocess(pkgElem, attrib.Value), out val))
                            {
                                m_manifestErrors.Add(new ManifestError(pkgElem, string.Format("Invalid boolean value for {0} '{1}'.", "RunElevated", attrib.Value)));
                                break;
                            }
                            pkgEntry.RunElevated = val;
                            break;
                        }

                    case "InstallCondition":
                        pkgEntry.InstallCondition = Preprocess(pkgElem, attrib.Value);
                        break;

                    case "DetectCondition":
                        pkgEntry.DetectCondition = Preprocess(pkgElem, attrib.Value);
                        break;

                    case "InstallCommand":
                        pkgEntry.InstallCommand = Preprocess(pkgElem, attrib.Value);
                        break;

                    case "UninstallCommand":
                        pkgEntry.UninstallCommand = Preprocess(pkgElem, attrib.Value);
                        break;

                    case "RepairCommand":
                        pkgEntry.RepairCommand = Preprocess(pkgElem, attrib.Value);
                        break;

                    case "DisplayName":
                        pkgEntry.DisplayName = Preprocess(pkgElem, attrib.Value);
                        break;

                    case "Vital":
                        {
                            bool val;
                            if (!bool.TryParse(Preprocess(pkgElem, attrib.Value), out val))
                            {
                                m_manifestErrors.Add(new ManifestError(pkgElem, string.Format("Invalid boolean value for {0} '{1}'.", "Vital", attrib.Value)));
                                break;
                            }
                            pkgEntry.Vital = val;
                            break;
                        }

                    case "SuccessReturnCodes":
                        {
                            // Values are comma-separated, empty pieces are dropped, and each piece
                            // is trimmed. For example, "0, 3010,,x" gives the codes 0 and 3010
                            // plus one error for "x".
                            string[] nums = Preprocess(pkgElem, attrib.Value).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            if (nums.Length == 0)
                            {
                                m_manifestErrors.Add(new ManifestError(pkgElem, String.Format("Missing values for {0} in the format of '1,2,3,4'.", "SuccessReturnCodes")));
                                break;
                            }

                            var success = new List<int>(nums.Length);

                            foreach (string num in nums)
                            {
                                int curNum;
                                string cnum = num.Trim();
                                if (Int32.TryParse(cnum, out curNum))
                                {
                                    success.Add(curNum);
                                    continue;
                                }

                                m_manifestErrors.Add(new ManifestError(pkgElem, string.Format("Invalid format of number in {0}: {1}.", "SuccessReturnCodes", cnum)));
                            }
                            // The entry's codes are replaced only when at least one number parsed.
                            // A list with only bad numbers keeps whatever the entry already had.
                            if (success.Count > 0)
                                pkgEntry.SuccessReturnCodes = success.ToArray();
                            break;
                        }

                    default:
                        m_manifestErrors.Add(new UnknownAttributeManifestError(attrib));
                        break;
                }
            }

            foreach (var childNode in pkgElem.Nodes().ExcludeComments())
            {
                if (ParseElement(childNode, out var childElem))
                    m_manifestErrors.Add(new UnknownElementManifestError(childElem));
            }

            //Do some final validly checks.
            if (string.IsNullOrWhiteSpace(pkgEntry.ID))
            {
                m_manifestErrors.Add(new ManifestError(pkgElem, "ExePackage has an invalid ID."));
                return null;
            }

            if (m_namedObjects.ContainsKey(pkgEntry.ID))
            {
                m_manifestErrors.Add(new ManifestError(pkgElem, string.Format("Could not create ExePackage due to duplicate ID '{0}'.", pkgEntry.ID)));
                return null;
            }
            m_namedObjects[pkgEntry.ID] = pkgEntry;

            if (string.IsNullOrWhiteSpace(pkgEntry.SourceFile))
            {
                m_manifestErrors.Add(new ManifestError(pkgElem, string.Format("Invalid source file '{0}'.", pkgEntry.SourceFile)));
                return null;
            }

            return pkgEntry;
        }

        /// <summary>
        /// The Variables element itself takes no attributes. Each parsed variable must have a
        /// non-blank ID not used by any named object; only then is it registered in both
        /// dictionaries and returned.
        /// </summary>
        private List<VariableEntryBase> LoadVariables(XElement variablesElem)
        {
            List<VariableEntryBase> variables = new List<VariableEntryBase>();

            foreach (var attrib in variablesElem.Attributes())
                m_manifestErrors.Add(new UnknownAttributeManifestError(attrib));

            foreach (XNode childNode in variablesElem.Nodes().ExcludeComments())
            {
                if (!ParseElement(childNode, out var childElem))
                    continue;

                var variable = ParseVariable(childElem);
                if (variable != null)
                {
                    if (string.IsNullOrWhiteSpace(variable.ID))
                        m_manifestErrors.Add(new ManifestError(childElem, "A variable must have a valid ID."));
                    else if (m_namedObjects.TryGetValue(variable.ID, out var tempObj))
                        m_manifestErrors.Add(new ManifestError(childElem, string.Format("Variable '{0}' has the same ID as another object.", variable.ID)));
                    else
                    {
                        m_namedObjects[variable.ID] = variable;
                        m_variables[variable.ID] = variable;
                        variables.Add(variable);
                    }
                }
            }

            return variables;
        }

        protected virtual VariableEntryBase ParseVariable(XElement elem)
        {
            // Comparing an XName with a string matches only an element with no namespace. A
            // namespaced FileSearchVariable is reported as an unrecognized type.
            if (elem.Name == FileSearchVariableName)
                return ParseFileSearchVariable(elem);

            m_manifestErrors.Add(new UnknownElementManifestError(elem, string.Format("Unrecognized variable type '{0}'.", elem.Name)));
            return null;
        }

        /// <summary>
        /// Accepts only Feature children, compared by full XName so a namespace prefix causes a
        /// mismatch. Features that fail validation are still returned, because LoadFeature always
        /// returns an entry.
        /// </summary>
        private List<FeatureEntry> LoadFeatures(XElement featuresElem)
        {
            List<FeatureEntry> features = new List<FeatureEntry>();

            foreach (var attrib in featuresElem.Attributes())
                m_manifestErrors.Add(new UnknownAttributeManifestError(attrib));

            foreach (XNode childNode in featuresElem.Nodes().ExcludeComments())
            {
                if (!ParseElement(childNode, out var childElem))
                    continue;

                if (childElem.Name != "Feature")
                {
                    m_manifestErrors.Add(new UnknownElementManifestError(childElem, string.Format("Expected a 'Feature' and instead got a '{0}'.", childElem.Name)));
                    continue;
                }

                var feature = LoadFeature(childElem);
                if (feature != null)
                    features.Add(feature);
            }

            return features;
        }

        /// <summary>
        /// Records errors but always returns the feature. The recorded errors are what keep the
        /// build from running.
        /// </summary>
        private FeatureEntry LoadFeature(XElement featureElem)
        {
            FeatureEntry feature = new FeatureEntry();

            foreach (var attrib in featureElem.Attributes())
            {
                string attributeName = attrib.Name.LocalName;

                switch (attributeName)
                {
                    case PlatformManifest_v1<TProductEntry>.IDName:
                        feature.ID = Preprocess(featureElem, attrib.Value);
                        break;

                    case "DisplayName":
                        feature.DisplayName = Preprocess(featureElem, attrib.Value);
                        break;

                    case "InstallationLevel":
                        int level;
                        if (Int32.TryParse(Preprocess(featureElem, attrib.Value), out level))
                            feature.InstallationLevel = level;
                        else
                            m_manifestErrors.Add(new ManifestError(featureElem, string.Format("Invalid feature InstallationLevel of '{0}'.", attrib.Value)));
                        break;

                    case PlatformManifest_v1<TProductEntry>.GuidName:
                        Guid guid;
                        // Only a parsed GUID not already in m_features is registered. A clash
                        // reports both feature IDs, and the later feature is still returned with
                        // the same GUID.
                        if (Guid.TryParse(Preprocess(featureElem, attrib.Value), out guid))
                        {
                            feature.Guid = guid;
                            FeatureEntry tempFeature;
                            if (m_features.TryGetValue(guid, out tempFeature))
                                m_manifestErrors.Add(new ManifestError(featureElem, string.Format("Parsing feature {0} failed because a feature with ID {1} already exists with the same GUID: {2}", feature.ID, tempFeature.ID, guid)));
                            else
                                m_features[guid] = feature;
                        }
                        else
                            m_manifestErrors.Add(new ManifestError(featureElem, string.Format("Failed to parse feature GUID: {0}", attrib.Value)));
                        break;

                    default:
                        m_manifestErrors.Add(new UnknownAttributeManifestError(attrib));
                        break;
                }
            }

            var components = new List<Guid>();
            var componentGroups = new List<string>();
            if (string.IsNullOrWhiteSpace(feature.ID))
                m_manifestErrors.Add(new ManifestError(featureElem, "Features must have an ID."));
            // Only a missing DisplayName attribute is rejected; an empty string passes this check.
            if (feature.DisplayName == null)
                m_manifestErrors.Add(new ManifestError(featureElem, "Features must have a display name."));
            foreach (XNode childNode in featureElem.Nodes().ExcludeComments())
            {
                if (!ParseElement(childNode, out var childElem))
                    continue;

                // ComponentRef contributes a GUID and ComponentGroupRef contributes a group ID.
                // Both are only stored here and resolved later in BuildFeature, so they may name
                // components or groups declared later or in fragments.
                if (childElem.Name == "ComponentRef")
                {
                    var guid = LoadComponentRef(childElem);
                    if (guid != Guid.Empty)
                        components.Add(guid);
                }
                else if (childElem.Name == "ComponentGroupRef")
                {
                    var id = LoadComponentGroupRef(childElem);
                    if (!string.IsNullOrWhiteSpace(id))
                        componentGroups.Add(id);
                }
                else
                    m_manifestErrors.Add(new UnknownElementManifestError(childElem, string.Format("Expecting a 'ComponentRef' and instead got a '{0}'.", childElem.Name)));
            }

            feature.Components = components.ToArray();
            feature.ComponentGroups = componentGroups.ToArray();
            return feature;
        }

        /// <summary>
        /// Returns Guid.Empty when the Guid attribute is missing or unparsable, because TryParse
        /// resets the out value on failure. The caller then leaves that reference out.
        /// </summary>
        private Guid LoadComponentRef(XElement componentRefElem)
        {
            Guid retGuid = Guid.Empty;

            foreach (var attrib in componentRefElem.Attributes())
            {
                string attributeName = attrib.Name.LocalName;

                switch (attributeName)
                {
                    case PlatformManifest_v1<TProductEntry>.GuidName:
                        if (!Guid.TryParse(Preprocess(componentRefElem, attrib.Value), out retGuid))
                            m_manifestErrors.Add(new ManifestError(componentRefElem, string.Format("Component reference hasa an invalid GUID: {0}", attrib.Value)));
                        break;

                    default:
                        m_manifestErrors.Add(new UnknownAttributeManifestError(attrib));
                        break;
                }
            }

            foreach (XNode childNode in componentRefElem.Nodes().ExcludeComments())
            {
                if (ParseElement(childNode, out var childElem))
                    m_manifestErrors.Add(new UnknownElementManifestError(childElem));
            }

            return retGuid;
        }

        /// <summary>
        /// Returns the preprocessed ID, which may be null or blank. An error is recorded in that
        /// case, and the caller leaves the reference out.
        /// </summary>
        private string LoadComponentGroupRef(XElement componentGroupRefElem)
        {
            string id = null;

            foreach (var attrib in componentGroupRefElem.Attributes())
            {
                string attributeName = attrib.Name.LocalName;

                switch (attributeName)
                {
                    case PlatformManifest_v1<TProductEntry>.IDName:
                        id = Preprocess(componentGroupRefElem, attrib.Value);
                        break;

                    default:
                        m_manifestErrors.Add(new UnknownAttributeManifestError(attrib));
                        break;
                }
            }

            foreach (XNode childNode in componentGroupRefElem.Nodes().ExcludeComments())
            {
                if (ParseElement(childNode, out var childElem))
                    m_manifestErrors.Add(new UnknownElementManifestError(childElem));
            }

            if (string.IsNullOrWhiteSpace(id))
                m_manifestErrors.Add(new ManifestError(componentGroupRefElem, string.Format("Component group reference hasa an invalid ID: {0}", id)));

            return id;
        }

        private ComponentGroupEntry LoadComponentGroup(XElement componentGroupElem)
        {
            List<ComponentEntry> components = new List<ComponentEntry>();
            string id = null;

            foreach (var attrib in componentGroupElem.Attributes())
            {
                // The attribute is compared by full XName, so only an unprefixed ID attribute sets
                // the group ID.
                if (attrib.Name == PlatformManifest_v1<TProductEntry>.IDName)
                    id = Preprocess(componentGroupElem, attrib.Value);
                else
                    m_manifestErrors.Add(new UnknownAttributeManifestError(attrib));
            }

            foreach (XNode childNode in componentGroupElem.Nodes().ExcludeComments())
            {
                if (!ParseElement(childNode, out var childElem))
                    continue;

                if (childElem.Name != ComponentName)
                {
                    m_manifestErrors.Add(new UnknownElementManifestError(childElem, string.Format("Expected a 'Component' and instead got a '{0}'.", childElem.Name)));
                    continue;
                }

                var component = LoadComponent(childElem);
                if (component != null)
                    components.Add(component);
            }

            // The group is returned even when its ID is invalid or duplicate. It is added to
            // m_namedObjects only with a valid, unique ID, and only then can a ComponentGroupRef
            // find it at build time.
            var group = new ComponentGroupEntry(id, components.ToArray());
            if (string.IsNullOrWhiteSpace(id))
                m_manifestErrors.Add(new ManifestError(componentGroupElem, string.Format("Invalid component group ID '{0}'.", id)));
            else if (m_namedObjects.ContainsKey(id))
                m_manifestErrors.Add(new ManifestError(componentGroupElem, string.Format("Duplicate ID in component group '{0}'.", id)));
            else
                m_namedObjects.Add(id, group);

            return group;
        }

        /// <summary>
        /// Returns single components and whole groups in document order. LoadProduct later flattens
        /// them, so a group's components keep their place in the product's list.
        /// </summary>
        private List<IReadOnlyList<ComponentEntry>> LoadComponentsAndGroups(XElement componentsElem)
        {
            List<IReadOnlyList<ComponentEntry>> components = new List<IReadOnlyList<ComponentEntry>>();

            foreach (var attrib in componentsElem.Attributes())
                m_manifestErrors.Add(new UnknownAttributeManifestError(attrib));

            foreach (XNode childNode in componentsElem.Nodes().ExcludeComments())
            {
                if (!ParseElement(childNode, out var childElem))
                    continue;

                switch (childElem.Name.LocalName)
                {
                    case ComponentName:
                        var component = LoadComponent(childElem);
                        if (component != null)
                            components.Add(component);
                        break;

                    case ComponentGroupName:
                        components.Add(LoadComponentGroup(childElem));
                        break;

                    default:
                        m_manifestErrors.Add(new UnknownElementManifestError(childElem, string.Format("Expected a 'Component' or 'ComponentGroup' and instead got a '{0}'.", childElem.Name)));
                        break;
                }
            }

            return components;
        }

        /// <summary>
        /// Returns null only when no usable GUID was set. Other problems, such as a duplicate GUID,
        /// a missing directory or no actions, record errors but still return the entry.
        /// </summary>
        private ComponentEntry LoadComponent(XElement component)
        {
            ComponentEntry entry = new ComponentEntry();

            foreach (var attrib in component.Attributes())
            {
                string attributeName = attrib.Name.LocalName;

                switch (attributeName)
                {
                    case DirectoryName:
                        entry.Directory = Preprocess(component, attrib.Value);
                        break;

                    case GuidName:
                        Guid guid;
                        if (!Guid.TryParse(Preprocess(component, attrib.Value), out guid))
                        {
                            m_manifestErrors.Add(new ManifestError(component, string.Format("Failed to parse component GUID: {0}", attrib.Value)));
                            break;
                        }
                        entry.Guid = guid;
                        ComponentEntry tempEntry;
                        // Only the first component with a given GUID is kept in m_components.
                        // Later duplicates are still built into entries but are reported here.
                        if (m_components.TryGetValue(guid, out tempEntry))
                            m_manifestErrors.Add(new ManifestError(component, string.Format("Parsing component {0} failed because a component with the same GUID already exists.", entry.Guid.ToString())));
                        else
                            m_components[guid] = entry;
                        break;

                    // Unknown attributes go to the virtual hook, which by default reports them; a
                    // derived class can accept platform-specific attributes here.
                    default:
                        ParseComponentAttribute(attrib);
                        break;
                }
            }

            if (entry.Guid == Guid.Empty)
            {
                m_manifestErrors.Add(new ManifestError(component, "Components must have a valid GUID."));
                return null;
            }

            var actions = new List<IManifestAction>();
            foreach (XNode childNode in component.Nodes().ExcludeComments())
            {
                XElement childElem;
                if (!ParseElement(childNode, out childElem))
                    continue;

                IManifestAction action = null;

                // File children become FileEntry actions through ParseFile. Every other child goes
                // to the ParseComponentElement hook, and a null result from either is dropped.
                switch (childElem.Name.LocalName)
                {
                    case ElemFileName:
                        action = LoadFile(childElem);
                        break;

                    default:
                        action = ParseComponentElement(childElem, entry);
                        break;
                }

                if (action != null)
                    actions.Add(action);
            }

            entry.Actions = actions.ToArray();

            if (entry.Actions.Length == 0)
                m_manifestErrors.Add(new ManifestError(component, "Components must have atleast 1 action."));

            return entry;
        }

        private FileEntry LoadFile(XElement fileElem)
        {
            return ParseFile(fileElem);
        }

        /// <summary>
        /// Only DirectoryRef children are accepted at this level. Directory elements must be nested
        /// inside a DirectoryRef, which supplies their parent ID.
        /// </summary>
        private void LoadDirectories(XElement directories, DirectoryEntryCollection directoryCollection)
        {
            foreach (var attrib in directories.Attributes())
                m_manifestErrors.Add(new UnknownAttributeManifestError(attrib));

            foreach (XNode childNode in directories.Nodes().ExcludeComments())
            {
                if (!ParseElement(childNode, out var childElem))
                    continue;

                if (childElem.Name.LocalName != "DirectoryRef")
                {
                    m_manifestErrors.Add(new ManifestError(childElem, string.Format("Expecting '{0}' element but instead got '{1}'.", "DirectoryRef", childElem.Name.LocalName)));
                    continue;
                }

                ParseDirectoryRef(childElem, directoryCollection);
            }
        }

        /// <summary>
        /// Runs the feature and component builds against a new BuildState that shares this
        /// manifest's named objects and variables. It throws if any manifest error exists, even
        /// when called directly.
        /// </summary>
        protected virtual BuildState BuildPackageState(ProductEntry product)
        {
            if (m_manifestErrors.Count > 0)
                throw new ManifestException("Cannot validate a manifest with errors.");
            
            var state = new BuildState(m_namedObjects, m_variables);

            BuildFeatures(product, state);

            // When the build failed, compressed copies are removed at once, because
            // BuildDeployment will return early without writing them.
            if (m_product.Info.Compression != ProductCompressionType.None)
            {
                if (!state.Succeeded)
                    state.DeleteCompressedFiles();
            }

            return state;
        }

        /// <summary>
        /// Duplicate GUIDs are checked again here, in the product's flattened component list and
        /// feature list, and reported as build errors on the state. Only the first component or
        /// feature with a GUID is used.
        /// </summary>
        protected void BuildFeatures(ProductEntry product, BuildState state)
        {
            var features = new HashSet<Guid>();
            var components = new Dictionary<Guid, ComponentEntry>();

            foreach (var component in product.Components)
            {
                if (components.ContainsKey(component.Guid))
                    state.AddError(new BuildError(this, component, String.Format("Component has a duplicate GUID of {0}", component.Guid)));
                else
                    components[component.Guid] = component;
            }

            // Features are read from m_product, not from the product argument, so BuildFeatures
            // always builds the loaded product's features.
            foreach (var feature in m_product.Features)
            {
                if (features.Add(feature.Guid))
                    BuildFeature(feature, components, state);
                else
                    state.AddError(new BuildError(this, feature, String.Format("Feature {0} has a duplicate GUID of {1}", feature.ID, feature.Guid)));
            }
        }

        /// <summary>
        /// Each component is built at most once across all features. The call whose AddComponent
        /// succeeds starts a thread-pool build; any other request gets a completed task with an
        /// empty action list.
        /// </summary>
        private Task<Tuple<ComponentEntry, ISerializableAction[]>> QueueBuildComponent(FeatureEntry feature, ComponentEntry component, BuildState state)
        {
            TaskCompletionSource<ISerializableAction[]> actions;
            // Check if we've already built this component and if not, queue it for building.
            if (state.AddComponent(feature, component, out actions))
            {
                ThreadPool.QueueUserWorkItem(threadState =>
                {
                    try
                    {
                        // The TaskCompletionSource is completed on both paths, so Task.WaitAll in
                        // BuildFeature cannot hang on a component whose build threw. On failure
                        // the error is recorded on the state before the task faults.
                        actions.SetResult(BuildPackageComponent(component, state));
                    }
                    catch (Exception e)
                    {
                        state.AddError(new BuildError(this, component, String.Format("Failed to build component {0} due to an exception:\n{1}", component.Guid, e.ToString())));
                        actions.SetException(e);
                    }
                });

                var actionsTask = actions.Task;
                // Pairs the component with its actions once they complete, so BuildFeature can
                // name the component in duplicate-file errors.
                return Task.Run(async () =>
                {
                    ISerializableAction[] serializableActions = await actionsTask.ConfigureAwait(false);
                    return new Tuple<ComponentEntry, ISerializableAction[]>(component, serializableActions);
                });
            }

            // An already-claimed component adds no actions to this feature's result. Listing it
            // twice in one feature, or in two features, therefore never trips the duplicate-file
            // check below.
            return Task.FromResult(new Tuple<ComponentEntry, ISerializableAction[]>(component, new ISerializableAction[0]));
        }

        /// <summary>
        /// Starts a build for every referenced component, including those reached through component
        /// groups, then waits for all of them. It also reports any two components in the same
        /// feature that produce the same file-table entry.
        /// </summary>
        protected virtual void BuildFeature(FeatureEntry feature, IReadOnlyDictionary<Guid, ComponentEntry> components, BuildState state)
        {
            var componentBuilds = new List<Task<Tuple<ComponentEntry, ISerializableAction[]>>>();
            foreach (Guid componentGuid in feature.Components)
            {
                ComponentEntry component;
                if (components.TryGetValue(componentGuid, out component))
                    componentBuilds.Add(QueueBuildComponent(feature, component, state));
                else
                    state.AddError(new BuildError(this, feature, String.Format("Could not locate component {0} for feature {1}", componentGuid, feature.ID)));
            }

            foreach (string groupID in feature.ComponentGroups)
            {
                object componentGroupObj;
                ComponentGroupEntry componentGroup;

                // The group ID must name an object in m_namedObjects that is a
                // ComponentGroupEntry. A file or directory with that ID is reported as a missing
                // group.
                if (!m_namedObjects.TryGetValue(groupID, out componentGroupObj) || (componentGroup = componentGroupObj as ComponentGroupEntry) == null)
                {
                    state.AddError(new BuildError(this, feature, String.Format("Could not locate component group {0} for feature {1}", groupID, feature.ID)));
                    continue;
                }
                foreach (var component in componentGroup)
                    componentBuilds.Add(QueueBuildComponent(feature, component, state));
            }

            var tasks = componentBuilds.ToArray();
            // Wait for all of the entries to build.
            try
            {
                Task.WaitAll(tasks);
            }
            catch (AggregateException)
            {
                // Faulted builds have already recorded their errors and are skipped below.
            }

            // Hash codes are collected per feature, so the same file in components of different
            // features is not reported here.
            HashSet<int> fileHashes = new HashSet<int>();

            // Verify that no components have overlapping files.
            foreach (var task in tasks)
            {
                if (task.Status != TaskStatus.RanToCompletion)
                    continue;

                var kvp = task.Result;
                foreach (var act in kvp.Item2)
                {
                    FileEntry.SerializationInfo fileInfo = act as FileEntry.SerializationInfo;
                    if (fileInfo == null)
                        continue;
                    if (fileHashes.Add(fileInfo.FileTableHashCode))
                        continue;
                    ValidatedFileInfo track;
                    // The lookup may fail, so the source path in the message can be empty. The
                    // error is still added.
                    state.TryGetFile(fileInfo.FileTableHashCode, out track);
                    state.AddError(new BuildError(this, feature, String.Format("Feature {0} contains component {1} with duplicate reference to file '{2}'.", feature.ID, kvp.Item1.Guid, track?.SourceFileInfo.FullName)));
                }
            }
        }

        /// <summary>
        /// A bad directory is recorded, but the actions are built anyway. Any exception from an
        /// action's conversion reaches QueueBuildComponent through Parallel.For and fails the
        /// component.
        /// </summary>
        protected virtual ISerializableAction[] BuildPackageComponent(ComponentEntry component, BuildState state)
        {
            if (!state.IsValidDirectory(component.Directory))
                state.AddError(new BuildError(this, component, string.Format("Component {0} has an invalid directory '{1}'.", component.Guid, component.Directory)));

            var actions = new List<ISerializableAction>();

            // Each parallel iteration writes only its own slot, so no lock is needed. Flattening
            // the slots afterwards keeps the actions in declaration order, whichever finishes
            // first.
            var actionCollections = new ISerializableAction[component.Actions.Length][];

            Parallel.For(0, component.Actions.Length, (index) =>
            {
                actionCollections[index] = component.Actions[index].ToSerializableActions(this, state);
            });

            foreach (var c in actionCollections)
                actions.AddRange(c);

            return actions.ToArray();
        }

        protected ISerializableAction[] BuildDependencies(BuildState state)
        {
            var actions = new List<ISerializableAction>();

            // Uses the same slot-per-index pattern as BuildPackageComponent, so dependency actions
            // keep their declared order. One dependency may produce several actions.
            var actionCollections = new ISerializableAction[Product.Dependencies.Length][];

            Parallel.For(0, Product.Dependencies.Length, (index) =>
            {
                actionCollections[index] = Product.Dependencies[index].ToSerializableActions(this, state);
            });

            foreach (var c in actionCollections)
                actions.AddRange(c);

            return actions.ToArray();
        }

        /// <summary>When overridden in a derived class, serializes the directories collection to the writer.</summary>
        /// <param name="writer">The writer to serialize to.</param>
        /// <param name="directories">The directories collection to serialize.</param>
        protected virtual void SerializeDirectories(BinaryWriter writer, IReadOnlyList<DirectoryItem> directories)
        {
            // Writes a count, then each directory's ID, name and parent ID, followed by its own
            // subtree. A null list is written as count 0, so leaf directories end with a zero.
            if (directories == null)
            {
                writer.Write(0);
                return;
            }

            writer.Write(directories.Count);
            foreach (var directory in directories)
            {
                writer.Write(directory.ID);
                writer.Write(directory.Name);
                writer.Write(directory.ParentID);

                SerializeDirectories(writer, directory.SubDirectories);
            }
        }

        /// <summary>
        /// The name check repeats ParseVariable's test, so this method can also be called directly.
        /// Missing Result or Path records errors, but the entry is still returned, and its ID is
        /// checked by LoadVariables.
        /// </summary>
        private FileSearchVariableEntry ParseFileSearchVariable(XElement elem)
        {
            FileSearchVariableEntry entry = null;

            if (elem.Name == FileSearchVariableName)
            {
                entry = new FileSearchVariableEntry();

                FileSearchVariableResultType? resultType = null;

                foreach (var attrib in elem.Attributes())
                {
                    string attributeName = attrib.Name.LocalName;

                    switch (attributeName)
                    {
                        case PlatformManifest_v1<TProductEntry>.IDName:
                            entry.ID = Preprocess(elem, attrib.Value);
                            break;

                        case "Path":
                            entry.Path = Preprocess(elem, attrib.Value);
                            break;

                        case "Result":
                            FileSearchVariableResultType result;
                            // Result names are matched case-insensitively. An unparsable value
                            // leaves resultType unset, which adds a second error for the missing
                            // result type.
                            if (Enum.TryParse(Preprocess(elem, attrib.Value), true, out result))
                                resultType = result;
                            else
                                m_manifestErrors.Add(new ManifestError(elem, string.Format("Attribute {0} does not contain a valid file search result value.", "Result")));
                            break;

                        default:
                            m_manifestErrors.Add(new UnknownAttributeManifestError(attrib));
                            break;
                    }
                }

                if (!resultType.HasValue)
                    m_manifestErrors.Add(new ManifestError(elem, string.Format("A {0} must have a valid result type.", FileSearchVariableName)));
                else
                    entry.Result = resultType.Value;

                if (string.IsNullOrWhiteSpace(entry.Path))
                    m_manifestErrors.Add(new ManifestError(elem, string.Format("A {0} must have a valid search path.", FileSearchVariableName)));

                // FileSearchVariable takes no child elements; each child found is reported as
                // unrecognized.
                foreach (var childNode in elem.Nodes().ExcludeComments())
                    if (ParseElement(childNode, out var childElem))
                        m_manifestErrors.Add(new UnknownElementManifestError(childElem, string.Format("Unrecognized element '{0}'.", childElem.Name)));
            }
            else
                m_manifestErrors.Add(new ManifestError(elem, string.Format("Element '{0}' isn't a {1}.", elem.Name, FileSearchVariableName)));

            return entry;
        }

        /// <summary>
        /// Called once per LoadProduct with EngineVersion; the returned entry must have its Info
        /// object ready, because attribute parsing writes into it at once.
        /// </summary>
        protected abstract TProductEntry CreateProductEntry(int engineVersion);
    }
}
