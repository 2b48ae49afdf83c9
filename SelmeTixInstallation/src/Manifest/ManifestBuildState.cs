/*
 * BuildState collects the shared results of a manifest build. It holds the errors, the unique
 * files keyed by hash code, each component keyed by Guid with a task for its serialized actions,
 * and feature-to-component membership. Each collection is guarded by locking on itself, and the
 * accessors return snapshot arrays. AddComponent gives a TaskCompletionSource only to the first
 * caller for each component Guid. WaitForFinished waits for all those tasks, flags any fault and
 * then reports Succeeded. The state also resolves $-delimited variables and checks directory
 * names.
 */
namespace SelmeTix.Installation.Manifest
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Ties a message to the manifest and to the object being built when the problem arose.
    /// </summary>
    public class BuildError
    {
        public string Message { get; private set; }
        public IPlatformManifest Manifest { get; private set; }
        public object BuildObject { get; private set; }

        public BuildError(IPlatformManifest manifest, object buildObj, string message)
        {
            Manifest = manifest;
            BuildObject = buildObj;
            Message = message;
        }
    }

    /// <summary>
    /// Pairs a component with the task that eventually yields its serializable actions.
    /// </summary>
    public class ComponentBuildState
    {
        public ComponentEntry Component { get; private set; }
        public Task<ISerializableAction[]> SerializableActions { get; private set; }

        public ComponentBuildState(ComponentEntry component, Task<ISerializableAction[]> serializableActions)
        {
            Component = component;
            SerializableActions = serializableActions;
        }
    }

    public class BuildState
    {
        /// <summary>
        /// Matches text containing $(name), where the name starts with a letter followed by word
        /// characters; in "a $(Foo1) b" the varname group captures Foo1.
        /// </summary>
        public const string RegexVariableStr = @".*(\$\((?<varname>[a-zA-Z]\w*)\)).*";

        protected List<BuildError> m_buildErrors = new List<BuildError>();
        /// <summary>
        /// Files are identified only by hash code, so two files with the same code are treated as
        /// one.
        /// </summary>
        protected Dictionary<int, ValidatedFileInfo> m_uniqueFiles = new Dictionary<int, ValidatedFileInfo>();
        /// <summary>
        /// Maps each feature Guid to its components, keyed by component Guid.
        /// </summary>
        protected Dictionary<Guid, Dictionary<Guid, ComponentEntry>> m_features = new Dictionary<Guid, Dictionary<Guid, ComponentEntry>>();
        protected Dictionary<Guid, ComponentBuildState> m_components = new Dictionary<Guid, ComponentBuildState>();
        protected IReadOnlyDictionary<string, object> m_namedObjects;
        protected IReadOnlyDictionary<string, IReadOnlyInstallationVariable> m_variables;
        protected VariableStringParser m_variableParser;
        /// <summary>
        /// Set when WaitForFinished sees a faulted task; Succeeded then stays false even when no
        /// error was added.
        /// </summary>
        private AtomicBool m_hasExceptions = new AtomicBool();

        public BuildError[] Errors
        {
            get
            {
                lock (m_buildErrors)
                {
                    // The list is copied under the lock so callers get a stable snapshot while
                    // other threads keep adding errors.
                    return m_buildErrors.ToArray();
                }
            }
        }

        public ValidatedFileInfo[] UniqueFiles
        {
            get
            {
                lock (m_uniqueFiles)
                {
                    return m_uniqueFiles.Values.ToArray();
                }
            }
        }

        public bool Succeeded
        {
            get
            {
                if (m_hasExceptions.Value)
                {
                    return false;
                }
                lock (m_buildErrors)
                {
                    return (m_buildErrors.Count == 0);
                }
            }
        }

        public ComponentBuildState[] Components
        {
            get
            {
                lock (m_components)
                {
                    return m_components.Values.ToArray();
                }
            }
        }

        public IReadOnlyDictionary<string, object> NamedObjects
        {
            get
            {
                // Returned as given at construction, with no lock or copy.
                return m_namedObjects;
            }
        }

        public IReadOnlyDictionary<string, IReadOnlyInstallationVariable> Variables
        {
            get
            {
                return m_variables;
            }
        }

        public BuildState(IReadOnlyDictionary<string, object> namedObjects, IReadOnlyDictionary<string, IReadOnlyInstallationVariable> variables)
        {
            m_namedObjects = namedObjects;
            m_variables = variables;
            m_variableParser = new VariableStringParser(variables);
        }

        public void AddError(BuildError err)
        {
            lock (m_buildErrors)
            {
                m_buildErrors.Add(err);
            }
        }

        public bool HasFile(int hashCode)
        {
            lock (m_uniqueFiles)
            {
                return m_uniqueFiles.ContainsKey(hashCode);
            }
        }

        public bool TryGetFile(int hashCode, out ValidatedFileInfo fileInfo)
        {
            lock (m_uniqueFiles)
            {
                return m_uniqueFiles.TryGetValue(hashCode, out fileInfo);
            }
        }

        public void AddFile(ValidatedFileInfo fileInfo)
        {
            lock (m_uniqueFiles)
            {
                // Unlike AddFileIfNotExists, this overwrites any entry with the same hash code.
                m_uniqueFiles[fileInfo.HashCode] = fileInfo;
            }
        }

        public bool AddFileIfNotExists(ValidatedFileInfo fileInfo)
        {
            lock (m_uniqueFiles)
            {
                // The check and the insert share one lock, so among concurrent callers with the
                // same hash exactly one gets true.
                if (!m_uniqueFiles.ContainsKey(fileInfo.HashCode))
                {
                    m_uniqueFiles[fileInfo.HashCode] = fileInfo;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The first call for a component Guid creates the completion source and returns true; that
        /// caller must complete it, or WaitForFinished waits on it indefinitely. Later calls get
        /// null and false, yet still record feature membership, so a component shared by two
        /// features is built once and listed under both.
        /// </summary>
        public bool AddComponent(FeatureEntry feature, ComponentEntry component, out TaskCompletionSource<ISerializableAction[]> componentActions)
        {
            bool createdActionsSource = true;

            lock (m_components)
            {
                if (m_components.ContainsKey(component.Guid))
                {
                    componentActions = null;
                    createdActionsSource = false;
                }
                else
                {
                    componentActions = new TaskCompletionSource<ISerializableAction[]>();
                    m_components[component.Guid] = new ComponentBuildState(component, componentActions.Task);
                }
            }

            // Taken after the components lock is released, so the two updates are not atomic with
            // each other.
            lock (m_features)
            {
                Dictionary<Guid, ComponentEntry> componentGuidMap;
                if (!m_features.TryGetValue(feature.Guid, out componentGuidMap))
                {
                    componentGuidMap = new Dictionary<Guid, ComponentEntry>();
                    m_features[feature.Guid] = componentGuidMap;
                }
                if (!componentGuidMap.ContainsKey(component.Guid))
                {
                    componentGuidMap[component.Guid] = component;
                }
            }

            return createdActionsSource;
        }

        public void DeleteCompressedFiles()
        {
            lock (m_uniqueFiles)
            {
                // Deletes the compressed copies in parallel while holding the lock; a failure on
                // one file is ignored and does not stop the others.
                Parallel.ForEach(m_uniqueFiles,
                    (KeyValuePair<int, ValidatedFileInfo> pair) =>
                    {
                        try
                        {
                            if (pair.Value.CompressedFileInfo != null)
                            {
                                if (pair.Value.CompressedFileInfo.Exists)
                                {
                                    pair.Value.CompressedFileInfo.Delete();
                                }
                            }
                        }
                        catch (Exception) { }
                    });
            }
        }

        /// <summary>
        /// Waits for all components to finish getting compressed and discovers if any raised exceptions.
        /// </summary>
        /// <returns>True if successful, false otherwise.</returns>
        public bool WaitForFinished()
        {
            ComponentBuildState[] states;
            lock (m_components)
            {
                // Only components registered before this snapshot are waited on.
                states = m_components.Values.ToArray();
            }
            var tasks = new Task<ISerializableAction[]>[states.Length];
            for (int i = 0; i < tasks.Length; i++)
            {
                tasks[i] = states[i].SerializableActions;
            }
            // WaitAll throws AggregateException when any task faulted; it is caught here so the
            // status loop below records the fault.
            try
            {
                Task.WaitAll(tasks);
            }
            catch (AggregateException) { }

            foreach (var task in tasks)
            {
                // Only a Faulted status sets the flag; a canceled task does not.
                if (task.Status == TaskStatus.Faulted)
                {
                    m_hasExceptions.Value = true;
                    break;
                }
            }

            return Succeeded;
        }

        public Guid[] GetFeatureComponents(Guid featureGuid)
        {
            lock (m_features)
            {
                Dictionary<Guid, ComponentEntry> features;
                if (m_features.TryGetValue(featureGuid, out features))
                {
                    return features.Keys.ToArray();
                }
            }
            // An unknown feature gives an empty array rather than null.
            return new Guid[0];
        }

        public bool IsValidDirectory(string directory)
        {
            bool isValid = true;
            // A directory is valid when it is a predefined root, or when a named object with that
            // name is a DirectoryEntry.
            if (!DirectoryEntryCollection.IsPredefinedDirectory(directory))
            {
                if (!NamedObjects.TryGetValue(directory, out object obj) ||
                    !(obj is DirectoryEntry))
                {
                    isValid = false;
                }
            }
            return isValid;
        }

        public bool ProcessString(string str, out string result, VariableParsingErrorDelegate parsingError = null)
        {
            if (string.IsNullOrWhiteSpace(str))
            {
                // Blank input is returned as is, with null turned into "", and counts as success
                // without parsing.
                result = str ?? "";
                return true;
            }
            // Variables are marked with '$' here, while the preprocessor uses '@'.
            return m_variableParser.TryParse(str, '$', out result, parsingError);
        }
    }
}
