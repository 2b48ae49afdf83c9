/*
 * Installs, uninstalls, repairs or upgrades the product described by a binary package, on either a
 * per-user or a machine-wide hive. LoadManifest must run first. It reads the product info, the
 * manifest sections and the file table from the package stream, and fills the variable, directory,
 * dependency, feature and component tables that every later step uses. RunInstallation then
 * dispatches on InstallationType; each operation resolves variables, flattens dependencies and
 * selected features into one ordered action list split into progress blocks, and hands that list
 * to RunActions. RunActions executes the actions through a persistent action log, checks
 * asynchronous validators and rolls back on failure, keeping the log on disk only when rollback
 * fails so Repair can resume from it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SelmeTix.Installation.Actions;
using SelmeTix.Installation.Manifest;
using SelmeTix.Installation.Package;
using SelmeTix.WebFrontend;

namespace SelmeTix.Installation
{
    /// <summary>
    /// Abstract base: derived classes supply the platform, registry access and decoding of
    /// platform-specific actions, and may override the operation methods and hooks such as
    /// OnPreInstall, FinalizeFeatures and OnHiveChanged.
    /// </summary>
    public abstract class InstallationEngineBase_v1 : IInstallationEngine, IInstallationEngineEvents, IDisposable
    {
        /// <summary>
        /// Delimiter passed to the variable parser by ProcessString, ProcessVariable and
        /// TryGetProcessedVariableValue; it marks variable references inside variable values and
        /// other strings.
        /// </summary>
        public const char VariableDelimiter = '$';
        /// <summary>
        /// Written before and after the environment report and the variable dump so those sections
        /// stand out in the log.
        /// </summary>
        public const string LogFileSeparator = "------------------------------------------";
        /// <summary>
        /// Starting value of InstallationLevel. During Install and Upgrade a feature is selected
        /// when its level is at or below InstallationLevel, so at 100 a feature of level 100 is
        /// installed and one of level 150 is not.
        /// </summary>
        public const int DefaultInstallationLevel = 100;
        /// <summary>
        /// Total progress reported to subscribers during an upgrade. The child uninstall is mapped
        /// onto 0 to 536870912 and the following install onto 536870912 to 1073741824, so the bar
        /// runs once across both operations.
        /// </summary>
        private const long MappedMaxProgress = 1073741824;
        /// <summary>
        /// ID given to the progress block that holds the three registry-property actions
        /// BuildFeatures places ahead of the features.
        /// </summary>
        private readonly static Guid RegistryEntriesGuid = new Guid("{5232B9B6-23FD-4BC1-B3FC-B0EE7DC50BA2}");
        /// <summary>
        /// Product info parsed from the package's first block; it supplies the version,
        /// compression, default hive and display name used throughout.
        /// </summary>
        private INDProductInfo m_productInfo;
        /// <summary>
        /// All variables by ID: defaults, manifest variables, directories and file actions.
        /// VariableParser resolves references against this same dictionary.
        /// </summary>
        protected EngineVariableDictionary m_variables;
        /// <summary>
        /// Predefined roots plus every manifest directory, keyed by ID; BuildFeatures also reads it
        /// to emit directory creation actions.
        /// </summary>
        protected Dictionary<string, IInstallationDirectory> m_directories;
        /// <summary>
        /// Components by GUID. Features refer to them by GUID, and those references are only
        /// checked when BuildFeatures resolves them.
        /// </summary>
        private Dictionary<Guid, INDComponent> m_components;
        /// <summary>
        /// Features in manifest order, which is the order BuildFeatures emits their blocks.
        /// </summary>
        private INDFeature[] m_features;
        /// <summary>
        /// Reader over the whole package stream. It stays open after LoadManifest so
        /// CopyPackageToCache can copy the package later, and it is closed in Dispose.
        /// </summary>
        private BinaryReader m_pkgReader;
        /// <summary>
        /// Registry of the hive chosen by CreateInstallationRegistry, Repair or Uninstall; the
        /// operations open product registries through it.
        /// </summary>
        private InstallationRegistry m_hive;
        /// <summary>
        /// File table read from the package right after the manifest body; file and exe package
        /// decoders check hash codes against it.
        /// </summary>
        private FileTable m_fileTable;
        /// <summary>
        /// The predefined InstallDir entry; the InstallationDirectory setter and
        /// SetDefaultHiveDirectories write its value.
        /// </summary>
        private PredefinedDirectory m_installDir;
        /// <summary>
        /// Action log of the running operation, created or loaded by Install, Uninstall or Repair
        /// and then read by RunActions and Rollback.
        /// </summary>
        private ActionLog m_actionLog;
        /// <summary>
        /// What the current-user registry reported about this product at load time, including the
        /// hive it was installed into. Every operation checks its state and version against the
        /// package.
        /// </summary>
        private ProductRegistryInstallationInfo m_productInstallationInfo;
        /// <summary>
        /// Variables that must be executed before values are resolved, kept in manifest order so
        /// ExecuteVariables runs them in that order.
        /// </summary>
        private List<IExecutableVariable> m_executableVariables;
        /// <summary>
        /// Dependencies in manifest order; BuildDependencies turns each one into its own block
        /// ahead of the features.
        /// </summary>
        private List<IDependency> m_dependencies;
        /// <summary>
        /// Backing value for ExitCode, read and written only through Interlocked.
        /// </summary>
        private int m_exitCode;
        /// <summary>
        /// Set when the existing installation is machine-wide or when a decoded dependency or
        /// component action requires elevation.
        /// </summary>
        private bool m_requiresElevation;
        /// <summary>
        /// Set only while Upgrade runs its child uninstall or its own install;
        /// OnUpdateOverallProgress then scales progress into the m_progressRemapper slice.
        /// </summary>
        private bool m_remapProgress;
        private ProgressRemapper m_progressRemapper;

        public abstract ProductPlatform Platform { get; }

        public ILogger Logger { get; private set; }

        /// <summary>
        /// Gets or sets the installation type.
        /// </summary>
        /// <value>The installation type.</value>
        public InstallationType InstallationType { get; set; }

        public int InstallationLevel { get; set; } = DefaultInstallationLevel;

        /// <summary>
        /// Created in LoadManifest over m_variables, so the variable-processing methods depend on
        /// LoadManifest having run.
        /// </summary>
        private VariableStringParser VariableParser { get; set; }

        public IReadOnlyFileTable FileTable
        {
            get { return m_fileTable; }
        }

        public IReadOnlyProductInfo ProductInfo
        {
            get { return m_productInfo; }
        }

        public bool IsRollingBack { get; private set; }

        /// <summary>
        /// The hive is stored as the string value of the InstallationHive variable, so it is
        /// resolved, dumped and recorded in the action log like any other variable.
        /// </summary>
        public InstallationHive Hive
        {
            get
            {
                InstallationHive hive;
                // The processed variable is parsed as an enum. When it is missing or does not
                // parse, the getter falls back to the product's default hive and writes that back,
                // so later reads find it.
                if (TryGetProcessedVariableValue("InstallationHive", out hive))
                {
                    return hive;
                }
                hive = ProductInfo.DefaultHive;
                IInstallationVariable variable;
                if (TryGetVariable("InstallationHive", out variable))
                {
                    variable.Value = hive.ToString();
                }
                else
                {
                    AddVariable(new InstallationVariable("InstallationHive", hive.ToString()));
                }
                return hive;
            }
            set
            {
                IInstallationVariable variable;
                if (TryGetVariable("InstallationHive", out variable))
                {
                    string newValue = value.ToString();
                    // OnHiveChanged fires only when the stored string changes, so setting the same
                    // hive twice raises it once.
                    if (newValue != variable.Value)
                    {
                        variable.Value = newValue;
                        OnHiveChanged(value);
                    }
                }
                else
                {
                    AddVariable(new InstallationVariable("InstallationHive", value.ToString()));
                    OnHiveChanged(value);
                }
            }
        }

        /// <summary>
        /// Returns the processed InstallDir value, with references resolved, or an empty string
        /// when the variable is absent or fails to resolve.
        /// </summary>
        public string InstallationDirectory
        {
            get
            {
                string result;
                if (TryGetProcessedVariableValue("InstallDir", out result))
                {
                    return result;
                }
                return "";
            }
            set
            {
                // The setter stores a raw value on the predefined directory, so
                // CreateDefaultDirectories must have run; before that it throws
                // InvalidOperationException.
                if (m_installDir == null)
                {
                    throw new InvalidOperationException(string.Format("Could not locate variable '{0}'.", "InstallDir"));
                }
                m_installDir.Value = value;
            }
        }

        /// <summary>
        /// Uses a TargetDir variable when one exists and resolves; otherwise it falls back to
        /// InstallationDirectory.
        /// </summary>
        public string TargetDirectory
        {
            get
            {
                string result;
                if (TryGetProcessedVariableValue("TargetDir", out result))
                {
                    return result;
                }
                return InstallationDirectory;
            }
        }

        public IReadOnlyDictionary<string, IReadOnlyInstallationVariable> Variables
        {
            get { return m_variables; }
        }

        public IReadOnlyDictionary<string, IInstallationDirectory> Directories
        {
            get { return m_directories; }
        }

        /// <summary>
        /// Interlocked.Add with 0 reads the value atomically and Interlocked.Exchange writes it, so
        /// the code is read and written as a whole value on any thread.
        /// </summary>
        public MSIErrorCodes ExitCode
        {
            get
            {
                return (MSIErrorCodes)Interlocked.Add(ref m_exitCode, 0);
            }
            set
            {
                Interlocked.Exchange(ref m_exitCode, (int)value);
            }
        }

        public int ProductID { get; private set; }

        public string PackagePath { get; private set; }

        /// <summary>
        /// Also true whenever the current hive is Machine, so choosing the machine hive alone makes
        /// RunInstallation demand an elevated process.
        /// </summary>
        public bool RequiresElevation
        {
            get 
            {
                return m_requiresElevation || Hive == InstallationHive.Machine;
            }
        }

        //
        // Summary:
        //     Can be triggered to display image（s）while the installation is executing.
        public event UpdateActionBlockProgressDelegate BeginFeatureInstallationOperation
        {
            add
            {
                // Each event keeps its handlers in a private delegate field; the matching
                // protected On method logs the event and invokes those handlers.
                m_eventBeginFeatureInstallationOperation = (UpdateActionBlockProgressDelegate)Delegate.Combine(m_eventBeginFeatureInstallationOperation, value);
            }
            remove
            {
                m_eventBeginFeatureInstallationOperation = (UpdateActionBlockProgressDelegate)Delegate.Remove(m_eventBeginFeatureInstallationOperation, value);
            }
        }

        //
        // Summary:
        //     Can be triggered to hide image（s）.
        public event EndActionBlockProgDelegate EndFeatureInstallationOperation
        {
            add
            {
                m_eventEndFeatureInstallationOperation = (EndActionBlockProgDelegate)Delegate.Combine(m_eventEndFeatureInstallationOperation, value);
            }
            remove
            {
                m_eventEndFeatureInstallationOperation = (EndActionBlockProgDelegate)Delegate.Remove(m_eventEndFeatureInstallationOperation, value);
            }
        }
        
        //
        // Summary:
        //     Can be triggered when the engine initiates an installation rollback.
        public event UpdateActionBlockProgressDelegate BeginFeatureRollback
        {
            add
            {
                m_eventBeginFeatureRollback = (UpdateActionBlockProgressDelegate)Delegate.Combine(m_eventBeginFeatureRollback, value);
            }
            remove
            {
                m_eventBeginFeatureRollback = (UpdateActionBlockProgressDelegate)Delegate.Remove(m_eventBeginFeatureRollback, value);
            }
        }
        //
        // Summary:
        //     Triggered when the rollback of a feature finishes.
        public event EndActionBlockProgDelegate EndFeatureRollback
        {
            add
            {
                m_eventEndFeatureRollback = (EndActionBlockProgDelegate)Delegate.Combine(m_eventEndFeatureRollback, value);
            }
            remove
            {
                m_eventEndFeatureRollback = (EndActionBlockProgDelegate)Delegate.Remove(m_eventEndFeatureRollback, value);
            }
        }
        //
        // Summary:
        //     Called when ever the progress of a specific feature changes.
        public event UpdateActionBlockProgressDelegate UpdateFeatureProgress
        {
            add
            {
                m_eventUpdateFeatureProgress = (UpdateActionBlockProgressDelegate)Delegate.Combine(m_eventUpdateFeatureProgress, value);
            }
            remove
            {
                m_eventUpdateFeatureProgress = (UpdateActionBlockProgressDelegate)Delegate.Remove(m_eventUpdateFeatureProgress, value);
            }
        }
        //
        // Summary:
        //     Called when ever the overall installation progress changes.
        public event UpdateOverallProgressDelegate UpdateOverallProgress
        {
            add
            {
                m_eventUpdateOverallProgress = (UpdateOverallProgressDelegate)Delegate.Combine(m_eventUpdateOverallProgress, value);
            }
            remove
            {
                m_eventUpdateOverallProgress = (UpdateOverallProgressDelegate)Delegate.Remove(m_eventUpdateOverallProgress, value);
            }
        }
        //
        // Summary:
        //     Called upon completion of an installation operation.
        public event InstallationOperationCompletedDelegate InstallationOperationCompleted
        {
            add
            {
                m_eventInstallationOperationCompleted = (InstallationOperationCompletedDelegate)Delegate.Combine(m_eventInstallationOperationCompleted, value);
            }
            remove
            {
                m_eventInstallationOperationCompleted = (InstallationOperationCompletedDelegate)Delegate.Remove(m_eventInstallationOperationCompleted, value);
            }
        }
        //
        // Summary:
        //     Called when a package manager starts the installation process.
        public event InstallationOperationBeginDelegate InstallationOperationBegin
        {
            add
            {
                m_eventInstallationOperationBegin = (InstallationOperationBeginDelegate)Delegate.Combine(m_eventInstallationOperationBegin, value);
            }
            remove
            {
                m_eventInstallationOperationBegin = (InstallationOperationBeginDelegate)Delegate.Remove(m_eventInstallationOperationBegin, value);
            }
        }

        /// <summary>
        /// Can be triggered to display image（s）while the installation is executing.
        /// </summary>
        public event UpdateActionBlockProgressDelegate BeginDependencyInstallationOperation
        {
            add
            {
                m_eventBeginDependencyInstallationOperation = (UpdateActionBlockProgressDelegate)Delegate.Combine(m_eventBeginDependencyInstallationOperation, value);
            }
            remove
            {
                m_eventBeginDependencyInstallationOperation = (UpdateActionBlockProgressDelegate)Delegate.Remove(m_eventBeginDependencyInstallationOperation, value);
            }
        }

        /// <summary>
        /// Can be triggered to hide image（s）.
        /// </summary>
        public event EndActionBlockProgDelegate EndDependencyInstallationOperation
        {
            add
            {
                m_eventEndDependencyInstallationOperation = (EndActionBlockProgDelegate)Delegate.Combine(m_eventEndDependencyInstallationOperation, value);
            }
            remove
            {
                m_eventEndDependencyInstallationOperation = (EndActionBlockProgDelegate)Delegate.Remove(m_eventEndDependencyInstallationOperation, value);
            }
        }

        /// <summary>
        /// Can be triggered when the engine initiates an installation rollback.
        /// </summary>
        public event UpdateActionBlockProgressDelegate BeginDependencyRollback
        {
            add
            {
                m_eventDependencyFeatureRollback = (UpdateActionBlockProgressDelegate)Delegate.Combine(m_eventDependencyFeatureRollback, value);
            }
            remove
            {
                m_eventDependencyFeatureRollback = (UpdateActionBlockProgressDelegate)Delegate.Remove(m_eventDependencyFeatureRollback, value);
            }
        }
        
        /// <summary>
        /// Triggered when the rollback of a dependency finishes.
        /// </summary>
        public event EndActionBlockProgDelegate EndDependencyRollback
        {
            add
            {
                m_eventEndDependencyRollback = (EndActionBlockProgDelegate)Delegate.Combine(m_eventEndDependencyRollback, value);
            }
            remove
            {
                m_eventEndDependencyRollback = (EndActionBlockProgDelegate)Delegate.Remove(m_eventEndDependencyRollback, value);
            }
        }

        /// <summary>
        /// Called when ever the progress of a specific dependency changes.
        /// </summary>
        public event UpdateActionBlockProgressDelegate UpdateDependencyProgress
        {
            add
            {
                m_eventUpdateDependencyProgress = (UpdateActionBlockProgressDelegate)Delegate.Combine(m_eventUpdateDependencyProgress, value);
            }
            remove
            {
                m_eventUpdateDependencyProgress = (UpdateActionBlockProgressDelegate)Delegate.Remove(m_eventUpdateDependencyProgress, value);
            }
        }

        /// <summary>
        /// Handler lists behind the events above. Each one is invoked only through its On method,
        /// which catches exceptions thrown by handlers.
        /// </summary>
        private UpdateActionBlockProgressDelegate m_eventBeginFeatureInstallationOperation;
        private EndActionBlockProgDelegate m_eventEndFeatureInstallationOperation;
        private UpdateActionBlockProgressDelegate m_eventBeginFeatureRollback;
        private EndActionBlockProgDelegate m_eventEndFeatureRollback;
        private UpdateActionBlockProgressDelegate m_eventUpdateFeatureProgress;
        private UpdateOverallProgressDelegate m_eventUpdateOverallProgress;
        private InstallationOperationCompletedDelegate m_eventInstallationOperationCompleted;
        private InstallationOperationBeginDelegate m_eventInstallationOperationBegin;

        /// <summary>
        /// The dependency events are raised only through On methods that Upgrade subscribes to its
        /// child engine, so the child's dependency events pass through this engine.
        /// </summary>
        private UpdateActionBlockProgressDelegate m_eventBeginDependencyInstallationOperation;
        private EndActionBlockProgDelegate m_eventEndDependencyInstallationOperation;
        private UpdateActionBlockProgressDelegate m_eventDependencyFeatureRollback;
        private EndActionBlockProgDelegate m_eventEndDependencyRollback;
        private UpdateActionBlockProgressDelegate m_eventUpdateDependencyProgress;

        /// <summary>
        /// Fills the decoder table with the four action IDs this base class decodes itself; other
        /// IDs go to DeserializePlatformAction. The table is protected, so derived classes can add
        /// or replace entries.
        /// </summary>
        private InstallationEngineBase_v1()
        {
            m_actionDeserializers[(ushort)0x0001] = DeserializeFileAction;
            m_actionDeserializers[(ushort)0x0005] = DeserializeExePackage;
            m_actionDeserializers[(ushort)0x0006] = DeserializeSelmeTixPackage;
            m_actionDeserializers[(ushort)0x000A] = DeserializeCreatePrimaryExecutable;
        }

        /// <summary>
        /// Throws ArgumentNullException for a null logger, then logs an environment report. Each
        /// probe that can fail is wrapped, so the report falls back to "&lt;unknown&gt;" instead of
        /// failing construction.
        /// </summary>
        public InstallationEngineBase_v1(ILogger logger)
            : this()
        {
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }
            Logger = logger;

            string entryAssemblyName = "<unknown>";
            string entryAssemblyLocation = "<unknown>";
            string currentAssemblyName = "<unknown>";
            string currentAssemblyLocation = "<unknown>";

            // GetEntryAssembly can return null, for example when the process was started from
            // unmanaged code, and then the placeholders remain.
            try
            {
                var entryAssemly = System.Reflection.Assembly.GetEntryAssembly();
                if (entryAssemly != null)
                {
                    entryAssemblyName = entryAssemly.FullName;
                    entryAssemblyLocation = entryAssemly.Location;
                }
            }
            catch (Exception) { }

            try
            {
                var currentAssembly = System.Reflection.Assembly.GetAssembly(typeof(InstallationEngineBase_v1));
                if (currentAssembly != null)
                {
                    currentAssemblyName = currentAssembly.FullName;
                    currentAssemblyLocation = currentAssembly.Location;
                }
            }
            catch (Exception) { }

            string state = "<unknown>";
            string hive = "<unknown>";
            string version = "<unknown>";

            // Looks up product 0, which BuildDependencies treats as the installer runtime, in the
            // current-user hive. OpenInstallationRegistry is abstract, so this call reaches the
            // derived override before the derived constructor body has run; any failure only
            // leaves the placeholders.
            try
            {
                ProductRegistryInstallationInfo info = OpenInstallationRegistry(InstallationHive.CurrentUser).GetProductInstallationInfo(0);
                hive = info.Hive.ToString();
                state = info.ProductInfo.State.ToString();
                version = info.ProductInfo.Version.ToString();
            }
            catch (Exception) { }

            logger.WriteInfo("Environment Information");
            logger.WriteInfo(LogFileSeparator);

            // WindowsIdentity is disposable, so the identity used for the last five lines is
            // released once the report is written.
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                // A fixed en-US culture keeps the date format the same on every machine.
                logger.WriteInfo(string.Format("Date: {0} UTC", DateTime.UtcNow.ToString("F", new CultureInfo("en-US"))));
                logger.WriteInfo(string.Format("OS: {0}", Environment.OSVersion));
                logger.WriteInfo(string.Format(".NET Framework Version: {0}", System.Runtime.InteropServices.RuntimeEnvironment.GetSystemVersion()));
                logger.WriteInfo(string.Format("LocalApplicationData: {0}", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)));
                logger.WriteInfo(string.Format("ProgramFiles: {0}", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)));
                logger.WriteInfo(string.Format("StartMenu: {0}", Environment.GetFolderPath(Environment.SpecialFolder.StartMenu)));
                logger.WriteInfo(string.Format("CommonStartMenu: {0}", Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu)));
                logger.WriteInfo(string.Format("TempPath: {0}", Path.GetTempPath()));
                logger.WriteInfo(string.Format("InstallationRuntimeState: {0}", state));
                logger.WriteInfo(string.Format("InstallationHive: {0}", hive));
                logger.WriteInfo(string.Format("InstallationVersion: {0}", version));
                logger.WriteInfo(string.Format("Is64BitOperatingSystem: {0}", Environment.Is64BitOperatingSystem));
                logger.WriteInfo(string.Format("Is64BitProcess: {0}", Environment.Is64BitProcess));
                logger.WriteInfo(string.Format("ProcessorCount: {0}", Environment.ProcessorCount));
                logger.WriteInfo(string.Format("HasShutdownStarted: {0}", Environment.HasShutdownStarted));
                logger.WriteInfo(string.Format("CurrentAssemblyName: {0}", currentAssemblyName));
                logger.WriteInfo(string.Format("CurrentAssemblyLocation: {0}", currentAssemblyLocation));
                logger.WriteInfo(string.Format("EntryAssemblyName: {0}", entryAssemblyName));
                logger.WriteInfo(string.Format("EntryAssemblyLocation: {0}", entryAssemblyLocation));
                logger.WriteInfo(string.Format("CommandLine: {0}", Environment.CommandLine));
                logger.WriteInfo(string.Format("CurrentDirectory: {0}", Environment.CurrentDirectory));
                logger.WriteInfo(string.Format("UserInteractive: {0}", Environment.UserInteractive));
                logger.WriteInfo(string.Format("UserName: {0}", Environment.UserName));
                logger.WriteInfo(string.Format("IsElevated: {0}", InstallationUtil.IsElevated));
                // ImpersonationLevel can throw NotImplementedException on some platforms, so only
                // that exception is caught here.
                string impersonationLevel = "<unknown>";
                try { impersonationLevel = identity.ImpersonationLevel.ToString(); }
                catch (NotImplementedException) { }
                logger.WriteInfo(string.Format("ImpersonationLevel: {0}", impersonationLevel));
                logger.WriteInfo(string.Format("IsAnonymous: {0}", identity.IsAnonymous));
                logger.WriteInfo(string.Format("IsGuest: {0}", identity.IsGuest));
                logger.WriteInfo(string.Format("IsSystem: {0}", identity.IsSystem));
                logger.WriteInfo(string.Format("IsAuthenticated: {0}", identity.IsAuthenticated));
            }

            logger.WriteInfo(LogFileSeparator);
        }

        /// <summary>
        /// Goes through the Hive property, which may write the default hive into the variables on
        /// its first read.
        /// </summary>
        public InstallationRegistry OpenInstallationRegistry()
        {
            return OpenInstallationRegistry(Hive);
        }
        
        public abstract InstallationRegistry OpenInstallationRegistry(InstallationHive hive);

        /// <summary>
        /// Chunk IDs are two-byte values. Each manifest section begins with one, and LoadManifest
        /// compares it with the expected section before reading the section.
        /// </summary>
        public static INDChunkID ReadChunkID(BinaryReader rdr)
        {
            return (INDChunkID)rdr.ReadUInt16();
        }

        /// <summary>
        /// Creates the directory table with InstallDir pointing at the local application data
        /// folder. The entry is registered both as a directory, so manifest directories can hang
        /// under it, and as a variable, so m_variables must already exist.
        /// </summary>
        protected virtual void CreateDefaultDirectories()
        {
            m_directories = new Dictionary<string, IInstallationDirectory>();
            m_installDir = new PredefinedDirectory("InstallDir", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            m_directories["InstallDir"] = m_installDir;
            m_variables["InstallDir"] = m_installDir;
        }

        /// <summary>
        /// Returns false with a logged error on malformed input, though a failing action decoder
        /// throws InvalidDataException instead. The stream is consumed in order (product info
        /// block, manifest chunk, file table), so each read relies on the previous one leaving the
        /// position right after it.
        /// </summary>
        public virtual bool LoadManifest(INDHeader header, int productID, string packagePath, Stream indStream)
        {
            Logger.WriteInfo(string.Format("Reading manifest for product {0} at path '{1}'", productID, packagePath));
            if (header.ManifestSize == 0)
            {
                Logger.WriteError("Manifest size must be greater than 0.");
                return false;
            }
            // Seekability is required because CopyPackageToCache later rewinds this stream to copy
            // the package.
            if (!indStream.CanSeek)
            {
                Logger.WriteError("The input stream must be seekable.");
                return false;
            }

            PackagePath = packagePath;
            ProductID = productID;

            // leaveOpen is false, so disposing m_pkgReader in Dispose also closes the caller's
            // stream.
            m_pkgReader = new BinaryReader(indStream, Encoding.UTF8, false);

            // The product info block is read whole and parsed from memory, so parsing it cannot
            // move the package reader partway into the block.
            byte[] productInfoData = new byte[header.ProductInfoSize];
            if (m_pkgReader.Read(productInfoData, 0, productInfoData.Length) != productInfoData.Length)
            {
                Logger.WriteError("Failed to read product info.");
                return false;
            }
            m_productInfo = new INDProductInfo();
            using (MemoryStream productInfoMemStream = new MemoryStream(productInfoData))
            {
                using (BinaryReader productInfoReader = new BinaryReader(productInfoMemStream, Encoding.UTF8, true))
                {
                    if (ReadChunkID(productInfoReader) != INDChunkID.ProductInfo)
                    {
                        Logger.WriteError("Failed to read product info.");
                        return false;
                    }
                    m_productInfo.Deserialize(productInfoReader);
                }
            }

            if (ReadChunkID(m_pkgReader) != INDChunkID.Manifest)
            {
                Logger.WriteError("Failed to read manifest.");
                return false;
            }
            // ManifestSize counts the two-byte chunk ID just read, so the body is two bytes
            // shorter: a header size of 1026 yields a 1024-byte body.
            byte[] manifestData = new byte[header.ManifestSize - 2];
            if (m_pkgReader.Read(manifestData, 0, manifestData.Length) != manifestData.Length)
            {
                Logger.WriteError("Failed to read entire manifest.");
                return false;
            }
            // With GZip compression the body is inflated into a new array. GetBuffer can be longer
            // than the data, so only Length bytes are copied.
            if (m_productInfo.Compression == ProductCompressionType.GZip)
            {
                using (MemoryStream outstream = new MemoryStream())
                {
                    using (var compressedText = new MemoryStream(manifestData))
                    using (var gzip = new System.IO.Compression.GZipStream(compressedText, System.IO.Compression.CompressionMode.Decompress))
                    {
                        InstallationUtil.CopyStream(gzip, outstream);
                    }

                    manifestData = new byte[outstream.Length];
                    Buffer.BlockCopy(outstream.GetBuffer(), 0, manifestData, 0, manifestData.Length);
                }
            }
            // The file table follows the manifest body in the package stream. It must be loaded
            // before the components, because the file and exe package decoders check hash codes
            // against it.
            m_fileTable = SelmeTix.Installation.FileTable.Deserialize(m_pkgReader);
            m_requiresElevation = false;

            using (MemoryStream memStream = new MemoryStream(manifestData))
            {
                using (BinaryReader rdr = new BinaryReader(memStream, Encoding.UTF8, true))
                {
                    // The state of an existing installation comes from the current-user registry
                    // here. It carries the hive the product was installed into, and a machine-wide
                    // installation forces elevation.
                    InstallationRegistry currentUserHive = OpenInstallationRegistry(InstallationHive.CurrentUser);
                    m_productInstallationInfo = currentUserHive.GetProductInstallationInfo(ProductID);
                    if (m_productInstallationInfo.ProductInfo.State != ProductRegistryInstallationState.None)
                    {
                        m_requiresElevation = m_productInstallationInfo.Hive == InstallationHive.Machine;
                    }
                    // These sets stay null when the registry lists nothing, and the feature and
                    // component decoders then mark everything Absent.
                    HashSet<Guid> installedFeatures = null;
                    HashSet<Guid> installedComponents = null;
                    if (m_productInstallationInfo.ProductInfo.Features.Count > 0)
                    {
                        installedFeatures = new HashSet<Guid>(m_productInstallationInfo.ProductInfo.Features);
                    }
                    if (m_productInstallationInfo.ProductInfo.Components.Count > 0)
                    {
                        installedComponents = new HashSet<Guid>(m_productInstallationInfo.ProductInfo.Components);
                    }

                    // Order matters: the parser needs the dictionary, CreateDefaultDirectories
                    // adds InstallDir to it, and the defaults go in before the manifest variables,
                    // so a manifest variable that reuses a default ID is rejected as a duplicate.
                    m_variables = new EngineVariableDictionary();
                    VariableParser = new VariableStringParser(m_variables);
                    CreateDefaultDirectories();
                    LoadDefaultVariables(m_variables);
                    if (ReadChunkID(rdr) != INDChunkID.Variables)
                    {
                        Logger.WriteError("Failed to read manifest variables.");
                        return false;
                    }
                    // Only the sign is checked here; each entry is then validated by its decoder.
                    int variableCount = rdr.ReadInt32();
                    if (variableCount < 0)
                    {
                        Logger.WriteError(string.Format("Invalid number of variabales: {0}", variableCount));
                        return false;
                    }
                    m_executableVariables = new List<IExecutableVariable>();
                    for (int i = 0; i < variableCount; ++i)
                    {
                        IInstallationEngineVariable var = DeserializeVariable(rdr);
                        if (var == null)
                        {
                            Logger.WriteError("Failed to deserialize variable. The manifest may be corrupt.");
                            return false;
                        }
                        if (m_variables.ContainsKey(var.ID))
                        {
                            Logger.WriteError("Duplicate variables with ID " + var.ID);
                            return false;
                        }
                        m_variables[var.ID] = var;

                        // Executable variables also go into a list so ExecuteVariables can run
                        // them in manifest order.
                        IExecutableVariable execVar = var as IExecutableVariable;
                        if (execVar != null)
                        {
                            m_executableVariables.Add(execVar);
                        }
                    }

                    // Dependencies are decoded as actions without component info; an action that
                    // is not an IDependency fails the load.
                    if (ReadChunkID(rdr) != INDChunkID.Dependencies)
                    {
                        Logger.WriteError("Failed to read manifest dependencies.");
                        return false;
                    }
                    int dependencyCount = rdr.ReadInt32();
                    // Each dependency takes at least its two-byte action ID, so a count above half
                    // the remaining bytes is rejected before the list is sized from it.
                    if (!IsCountWithinStream(rdr, dependencyCount, sizeof(ushort)))
                    {
                        Logger.WriteError(string.Format("Invalid number of dependencies: {0}", dependencyCount));
                        return false;
                    }
                    m_dependencies = new List<IDependency>(dependencyCount);
                    for (int i = 0; i < dependencyCount; ++i)
                    {
                        IDependency dependency = DeserializeAction(rdr, null) as IDependency;
                        if (dependency == null)
                        {
                            Logger.WriteError("Failed to deserialize dependency. The manifest may be corrupt.");
                            return false;
                        }
                        m_requiresElevation = m_requiresElevation || dependency.RequiresElevation;
                        m_dependencies.Add(dependency);
                    }

                    if (ReadChunkID(rdr) != INDChunkID.Directories)
                    {
                        Logger.WriteError("Failed to read manifest directories.");
                        return false;
                    }
                    int directoryCount = rdr.ReadInt32();
                    if (directoryCount < 0)
                    {
                        Logger.WriteError(string.Format("Invalid number of directories: {0}", directoryCount));
                        return false;
                    }
                    // DeserializeDirectory registers each entry itself; this loop only checks the
                    // root it returns.
                    for (int i = 0; i < directoryCount; ++i)
                    {
                        IInstallationDirectory directory = DeserializeDirectory(rdr);
                        if (directory == null)
                        {
                            Logger.WriteError("Failed to deserialize directory information.");
                            return false;
                        }
                        // A top-level entry must hang under a predefined directory, which
                        // DeserializeDirectory then returns. An entry with another kind of parent
                        // returns itself and fails here.
                        if (!(directory is PredefinedDirectory))
                        {
                            Logger.WriteError(string.Format("Failed to deserialize directory '{0}'. Root directories must be predefined.", directory.ID));
                            return false;
                        }
                    }

                    if (ReadChunkID(rdr) != INDChunkID.Features)
                    {
                        Logger.WriteError("Failed to read manifest features.");
                        return false;
                    }
                    int featureCount = rdr.ReadInt32();
                    // At least one feature is required, and the count is bounded at one byte per
                    // entry against the remaining manifest.
                    if (featureCount <= 0 || !IsCountWithinStream(rdr, featureCount, 1))
                    {
                        Logger.WriteError(string.Format("Invalid number of features: {0}", featureCount));
                        return false;
                    }
                    m_features = new INDFeature[featureCount];
                    // One 16-byte buffer is reused for the GUIDs in the feature section; Guid is a
                    // value type built from a copy of the bytes, so reuse does not disturb earlier
                    // GUIDs.
                    byte[] guidBuff = new byte[16];
                    for (int i = 0; i < featureCount; ++i)
                    {
                        string displayName = rdr.ReadString();
                        string id = rdr.ReadString();
                        int installationLevel = rdr.ReadInt32();
                        
                        // Stream.Read may return fewer bytes than asked, so each GUID read is
                        // checked against 16.
                        if (rdr.Read(guidBuff, 0, guidBuff.Length) != guidBuff.Length)
                        {
                            Logger.WriteError(string.Format("Invalid number of GUID bytes in feature {0}.", displayName));
                            return false;
                        }
                        Guid featureGuid = new Guid(guidBuff);

                        // validate components existence later

                        int componentReferenceCount = rdr.ReadInt32();
                        // References are bounded at 16 bytes each against the remaining manifest
                        // before the array is allocated.
                        if (!IsCountWithinStream(rdr, componentReferenceCount, guidBuff.Length))
                        {
                            Logger.WriteError(string.Format("Invalid number of component references in feature {0}: {1}", displayName, componentReferenceCount));
                            return false;
                        }
                        Guid[] componentReferences = new Guid[componentReferenceCount];
                        for (int j = 0; j < componentReferenceCount; ++j)
                        {
                            if (rdr.Read(guidBuff, 0, guidBuff.Length) != guidBuff.Length)
                            {
                                Logger.WriteError(string.Format("Invalid number of GUID bytes in component reference for feature {0}.", displayName));
                                return false;
                            }
                            componentReferences[j] = new Guid(guidBuff);
                        }

                        // A feature counts as installed only if the registry listed its GUID.
                        InstallationState featureState = InstallationState.Absent;
                        if (installedFeatures != null && installedFeatures.Contains(featureGuid))
                        {
                            featureState = InstallationState.Installed;
                        }

                        m_features[i] = new INDFeature(displayName, id, installationLevel, featureGuid, componentReferences, featureState);
                    }

                    if (ReadChunkID(rdr) != INDChunkID.Components)
                    {
                        Logger.WriteError("Failed to read manifest components.");
                        return false;
                    }
                    int componentCount = rdr.ReadInt32();
                    // Zero components are allowed; the bound is one byte per entry.
                    if (!IsCountWithinStream(rdr, componentCount, 1))
                    {
                        Logger.WriteError(string.Format("Invalid number of components: {0}", componentCount));
                        return false;
                    }
                    m_components = new Dictionary<Guid, INDComponent>(componentCount);
                    for (int i = 0; i < componentCount; ++i)
                    {
                        // Each component's elevation need is folded into m_requiresElevation, and
                        // a second component with the same GUID fails the load.
                        INDComponent component = DeserializeComponent(rdr, installedComponents);
                        if (component == null)
                        {
                            Logger.WriteError("Failed to deserialize component.");
                            return false;
                        }
                        m_requiresElevation = m_requiresElevation || component.RequiresElevation;
                        if (m_components.ContainsKey(component.Guid))
                        {
                            Logger.WriteError(string.Format("Component has a duplicate GUID of {0}.", component.Guid.ToString()));
                            return false;
                        }
                        m_components[component.Guid] = component;
                    }
                }
            } // using memStream

            // For an existing installation, the registry's hive, directory and level override the
            // defaults. SetDefaultHiveDirectories runs first, so a missing product registry still
            // leaves a suitable InstallDir for that hive.
            if (m_productInstallationInfo.ProductInfo.State != ProductRegistryInstallationState.None)
            {
                Hive = m_productInstallationInfo.Hive;
                SetDefaultHiveDirectories();
                using (ProductInstallationRegistry productRegistry = OpenInstallationRegistry(m_productInstallationInfo.Hive).OpenProductRegistry(ProductID, FileAccess.Read))
                {
                    if (productRegistry != null)
                    {
                        InstallationDirectory = productRegistry.InstallationDirectory;
                        InstallationLevel = productRegistry.InstallationLevel;
                    }
                }
            }
            else
            {
                // Otherwise the product's default hive is used, and InstallDir is reset to that
                // hive's default location.
                Hive = m_productInfo.DefaultHive;
                SetDefaultHiveDirectories();
            }

            return true;
        }

        /// <summary>
        /// Rejects negative counts and, on seekable streams, counts whose minimum encoded size
        /// exceeds the bytes left. With 15 bytes left, 10 entries of 2 bytes (20) fail while 7
        /// entries (14) pass. Non-seekable streams get only the sign check, and the product is
        /// computed in long so it cannot overflow.
        /// </summary>
        private static bool IsCountWithinStream(BinaryReader rdr, int count, int minBytesPerEntry)
        {
            if (count < 0)
            {
                return false;
            }
            Stream stream = rdr.BaseStream;
            return !stream.CanSeek || (long)count * minBytesPerEntry <= stream.Length - stream.Position;
        }

        private IInstallationEngineVariable DeserializeVariable(BinaryReader rdr)
        {
            int varID = rdr.ReadInt32();
            return DeserializeVariable(rdr, varID);
        }

        /// <summary>
        /// Decodes only the file search variable. It reads the ID, path and result type in that
        /// order before validating them, so the fields are consumed even when rejected. Any other
        /// variable type ID returns null, which fails the load unless a derived override decodes
        /// it.
        /// </summary>
        protected virtual IInstallationEngineVariable DeserializeVariable(BinaryReader rdr, int varID)
        {
            if (varID == SharedVariables.FileSearchVariable)
            {
                string id = rdr.ReadString();
                string path = rdr.ReadString();
                Manifest.FileSearchVariableResultType resultType = (Manifest.FileSearchVariableResultType)rdr.ReadByte();
                if (string.IsNullOrWhiteSpace(id))
                {
                    Logger.WriteError("Invalid ID for FileSearchVariable.");
                    return null;
                }
                if (string.IsNullOrWhiteSpace(path))
                {
                    Logger.WriteError(string.Format("Invalid path for FileSearchVariable {0}", id));
                    return null;
                }
                return new FileSearchVariable(id, path, resultType);
            }
            return null;
        }

        protected virtual void LoadDefaultVariables(EngineVariableDictionary variables)
        {
            // Seeds the hive variable with CurrentUser; LoadManifest later replaces it through the
            // Hive setter.
            variables["InstallationHive"] = new InstallationVariable("InstallationHive", InstallationHive.CurrentUser.ToString());
        }

        /// <summary>
        /// Reads a directory entry and, depth-first, its sub-directories before registering itself,
        /// so children are registered before their parent. When the entry names a predefined
        /// parent, the new directory is attached under it and that parent is returned; otherwise
        /// the new directory is returned. Errors return null.
        /// </summary>
        private IInstallationDirectory DeserializeDirectory(BinaryReader rdr)
        {
            string id = rdr.ReadString();
            string relativePath = rdr.ReadString();
            string parentDirectory = rdr.ReadString();
            int subDirectoryCount = rdr.ReadInt32();
            if (!IsCountWithinStream(rdr, subDirectoryCount, 1))
            {
                Logger.WriteError(string.Format("Directory with ID '{0}' has an invalid number of sub-directories: {1}", id, subDirectoryCount));
                return null;
            }
            List<INDDirectory> subDirectories = new List<INDDirectory>(subDirectoryCount);
            for (int i = 0; i < subDirectoryCount; ++i)
            {
                IInstallationDirectory subDir = DeserializeDirectory(rdr);
                INDDirectory packageSubDir = subDir as INDDirectory;
                // A sub-directory must come back as the new package directory itself. One that
                // names a predefined parent returns that parent instead and is rejected.
                if (packageSubDir == null)
                {
                    Logger.WriteError(string.Format("Directory with ID '{0}' contains an invalid sub-directory with ID '{1}'.", id, subDir.ID));
                    return null;
                }
                subDirectories.Add(packageSubDir);
            }
            // IDs must be unique across the table and may not reuse an ID that the run-time
            // predefines.
            if (m_directories.ContainsKey(id))
            {
                Logger.WriteError(string.Format("Directory with ID '{0}' already exists.", id));
                return null;
            }
            if (DirectoryEntryCollection.IsPredefinedDirectory(id))
            {
                Logger.WriteError(string.Format("Directory with ID '{0}' is supplied by the run-time. Duplicates are not allowed.", id));
                return null;
            }
            INDDirectory newDir = new INDDirectory(id, relativePath, subDirectories);
            m_directories[id] = newDir;
            // Directories are also variables, so AddVariable fails when a variable already uses
            // the ID.
            if (!AddVariable(newDir))
            {
                return null;
            }
            if (DirectoryEntryCollection.IsPredefinedDirectory(parentDirectory))
            {
                IInstallationDirectory predefinedDir;
                // The parent must be a predefined ID that is also present in m_directories as a
                // PredefinedDirectory. A predefined name the engine has not created is rejected.
                if (!m_directories.TryGetValue(parentDirectory, out predefinedDir) || !(predefinedDir is PredefinedDirectory))
                {
                    Logger.WriteError(string.Format("Directory with ID '{0}' has an invalid predefined parent directory with ID '{1}'.", id, parentDirectory));
                    return null;
                }
                ((PredefinedDirectory)predefinedDir).AddSubDirectory(newDir);
                return predefinedDir;
            }
            return newDir;
        }

        /// <summary>
        /// Reads the directory ID, the 16-byte GUID, the action count and then each action, giving
        /// every action the component's directory and GUID. The component requires elevation if any
        /// of its actions does, and it is marked Installed when its GUID appears in the registry
        /// set.
        /// </summary>
        public INDComponent DeserializeComponent(BinaryReader rdr, HashSet<Guid> existingComponents)
        {
            string dir = rdr.ReadString();
            bool requiresElevation = false;
            byte[] guidBuff = new byte[16];
            rdr.Read(guidBuff, 0, guidBuff.Length);
            Guid guid = new Guid(guidBuff);
            ComponentInfo info = new ComponentInfo(dir, guid);
            int actionCount = rdr.ReadInt32();
            // Each action takes at least its two-byte ID, which bounds the count before the array
            // is allocated.
            if (!IsCountWithinStream(rdr, actionCount, sizeof(ushort)))
            {
                Logger.WriteError(string.Format("Invalid number of actions in component {0}: {1}", guid, actionCount));
                return null;
            }
            IInstallationAction[] actions = new IInstallationAction[actionCount];
            for (int i = 0; i < actions.Length; ++i)
            {
                // DeserializeAction throws instead of returning null, so a bad action aborts the
                // whole load.
                actions[i] = DeserializeAction(rdr, info);
                requiresElevation = requiresElevation || actions[i].RequiresElevation;
            }
            InstallationState state = InstallationState.Absent;
            if (existingComponents != null && existingComponents.Contains(guid))
            {
                state = InstallationState.Installed;
            }
            return new INDComponent(dir, guid, actions, state, requiresElevation);
        }

        /// <summary>
        /// Decoder signature: the engine, the reader positioned after the action ID, and the owning
        /// component, or null for dependencies.
        /// </summary>
        protected delegate IInstallationAction DeserializeActionDelegate(IInstallationEngine engine, BinaryReader rdr, IComponentInfo component);

        /// <summary>
        /// Action decoders keyed by two-byte action ID, filled in the constructor; IDs missing from
        /// the table fall through to DeserializePlatformAction.
        /// </summary>
        protected Dictionary<ushort, DeserializeActionDelegate> m_actionDeserializers = new Dictionary<ushort, DeserializeActionDelegate>();

        /// <summary>
        /// Carries a component's directory ID and GUID to the actions decoded for it.
        /// </summary>
        protected class ComponentInfo : IComponentInfo
        {
            public string Directory { get; private set; }

            public Guid Guid { get; private set; }

            public ComponentInfo(string directory, Guid guid)
            {
                Directory = directory;
                Guid = guid;
            }
        }

        /// <summary>
        /// Reads the action ID, then dispatches to the table or to the platform hook. A null result
        /// is logged and raised as InvalidDataException, so callers get either an action or an
        /// exception.
        /// </summary>
        private IInstallationAction DeserializeAction(BinaryReader rdr, IComponentInfo info)
        {
            ushort actionID = rdr.ReadUInt16();
            DeserializeActionDelegate actionDeserializer;
            IInstallationAction action;
            if (m_actionDeserializers.TryGetValue(actionID, out actionDeserializer))
            {
                action = actionDeserializer(this, rdr, info);
            }
            else
            {
                action = DeserializePlatformAction(Logger, actionID, rdr);
            }
            if (action == null)
            {
                string msg = string.Format("Failed to deserialize action with ID {0}!", actionID);
                Logger.WriteError(msg);
                throw new InvalidDataException(msg);
            }
            return action;
        }

        /// <summary>
        /// Derived classes decode platform-specific action IDs here and return null for IDs they do
        /// not know.
        /// </summary>
        protected abstract IInstallationAction DeserializePlatformAction(ILogger logger, int actionID, System.IO.BinaryReader rdr);

        /// <summary>
        /// Reads the file ID and name hash and requires the hash in the file table. The action is
        /// registered as a variable so strings can refer to the file by its ID; a duplicate ID is
        /// only logged, and the action is still returned.
        /// </summary>
        private IInstallationAction DeserializeFileAction(IInstallationEngine engine, BinaryReader rdr, IComponentInfo component)
        {
            string id = rdr.ReadString();
            int hashCode = rdr.ReadInt32();
            if (!engine.FileTable.ContainsFileWithName(hashCode))
            {
                engine.Logger.WriteError(string.Format("File with ID '{0}' and hash code {1} could not be located in the file table.", id, hashCode));
                return null;
            }
            ExtractFileAction file = new ExtractFileAction(engine, id, hashCode, component);
            if (!engine.AddVariable(file))
            {
                engine.Logger.WriteError(string.Format("File with ID '{0}' and hash code {1} could not be added to the variable registry due to a duplicate ID.", id, hashCode));
            }
            return file;
        }

        /// <summary>
        /// Reads an application-paths key and then an entry point, in that order.
        /// </summary>
        protected virtual IInstallationAction DeserializeCreatePrimaryExecutable(IInstallationEngine engine, BinaryReader rdr, IComponentInfo component)
        {
            string appPathsKey = rdr.ReadString();
            string entryPoint = rdr.ReadString();
            return new Actions.CreateRegistryPrimaryExecutableAction(appPathsKey, entryPoint);
        }

        /// <summary>
        /// Reads what SelmeTixPackageEntry writes: the dependency's ID, which also serves as its
        /// display name, and the product ID.
        /// </summary>
        private IInstallationAction DeserializeSelmeTixPackage(IInstallationEngine engine, BinaryReader rdr, IComponentInfo component)
        {
            string id = rdr.ReadString();
            int productID = rdr.ReadInt32();
            return new SelmeTixPackageAction(engine, id, id, productID, false);
        }

        /// <summary>
        /// Fields are read in the fixed order the package stores them. A success-code count of zero
        /// selects ExePackageAction.DefaultSuccessReturnCodes; otherwise the codes are read,
        /// bounded at four bytes each. The executable must be present in the file table by hash
        /// code.
        /// </summary>
        protected virtual IDependency DeserializeExePackage(IInstallationEngine engine, BinaryReader rdr, IComponentInfo component)
        {
            string id = rdr.ReadString();
            int hashCode = rdr.ReadInt32();
            Manifest.ExePackageProtocol protocol = (Manifest.ExePackageProtocol)rdr.ReadInt32();
            string displayName = rdr.ReadString();
            string installArgs = rdr.ReadString();
            string repairArgs = rdr.ReadString();
            string uninstallArgs = rdr.ReadString();
            string productGuid = rdr.ReadString();
            string upgradeCode = rdr.ReadString();
            bool isSilent = rdr.ReadBoolean();
            bool forceApplication = rdr.ReadBoolean();
            bool cacheLocally = rdr.ReadBoolean();
            int successCodeCount = rdr.ReadInt32();
            if (!IsCountWithinStream(rdr, successCodeCount, sizeof(int)))
            {
                engine.Logger.WriteError(string.Format("ExePackage with ID '{0}' has an invalid number of success return codes: {1}", id, successCodeCount));
                return null;
            }
            int[] successReturnCodes;
            if (successCodeCount == 0)
            {
                successReturnCodes = ExePackageAction.DefaultSuccessReturnCodes;
            }
            else
            {
                List<int> codes = new List<int>(successCodeCount);
                for (int i = 0; i < successCodeCount; ++i)
                {
                    codes.Add(rdr.ReadInt32());
                }
                successReturnCodes = codes.ToArray();
            }
            if (!engine.FileTable.ContainsFileWithName(hashCode))
            {
                engine.Logger.WriteError(string.Format("ExePackage with ID '{0}' and hash code {1} could not be located in the file table.", id, hashCode));
                return null;
            }
            return new ExePackageAction(id, hashCode, protocol, forceApplication, isSilent, repairArgs, displayName, installArgs, productGuid, uninstallArgs, upgradeCode, cacheLocally, successReturnCodes);
        }

        /// <summary>
        /// Sums the on-disk size of components in features that are selected by level and not yet
        /// installed. The set counts a shared component once: if features A and B both reference
        /// component C, C's size is added a single time. Unknown references are skipped, and
        /// cancellation is checked per feature and per component.
        /// </summary>
        public long GetEstimatedInstallationSize(CancellationToken cancel)
        {
            long estSize = 0;
            var componentInstallLevelMap = new HashSet<Guid>();
            foreach (INDFeature feature in m_features)
            {
                cancel.ThrowIfCancellationRequested();
                if (feature.InstallationLevel <= InstallationLevel && feature.CurrentInstallationState != InstallationState.Installed)
                {
                    foreach (Guid componentRef in feature.ComponentReferences)
                    {
                        INDComponent childComponent;
                        if (m_components.TryGetValue(componentRef, out childComponent) && componentInstallLevelMap.Add(componentRef))
                        {
                            estSize += childComponent.GetEstimatedSizeOnDisk(this, cancel);
                        }
                        cancel.ThrowIfCancellationRequested();
                    }
                }
            }
            return estSize;
        }

        /// <summary>
        /// Hook that runs before an operation. The returned object is disposed when the operation
        /// ends; null, the default, leaves nothing to dispose.
        /// </summary>
        protected virtual IDisposable OnPreInstall() { return null; }

        /// <summary>
        /// Performs the actual installation of a product and groups all of the components
        /// belonging to the product into features.  A registry entry is created for each
        /// feature to marked as being installed so that the operation can be resumed even
        /// across different processes.
        /// </summary>
        /// <param name="cancel">The cancellation token to be be cancelled by the user.</param>
        /// <returns>Installation exit code.</returns>
        public virtual MSIErrorCodes RunInstallation(CancellationToken cancel)
        {
            // Both checks run before OnPreInstall. A rejected run sets ExitCode and returns it
            // without invoking the hook.
            if (RequiresElevation && !InstallationUtil.IsElevated)
            {
                Logger.WriteError(string.Format("Product {0} requires installation to be run within an elevated process.", ProductInfo.DisplayName));
                ExitCode = MSIErrorCodes.Failure;
                return ExitCode;
            }
            if (InstallationUtil.IsRebootRequired)
            {
                Logger.WriteError(string.Format("Could not perform {0} because the system needs to be rebooted.", InstallationType));
                ExitCode = MSIErrorCodes.InstallRejected;
                return ExitCode;
            }
            // Each operation's result becomes ExitCode, which is what RunInstallation returns.
            using (OnPreInstall())
            {
                switch (InstallationType)
                {
                    case Installation.InstallationType.Install:
                        ExitCode = Install(cancel);
                        break;
                    case Installation.InstallationType.Uninstall:
                        ExitCode = Uninstall(cancel);
                        break;
                    case Installation.InstallationType.Modify:
                        throw new NotImplementedException();
                    case Installation.InstallationType.Upgrade:
                        ExitCode = Upgrade(cancel);
                        break;
                    case Installation.InstallationType.Repair:
                        ExitCode = Repair(cancel);
                        break;
                    default:
                        throw new InvalidDataException("Unrecgonized installation type.");
                }
            } // using
            return ExitCode;
        }

        /// <summary>
        /// Resolves the hive from its variable, expanding any references first, and accepts only
        /// Machine or CurrentUser. It opens that registry into m_hive for the operation to use.
        /// </summary>
        protected MSIErrorCodes CreateInstallationRegistry()
        {
            InstallationHive hive;
            if (!TryGetProcessedVariableValue("InstallationHive", out hive))
            {
                Logger.WriteError("Could not locate installation hive from the installation engine.");
                return MSIErrorCodes.InvalidField;
            }
            switch (hive)
            {
                case InstallationHive.Machine:
                case InstallationHive.CurrentUser:
                    m_hive = OpenInstallationRegistry(hive);
                    break;
                default:
                    Logger.WriteError(string.Format("Invalid installation hive: {0}", hive));
                    return MSIErrorCodes.InvalidData;
            }
            return MSIErrorCodes.Success;
        }

        /// <summary>
        /// First runs each executable variable in manifest order, stopping at the first failure,
        /// exception or cancellation and returning a null list. Then it resolves every variable,
        /// logging and collecting each result. Parse failures only set a flag, so all of them are
        /// logged before InvalidData is returned. Callers store the returned list in the action
        /// log.
        /// </summary>
        protected MSIErrorCodes ExecuteVariables(CancellationToken cancel, out List<KeyValuePair<string, string>> processedVariables)
        {
            foreach (var executable in m_executableVariables)
            {
                if (cancel.IsCancellationRequested)
                {
                    Logger.WriteWarning("The user has cancelled the installation operation.");
                    processedVariables = null;
                    return MSIErrorCodes.UserExit;
                }
                try
                {
                    if (!executable.Execute(this))
                    {
                        Logger.WriteError(string.Format("Variable action '{0}' failed.", executable.ID));
                        processedVariables = null;
                        return MSIErrorCodes.Failure;
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteError(e.ToString());
                    processedVariables = null;
                    return MSIErrorCodes.Failure;
                }
            }
            // The dump writes each resolved value between separators; a value that fails to parse
            // is shown unresolved.
            Logger.WriteInfo("Dumping variables");
            Logger.WriteInfo(LogFileSeparator);
            processedVariables = new List<KeyValuePair<string, string>>();
            bool parserError = false;
            foreach (var variable in m_variables)
            {
                string result;
                if (ProcessVariable(variable.Value, out result))
                {
                    Logger.WriteInfo(string.Format("{0} = {1}", variable.Key, result));
                    processedVariables.Add(new KeyValuePair<string, string>(variable.Key, result));
                }
                else
                {
                    Logger.WriteInfo(string.Format("{0} = {1} (failed parsing)", variable.Key, ((IReadOnlyInstallationVariable)variable.Value).Value));
                    parserError = true;
                }
            }
            Logger.WriteInfo(LogFileSeparator);
            if (parserError)
            {
                Logger.WriteError("Failed to parse one or more variables.");
                return MSIErrorCodes.InvalidData;
            }
            return MSIErrorCodes.Success;
        }

        /// <summary>
        /// Uninstalls the installed version with a child engine built from its cached package, then
        /// installs this package; progress from both halves is remapped onto one scale.
        /// </summary>
        protected virtual MSIErrorCodes Upgrade(CancellationToken cancel)
        {
            // The hive is taken from the existing installation before the registry is opened, so
            // the old version is found where it was installed.
            Hive = m_productInstallationInfo.Hive;
            MSIErrorCodes rc = CreateInstallationRegistry();
            if (!InstallationUtil.IsErrorCodeSuccess(rc))
            {
                return rc;
            }
            // Hive was just set from the installation, so for a machine-wide product this check
            // comes down to whether the process is elevated.
            if (m_productInstallationInfo.Hive == InstallationHive.Machine)
            {
                if (Hive != InstallationHive.Machine || !InstallationUtil.IsElevated)
                {
                    Logger.WriteError("Cannot upgrade a machine-wide installation when not running with elevation.");
                    return MSIErrorCodes.InstallRejected;
                }
            }
            if (m_productInstallationInfo.ProductInfo.State == ProductRegistryInstallationState.Partial)
            {
                Logger.WriteError("The product is currently in a corrupt, partially installed state.");
                return MSIErrorCodes.BadConfiguration;
            }
            if (m_productInstallationInfo.ProductInfo.State == ProductRegistryInstallationState.None)
            {
                Logger.WriteError("There is no product to update.");
                return MSIErrorCodes.ProductUninstalled;
            }
            // An installed version that is newer or equal ends the upgrade as a success with
            // nothing done.
            if (m_productInstallationInfo.ProductInfo.Version > m_productInfo.Version)
            {
                Logger.WriteWarning("A newer version of the product is already installed.");
                return MSIErrorCodes.Success;
            }
            if (m_productInstallationInfo.ProductInfo.Version == m_productInfo.Version)
            {
                Logger.WriteInfo("The product is already installed.");
                return MSIErrorCodes.Success;
            }
            string productPath;
            // Opened read-only; only the cache path of the installed version and the installed
            // directory are taken from it, and the new version adopts that directory.
            using (ProductInstallationRegistry productRegistry = m_hive.OpenProductRegistry(ProductID, FileAccess.Read))
            {
                if (!productRegistry.HasPackageInCache(m_productInstallationInfo.ProductInfo.Version))
                {
                    Logger.WriteError("Failed to retrieve package for currently installed version.");
                    return MSIErrorCodes.PackageOpenFailed;
                }
                productPath = productRegistry.GetPathToPackageInCache(m_productInstallationInfo.ProductInfo.Version);
                InstallationDirectory = productRegistry.InstallationDirectory;
            }

            // Uninstall current version
            IInstallationEngine uninstallEngine;
            Logger.WriteInfo("Creating uninstallation child engine.");
            // The child's Dispose disposes its Logger when that is IDisposable, so the child is
            // given a wrapper instead of this engine's logger.
            if (!InstallationEngine.Create(ProductID, productPath, new NonDisposableLoggerWrapper(Logger), out uninstallEngine))
            {
                Logger.WriteError("Failed to create uninstallation engine.");
                return MSIErrorCodes.Failure;
            }
            try
            {
                // The child works in the same hive, and its own elevation needs are checked
                // against the process before it runs.
                uninstallEngine.InstallationType = Installation.InstallationType.Uninstall;
                uninstallEngine.Hive = Hive;
                if (uninstallEngine.RequiresElevation && !InstallationUtil.IsElevated)
                {
                    Logger.WriteError("Elevation mismatch between the current.");
                    return MSIErrorCodes.Failure;
                }
                // Forwarding the child's events through this engine's On methods gives subscribers
                // one stream. The child's begin event goes through a wrapper that announces
                // MappedMaxProgress instead of the child's own maximum.
                uninstallEngine.BeginDependencyInstallationOperation += OnBeginDependencyInstallationOperation;
                uninstallEngine.BeginDependencyRollback += OnBeginDependencyRollback;
                uninstallEngine.BeginFeatureInstallationOperation += OnBeginFeatureInstallationOperation;
                uninstallEngine.BeginFeatureRollback += OnBeginFeatureRollback;
                uninstallEngine.EndDependencyInstallationOperation += OnEndDependencyInstallationOperation;
                uninstallEngine.EndDependencyRollback += OnEndDependencyRollback;
                uninstallEngine.EndFeatureInstallationOperation += OnEndFeatureInstallationOperation;
                uninstallEngine.EndFeatureRollback += OnEndFeatureRollback;
                uninstallEngine.InstallationOperationBegin += ChildEngineWrapper_InstallationOperationBegin;
                uninstallEngine.UpdateDependencyProgress += OnUpdateDependencyProgress;
                uninstallEngine.UpdateFeatureProgress += OnUpdateFeatureProgress;
                uninstallEngine.UpdateOverallProgress += OnUpdateOverallProgress;
                // The child's overall progress is scaled into the first half of MappedMaxProgress.
                // The flag is cleared in finally, even if the child throws.
                m_remapProgress = true;
                m_progressRemapper = new ProgressRemapper(0, MappedMaxProgress / 2, MappedMaxProgress);
                try
                {
                    Logger.WriteInfo("Running child engine to uninstall previous version.");
                    rc = uninstallEngine.RunInstallation(cancel);
                }
                finally
                {
                    m_remapProgress = false;
                }
                if (!InstallationUtil.IsErrorCodeSuccess(rc))
                {
                    Logger.WriteError("Failed to uninstall previous version of the product.");
                    return rc;
                }
                Logger.WriteInfo("Previous version uninstalled.");
            }
            finally
            {
                // The child is disposed whether its uninstall succeeded or not.
                IDisposable disposeable = uninstallEngine as IDisposable;
                if (disposeable != null)
                {
                    disposeable.Dispose();
                }
            }

            // Install
            try
            {
                m_remapProgress = true;
                // The install is scaled into the second half. With a local total of 200 and
                // progress at 50, the report is 536870912 + 0.25 × 536870912 = 671088640 of
                // 1073741824.
                m_progressRemapper = new ProgressRemapper(MappedMaxProgress / 2, MappedMaxProgress, MappedMaxProgress);
                // Product 0 not on the machine hive is moved there and installed through Install,
                // which reads the hive again and opens the machine registry.
                if (ProductID == 0 && Hive != InstallationHive.Machine)
                {
                    Hive = InstallationHive.Machine;
                    SetDefaultHiveDirectories(); // set default installation directory for machine-wide
                    return Install(cancel);
                }
                // Otherwise the product registry is created in the current hive and the package is
                // installed through PerformInstallation directly, without Install's state checks.
                using (ProductInstallationRegistry productRegistry = m_hive.CreateProductRegistry(ProductID))
                {
                    if (productRegistry == null)
                    {
                        Logger.WriteError("Failed to create product registry.");
                        return MSIErrorCodes.Failure;
                    }
                    return PerformInstallation(cancel, productRegistry);
                }
            }
            finally
            {
                m_remapProgress = false;
            }
        }

        /// <summary>
        /// The child announces its own maximum; the parent replaces it with MappedMaxProgress so
        /// subscribers size the bar for both halves.
        /// </summary>
        private void ChildEngineWrapper_InstallationOperationBegin(InstallationType installationType, long maxProgress)
        {
            OnInstallationOperationBegin(MappedMaxProgress);
        }

        /// <summary>
        /// Rejects a partially installed product and an interrupted operation, reports an equal or
        /// newer installation as success, and installs into a newly created product registry.
        /// </summary>
        protected virtual MSIErrorCodes Install(CancellationToken cancel)
        {
            MSIErrorCodes rc = CreateInstallationRegistry();
            if (!InstallationUtil.IsErrorCodeSuccess(rc))
            {
                return rc;
            }
            if (m_productInstallationInfo.ProductInfo.State == ProductRegistryInstallationState.Partial)
            {
                Logger.WriteError("The product is currently in a corrupt, partially installed state.");
                return MSIErrorCodes.BadConfiguration;
            }
            if (m_productInstallationInfo.ProductInfo.State == ProductRegistryInstallationState.Installed)
            {
                // The one installed case let through is product 0 installed per-user that is now
                // being installed machine-wide; every other installed case is compared by version.
                if (m_productInstallationInfo.Hive != InstallationHive.CurrentUser || Hive != InstallationHive.Machine || ProductID != 0)
                {
                    if (m_productInstallationInfo.ProductInfo.Version > m_productInfo.Version)
                    {
                        Logger.WriteWarning("A newer version of the product is already installed.");
                        return MSIErrorCodes.Success;
                    }
                    if (m_productInstallationInfo.ProductInfo.Version == m_productInfo.Version)
                    {
                        Logger.WriteWarning("The product is already installed.");
                        return MSIErrorCodes.Success;
                    }
                    throw new NotImplementedException("Upgrading is not supported yet.");
                }
            }

            using (ProductInstallationRegistry productRegistry = m_hive.CreateProductRegistry(ProductID))
            {
                if (productRegistry == null)
                {
                    Logger.WriteError("Failed to create product registry.");
                    return MSIErrorCodes.Failure;
                }
                // A leftover action log marks an interrupted operation, which Repair handles;
                // Install refuses to run over it.
                if (File.Exists(productRegistry.ActionLogPath))
                {
                    Logger.WriteError("The installation is currently in a partial, interrupted state and may be corrupted.");
                    return MSIErrorCodes.BadConfiguration;
                }
                return PerformInstallation(cancel, productRegistry);
            } // using productRegistry
        }

        /// <summary>
        /// Shared by Install and Upgrade. It caches the package, resolves variables, builds
        /// dependency and then feature actions, checks disk space and runs everything under a new
        /// action log.
        /// </summary>
        private MSIErrorCodes PerformInstallation(CancellationToken cancel, ProductInstallationRegistry productRegistry)
        {
            MSIErrorCodes rc = CopyPackageToCache(productRegistry);
            if (!InstallationUtil.IsErrorCodeSuccess(rc))
            {
                return rc;
            }
            Logger.WriteInfo("Preparing installation...");
            List<KeyValuePair<string, string>> processedVariables;
            rc = ExecuteVariables(cancel, out processedVariables);
            if (!InstallationUtil.IsErrorCodeSuccess(rc))
            {
                return rc; // error already logged
            }
            List<IInstallationAction> actions = new List<IInstallationAction>();
            List<Guid> componentGuidList = new List<Guid>();
            List<Guid> featureGuidList = new List<Guid>();
            List<ActionInstallationBlock> actionBlockList = new List<ActionInstallationBlock>();
            long estSize = 0L;
            long progressMax = 0L;
            // Dependency blocks are built first, so they precede the registry-property block and
            // the feature blocks in the action list.
            BuildDependencies(actions, actionBlockList, ref estSize, ref progressMax);
            rc = BuildFeatures(productRegistry, cancel, actions, ref estSize, ref progressMax, componentGuidList, featureGuidList, actionBlockList, null, null);
            if (!InstallationUtil.IsErrorCodeSuccess(rc))
            {
                return rc;
            }

            if (actions.Count == 0)
            {
                Logger.WriteWarning("Nothing selected for installation.");
                return MSIErrorCodes.Success;
            }

            string installDir;
            if (!TryGetProcessedVariableValue("InstallDir", out installDir))
            {
                Logger.WriteError(string.Format("Failed to retrieve {0}.", "InstallDir"));
                return MSIErrorCodes.InvalidField;
            }
            // Free space is checked on the resolved InstallDir against the sum of the dependency,
            // registry and component size estimates.
            if (!InstallationUtil.DiskHasEnoughSpace(installDir, estSize))
            {
                Logger.WriteError(string.Format("Disk '{0}' does not have enough free space available.", Path.GetPathRoot(installDir)));
                return MSIErrorCodes.Failure;
            }

            if (cancel.IsCancellationRequested)
            {
                Logger.WriteWarning("The user has cancelled the installation operation.");
                return MSIErrorCodes.UserExit;
            }

            Logger.WriteInfo(string.Format("Creating action log at {0}", productRegistry.ActionLogPath));
            bool removeActionLog;
            // The log is also stored in m_actionLog for RunActions and Rollback, and it records
            // the resolved variables and selected GUIDs for a later Repair. CleanupActionLog runs
            // inside the using block, before the log is disposed.
            using (ActionLog actionLog = m_actionLog = ActionLog.Create(InstallationType, productRegistry.ActionLogPath, m_productInfo.Version, processedVariables, featureGuidList, componentGuidList))
            {
                Logger.WriteInfo(string.Format("Created action log at {0}", productRegistry.ActionLogPath));
                rc = RunActions(productRegistry, true, cancel, actions, actionBlockList, progressMax, out removeActionLog);
                CleanupActionLog(productRegistry.ActionLogPath, removeActionLog);
            }
            return rc;
        }

        /// <summary>
        /// Deletes the action log after a successful run or rollback. A kept log makes later
        /// Install and Uninstall runs refuse to start and lets Repair resume from it. A failed
        /// delete is only logged.
        /// </summary>
        private void CleanupActionLog(string actionLogPath, bool deleteActionLog)
        {
            if (deleteActionLog)
            {
                Logger.WriteInfo(string.Format("Deleting action log at '{0}'.", actionLogPath));
                try
                {
                    File.Delete(actionLogPath);
                }
                catch (Exception e)
                {
                    Logger.WriteWarning("Deleting action log failed, the installation was successful but may now be in a corrupt state.");
                    Logger.WriteWarning(e.ToString());
                }
            }
            else
            {
                Logger.WriteInfo(string.Format("Leaving the action log at '{0}'. The product is likely in a corrupt state.", actionLogPath));
            }
        }

        /// <summary>
        /// Copies the whole package stream into the registry cache unless this version is already
        /// cached. The stream is rewound for the copy and its position restored in finally, so
        /// later reads continue from where they were.
        /// </summary>
        private MSIErrorCodes CopyPackageToCache(ProductInstallationRegistry productRegistry)
        {
            if (!productRegistry.HasPackageInCache(m_productInfo.Version))
            {
                Logger.WriteInfo("Copying package to registry cache...");
                long start = m_pkgReader.BaseStream.Position;
                m_pkgReader.BaseStream.Seek(0, SeekOrigin.Begin);
                try
                {
                    if (!productRegistry.PutPackageInCache(m_pkgReader.BaseStream, m_productInfo.Version, null))
                    {
                        Logger.WriteError("Failed to copy package to registry cache.");
                        return MSIErrorCodes.TransformFailure;
                    }
                    else
                    {
                        Logger.WriteInfo("Package copied to registry cache.");
                    }
                }
                finally
                {
                    m_pkgReader.BaseStream.Position = start;
                }
            }
            return MSIErrorCodes.Success;
        }

        /// <summary>
        /// Works in two modes. With an action log on disk it resumes the interrupted operation,
        /// restoring variables and GUID lists from the log. Without one it rebuilds every installed
        /// feature and component of the matching version under a new log.
        /// </summary>
        protected virtual MSIErrorCodes Repair(CancellationToken cancel)
        {
            if (m_productInstallationInfo.ProductInfo.State == ProductRegistryInstallationState.None)
            {
                Logger.WriteError("Can't repair a product that isn't installed.");
                return MSIErrorCodes.Failure;
            }
            if (m_productInstallationInfo.Hive == InstallationHive.Machine)
            {
                if (Hive != InstallationHive.Machine || !InstallationUtil.IsElevated)
                {
                    Logger.WriteError("Cannot repair a machine-wide installation when not running with elevation.");
                    return MSIErrorCodes.InstallRejected;
                }
            }

            // The registry is opened directly from the installation's hive, not through
            // CreateInstallationRegistry.
            Hive = m_productInstallationInfo.Hive;
            m_hive = OpenInstallationRegistry(m_productInstallationInfo.Hive);

            using (ProductInstallationRegistry productRegistry = m_hive.OpenProductRegistry(ProductID, FileAccess.ReadWrite))
            {
                if (productRegistry == null)
                {
                    Logger.WriteError("Failed to open product registry.");
                    return MSIErrorCodes.Failure;
                }

                MSIErrorCodes rc = CopyPackageToCache(productRegistry);
                if (!InstallationUtil.IsErrorCodeSuccess(rc))
                {
                    return rc;
                }

                List<IInstallationAction> actions = new List<IInstallationAction>();
                List<Guid> installedComponents = new List<Guid>();
                List<Guid> installedFeatures = new List<Guid>();
                List<ActionInstallationBlock> actionBlockList = new List<ActionInstallationBlock>();
                HashSet<Guid> repairingFeatures = null;
                HashSet<Guid> repairingComponents = null;
                long estSize = 0L;
                long progressMax = 0L;
                bool containsActionLog = false;

                // A log file that exists but cannot be loaded fails the repair.
                if (File.Exists(productRegistry.ActionLogPath))
                {
                    m_actionLog = ActionLog.Load(productRegistry.ActionLogPath);
                    if (m_actionLog == null)
                    {
                        Logger.WriteError("Failed to open action log.");
                        return MSIErrorCodes.Failure;
                    }
                    containsActionLog = true;
                    Logger.WriteInfo(string.Format("Loaded action log at {0}", productRegistry.ActionLogPath));
                }
                try
                {
                    List<KeyValuePair<string, string>> processedVariables;
                    if (m_actionLog != null)
                    {
                        repairingFeatures = new HashSet<Guid>(m_actionLog.Features);
                        repairingComponents = new HashSet<Guid>(m_actionLog.Components);
                        // The log must come from this package's version.
                        if (m_actionLog.Version != m_productInfo.Version)
                        {
                            Logger.WriteError(string.Format("Version mismatch between the installed version '{0}' and the package version '{1}'.", m_actionLog.Version, m_productInfo.Version));
                            return MSIErrorCodes.ProductVersion;
                        }
                        processedVariables = new List<KeyValuePair<string, string>>(m_actionLog.Variables.Count);
                        Logger.WriteInfo("Dumping variables");
                        Logger.WriteInfo(LogFileSeparator);
                        // Logged values replace writable variables and fill missing ones.
                        // Read-only variables keep their current values, yet the logged pair is
                        // still passed on as processed.
                        foreach (var variable in m_actionLog.Variables)
                        {
                            Logger.WriteInfo(string.Format("{0} = {1}", variable.Key, variable.Value));
                            IInstallationVariable existing;
                            if (m_variables.TryGetValue(variable.Key, out existing))
                            {
                                if (!existing.IsReadOnly)
                                {
                                    existing.Value = variable.Value;
                                }
                            }
                            else
                            {
                                m_variables[variable.Key] = new InstallationVariable(variable.Key, variable.Value);
                            }
                            processedVariables.Add(variable);
                        }
                        Logger.WriteInfo(LogFileSeparator);
                    }
                    else
                    {
                        // Without a log, the installed directory and level are adopted before
                        // variables are executed, so the processed values match the installation.
                        InstallationDirectory = productRegistry.InstallationDirectory;
                        InstallationLevel = productRegistry.InstallationLevel;
                        if (m_productInstallationInfo.ProductInfo.Version != m_productInfo.Version)
                        {
                            Logger.WriteError(string.Format("Version mismatch between the installed version '{0}' and the package version '{1}'.", m_productInstallationInfo.ProductInfo.Version, m_productInfo.Version));
                            return MSIErrorCodes.ProductVersion;
                        }
                        rc = ExecuteVariables(cancel, out processedVariables);
                        if (!InstallationUtil.IsErrorCodeSuccess(rc))
                        {
                            return rc; // error already logged
                        }
                        // The registry's lists of installed features and components decide what is
                        // rebuilt.
                        repairingFeatures = new HashSet<Guid>(productRegistry.GetInstalledFeatures());
                        repairingComponents = new HashSet<Guid>(productRegistry.GetInstalledComponents());
                    }

                    Logger.WriteInfo("Preparing to repair installation...");
                    // For Repair, BuildFeatures selects the features in repairingFeatures and,
                    // since only Uninstall filters components, adds all components of those
                    // features.
                    BuildDependencies(actions, actionBlockList, ref estSize, ref progressMax);
                    rc = BuildFeatures(productRegistry, cancel, actions, ref estSize, ref progressMax, installedComponents, installedFeatures, actionBlockList, repairingFeatures, repairingComponents);
                    if (!InstallationUtil.IsErrorCodeSuccess(rc))
                    {
                        return rc;
                    }

                    if (containsActionLog)
                    {
                        // A resumed uninstall has its lists reversed into uninstall order before
                        // they go to Initialize, together with the actions and a flag that is
                        // false only for a logged uninstall.
                        if (m_actionLog.InstallationType == Installation.InstallationType.Uninstall)
                        {
                            ReverseActions(actions, installedComponents, installedFeatures, actionBlockList);
                        }
                        if (!m_actionLog.Initialize(installedFeatures, installedComponents, actions, m_actionLog.InstallationType != InstallationType.Uninstall))
                        {
                            Logger.WriteError("Failed to initialize action log.");
                            return MSIErrorCodes.Failure;
                        }
                    }

                    if (actions.Count == 0)
                    {
                        Logger.WriteWarning("Nothing selected for repair.");
                        return MSIErrorCodes.Success;
                    }

                    string installDir;
                    if (!TryGetProcessedVariableValue("InstallDir", out installDir))
                    {
                        Logger.WriteError(string.Format("Failed to retrieve {0}.", "InstallDir"));
                        return MSIErrorCodes.InvalidField;
                    }

                    if (cancel.IsCancellationRequested)
                    {
                        Logger.WriteWarning("The user has cancelled the installation operation.");
                        return MSIErrorCodes.UserExit;
                    }

                    // A fresh repair must rebuild exactly the installed set: counts and membership
                    // are compared for both features and components before a new log is created.
                    if (m_actionLog == null)
                    {
                        // verify with installed components and features
                        if (installedFeatures.Count != repairingFeatures.Count)
                        {
                            Logger.WriteError("Feature list mismatch between installed features and features selected to be repaired.");
                            return MSIErrorCodes.InvalidData;
                        }
                        foreach (Guid guid in installedFeatures)
                        {
                            if (!repairingFeatures.Contains(guid))
                            {
                                Logger.WriteError("Feature list mismatch between installed features and features selected to be repaired.");
                                return MSIErrorCodes.UnknownFeature;
                            }
                        }

                        if (installedComponents.Count != repairingComponents.Count)
                        {
                            Logger.WriteError("Component list mismatch between installed components and components selected to be repaired.");
                            return MSIErrorCodes.InvalidData;
                        }
                        foreach (Guid guid in installedComponents)
                        {
                            if (!repairingComponents.Contains(guid))
                            {
                                Logger.WriteError("Component list mismatch between installed components and components selected to be repaired.");
                                return MSIErrorCodes.UnknownComponent;
                            }
                        }

                        //
                        // Create action log
                        Logger.WriteInfo(string.Format("Creating action log at {0}", productRegistry.ActionLogPath));
                        m_actionLog = ActionLog.Create(InstallationType, productRegistry.ActionLogPath, m_productInfo.Version, processedVariables, installedFeatures, installedComponents);
                        Logger.WriteInfo(string.Format("Created action log at {0}", productRegistry.ActionLogPath));
                    }

                    bool removeActionLog;
                    // The logged operation type sets isExecute: false for a resumed uninstall,
                    // true otherwise.
                    rc = RunActions(
                        productRegistry,
                        m_actionLog.InstallationType != InstallationType.Uninstall,
                        cancel,
                        actions,
                        actionBlockList,
                        progressMax,
                        out removeActionLog);
                    CleanupActionLog(productRegistry.ActionLogPath, removeActionLog);

                    // After a resumed uninstall succeeds, the cached package of this version is
                    // removed; a failure there is only logged.
                    if (m_actionLog.InstallationType == InstallationType.Uninstall && InstallationUtil.IsErrorCodeSuccess(rc))
                    {
                        try
                        {
                            if (InstallationUtil.IsErrorCodeSuccess(rc))
                            {
                                productRegistry.DeletePackageFromCache(m_productInfo.Version);
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.WriteWarning(e.ToString());
                        }
                    }

                    return rc;
                }
                finally
                {
                    // Disposes the log, whether loaded or created, on every exit from the try.
                    m_actionLog?.Dispose();
                }
            } // using productRegistry
        }

        /// <summary>
        /// Collects the results of pending validation tasks, then disposes and clears the action
        /// results of the current batch; validatorActionIndices[i] is the position in actionResults
        /// of validator i's action. If rollback is already requested it just waits for all tasks
        /// and logs their errors; otherwise it polls, and any failure sets rollback.
        /// </summary>
        private void FlushValidators(List<bool> validatorHasResult, List<IActionLogResult> actionResults, List<int> validatorActionIndices, List<Task<MSIErrorCodes>> validators, ref bool rollback)
        {
            if (rollback)
            {
                // wait for remaining validators to finish before rollback
                try
                {
                    Task.WaitAll(validators.ToArray());
                }
                catch (AggregateException e)
                {
                    Logger.WriteError(e.ToString());
                }
            }
            else if (validators.Count > 0)
            {
                // Checks each pending task in turn, marking it once it has a result, and pauses
                // 100 ms between passes until none is still running.
                bool allCompleted;
                do
                {
                    allCompleted = true;
                    for (int i = 0; i < validators.Count; ++i)
                    {
                        if (!validatorHasResult[i])
                        {
                            // A faulted validator forces rollback, and it sets a generic Failure
                            // only when ExitCode still holds a success code.
                            if (validators[i].IsFaulted)
                            {
                                validatorHasResult[i] = true;
                                Logger.WriteError(validators[i].Exception.ToString());
                                rollback = true;
                                if (InstallationUtil.IsErrorCodeSuccess(ExitCode))
                                {
                                    ExitCode = MSIErrorCodes.Failure;
                                }
                            }
                            else if (validators[i].IsCompleted)
                            {
                                validatorHasResult[i] = true;
                                // A non-success result sets both rollback and ExitCode. A success
                                // is written to the action log as the action's validation status,
                                // and errors from that write are only logged.
                                if (!InstallationUtil.IsErrorCodeSuccess(validators[i].Result))
                                {
                                    rollback = true;
                                    ExitCode = validators[i].Result;
                                }
                                else
                                {
                                    try
                                    {
                                        actionResults[validatorActionIndices[i]].WriteValidationStatusToActionLog();
                                    }
                                    catch (Exception e)
                                    {
                                        Logger.WriteWarning(e.ToString());
                                    }
                                }
                            }
                            else
                            {
                                allCompleted = false;
                            }
                        }
                    }
                    if (!allCompleted)
                    {
                        Thread.Sleep(DefaultInstallationLevel);
                    }
                }
                while (!allCompleted);
            }
            // The three validator lists are cleared together so their indices stay aligned for the
            // next batch. Results are disposed whether validation passed or not.
            validators.Clear();
            validatorActionIndices.Clear();
            validatorHasResult.Clear();
            foreach (var actionResult in actionResults)
            {
                IDisposable disposeable = actionResult as IDisposable;
                if (disposeable != null)
                {
                    try { disposeable.Dispose(); }
                    catch (Exception e2)
                    {
                        Logger.WriteWarning(string.Format("Error disposing action result:{0}{1}", Environment.NewLine, e2));
                    }
                }
            }
            actionResults.Clear();
        }

        /// <summary>
        /// Runs actions from the log's current position, raising block and overall progress,
        /// collecting validators and rolling back on failure. deleteActionLog is true when nothing
        /// was rolled back or the rollback succeeded. actionBlockList must be non-empty and its
        /// blocks must cover the actions in order.
        /// </summary>
        private MSIErrorCodes RunActions(ProductInstallationRegistry productRegistry, bool isExecute, CancellationToken cancel, IReadOnlyList<IInstallationAction> actions, IReadOnlyList<ActionInstallationBlock> actionBlockList, long progressMax, out bool deleteActionLog)
        {
            // Validate actions
            List<Task<MSIErrorCodes>> validators = new List<Task<MSIErrorCodes>>();
            List<int> validatorActionIndices = new List<int>();
            List<IActionLogResult> actionResults = new List<IActionLogResult>();
            List<bool> validatorHasResult = new List<bool>();

            Logger.WriteInfo(string.Format("Beginning installation operation '{0}'...", InstallationType));

            // During Upgrade the begin event comes from the child engine, forwarded with
            // MappedMaxProgress, so the parent's own run does not raise it again.
            if (InstallationType != Installation.InstallationType.Upgrade)
            {
                OnInstallationOperationBegin(progressMax);
            }
            PlatformInstallationContext context = new PlatformInstallationContext(this, productRegistry, progressMax, cancel);
            bool rollback = false;
            int actionBlockIndex = 0;
            // Blocks are entered in list order, and actionBlockIndex tracks the current block for
            // Rollback.
            context.CurrentActionBlock = actionBlockList[0];
            if (m_actionLog.CurrentActionIndex >= 0)
            {
                // When resuming, progress for finished actions is replayed without running them,
                // crossing block ends along the way. With CurrentActionIndex 4 and blocks [0,3)
                // and [3,8): actions 0 to 2 fill block 0; at 3 that block ends and block 1 starts
                // from zero; actions 3 and 4 fill it; block 1 then begins at the accumulated
                // overall progress.
                for (int i = 0; i <= m_actionLog.CurrentActionIndex; ++i)
                {
                    if (i >= context.CurrentActionBlock.ActionNonInclusiveEndIndex)
                    {
                        context.CurrentActionBlock.EndInstallation();
                        ++actionBlockIndex;
                        context.CurrentActionBlock = actionBlockList[actionBlockIndex];
                        context.FeatureProgress = 0;
                    }
                    IInstallationAction nextAction = actions[i];
                    context.ProgressState.ActionMaxProgress = nextAction.GetProgressMaximum(this);
                    context.FeatureProgress += context.ProgressState.ActionMaxProgress;
                    context.OverallProgress += context.ProgressState.ActionMaxProgress;
                }
                context.CurrentActionBlock.BeginInstallation(context.OverallProgress);
            }
            else
            {
                context.CurrentActionBlock.BeginInstallation(0);
            }
            // Starts one past the last action the log recorded.
            for (int actionIndex = m_actionLog.CurrentActionIndex + 1; actionIndex < actions.Count && !rollback; ++actionIndex)
            {
                try
                {
                    // Cancellation is checked before each action and handled as a failure with
                    // UserExit, so completed actions are rolled back.
                    if (cancel.IsCancellationRequested)
                    {
                        Logger.WriteWarning("The user has cancelled the installation operation.");
                        ExitCode = MSIErrorCodes.UserExit;
                        rollback = true;
                        break;
                    }
                    // Crossing a block end closes the old block and opens the next with zero
                    // feature progress; inside a block, the block's progress is refreshed.
                    if (actionIndex >= context.CurrentActionBlock.ActionNonInclusiveEndIndex)
                    {
                        context.CurrentActionBlock.EndInstallation();
                        ++actionBlockIndex;
                        context.CurrentActionBlock = actionBlockList[actionBlockIndex];
                        context.FeatureProgress = 0;
                        context.CurrentActionBlock.BeginInstallation(0);
                    }
                    else
                    {
                        context.CurrentActionBlock.UpdateProgress(context.FeatureProgress);
                    }
                    OnUpdateOverallProgress(context.OverallProgress, progressMax);
                    IInstallationAction nextAction = actions[actionIndex];
                    context.ProgressState.ActionMaxProgress = nextAction.GetProgressMaximum(this);
                    IActionLogResult logResult = null;
                    // Actions flagged FlushValidators wait for all earlier validations first. A
                    // failure found there sets rollback, which ends the loop after this iteration.
                    if (nextAction.FlushValidators)
                    {
                        // Flush validators
                        FlushValidators(validatorHasResult, actionResults, validatorActionIndices, validators, ref rollback);
                    }
                    try
                    {
                        // The action's progress is reset so the context callback and the padding
                        // below start from zero.
                        context.ProgressState.ActionCurrentProgress = 0;
                        logResult = m_actionLog.PerformAction(isExecute, nextAction, context);
                    }
                    catch (Exception e)
                    {
                        Logger.WriteError(e.ToString());
                    }
                    // A null result, from a caught exception, or a non-success result stops the
                    // loop. The result's code becomes ExitCode, or Failure when there is no
                    // result.
                    if (logResult == null || !InstallationUtil.IsResultSuccess(logResult))
                    {
                        rollback = true;
                        ExitCode = logResult != null ? logResult.Result : MSIErrorCodes.Failure;
                        break;
                    }
                    // Reboot codes are kept. An initiated reboot replaces the current code, while
                    // reboot-required replaces only a plain Success, so it cannot mask an
                    // initiated reboot.
                    if (logResult.Result == MSIErrorCodes.SuccessRebootInitiated || (ExitCode == MSIErrorCodes.Success && logResult.Result == MSIErrorCodes.SuccessRebootRequired))
                    {
                        ExitCode = logResult.Result;
                    }
                    // If the action reported less than its maximum, progress jumps to the maximum
                    // so the totals stay consistent: an action with maximum 100 that reported 60
                    // is shown at 100 before the counters advance by 100.
                    if (context.ProgressState.ActionCurrentProgress < context.ProgressState.ActionMaxProgress)
                    {
                        context.ProgressState.ActionCurrentProgress = context.ProgressState.ActionMaxProgress;
                        context.CurrentActionBlock.UpdateProgress(context.FeatureProgress + context.ProgressState.ActionCurrentProgress);
                        OnUpdateOverallProgress(context.OverallProgress + context.ProgressState.ActionCurrentProgress, progressMax);
                    }
                    context.FeatureProgress += context.ProgressState.ActionMaxProgress;
                    context.OverallProgress += context.ProgressState.ActionMaxProgress;
                    // Validation runs as a task alongside later actions. Its index into
                    // actionResults is recorded so FlushValidators can find the matching result.
                    if ((logResult.Flags & InstallationActionResultFlags.RequiresValidation) == InstallationActionResultFlags.RequiresValidation)
                    {
                        validators.Add(logResult.ExecuteValidation(this));
                        validatorActionIndices.Add(actionResults.Count);
                        validatorHasResult.Add(false);
                    }
                    actionResults.Add(logResult);
                }
                catch (Exception e)
                {
                    Logger.WriteError(e.ToString());
                    rollback = true;
                    ExitCode = MSIErrorCodes.Failure;
                    break;
                }
            }
            // Remaining validators are flushed after the loop, so a late validation failure still
            // triggers rollback.
            context.CurrentActionBlock.EndInstallation();
            // Flush validators
            FlushValidators(validatorHasResult, actionResults, validatorActionIndices, validators, ref rollback);
            // A failed rollback keeps the action log on disk.
            if (rollback)
            {
                deleteActionLog = Rollback(ref actionBlockIndex, actionBlockList, context);

            }
            else
            {
                deleteActionLog = true;
            }
            OnInstallationOperationCompleted(ExitCode);
            return ExitCode;
        }

        /// <summary>
        /// Appends the registry-property block and then, for each selected feature, one block of
        /// directory creations, component actions, component markers and a feature marker. Sizes
        /// and progress maxima go into the running totals, and GUIDs into the lists recorded in the
        /// action log. The installed sets select what Uninstall and Repair process and may be null
        /// for Install and Upgrade.
        /// </summary>
        private MSIErrorCodes BuildFeatures(ProductInstallationRegistry productRegistry, CancellationToken cancel, List<IInstallationAction> actions, ref long estimatedInstallationSize, ref long progressMax, List<Guid> componentGuidList, List<Guid> featureGuidList, List<ActionInstallationBlock> actionBlockList, HashSet<Guid> installedFeatures, HashSet<Guid> installedComponents)
        {
            // Add actions
            HashSet<Guid> componentInstallLevelMap = new HashSet<Guid>();
            // IDs of directories already given a CreateDirectoryAction during this build, so each
            // directory is created once.
            HashSet<string> mockupCreatedDirectories = new HashSet<string>();
            LinkedList<IInstallationDirectory> parentDirectories = new LinkedList<IInstallationDirectory>();
            // These write the install directory, version and level into the product registry,
            // which LoadManifest and the other operations read back.
            IInstallationAction[] builtInRegistryEntriesActions =
            {
                new CreateRegistryInstallationDirectoryAction(productRegistry, InstallationDirectory),
                new CreateRegistryVersionAction(productRegistry, ProductInfo.Version),
                new CreateRegistryInstallationLevelAction(productRegistry, InstallationLevel),
            };
            AddActionsToBlockList(
                "Registry properties", RegistryEntriesGuid.ToString(),
                builtInRegistryEntriesActions,
                actions,
                actionBlockList,
                ref estimatedInstallationSize,
                ref progressMax);
            foreach (INDFeature feature in m_features)
            {
                if (cancel.IsCancellationRequested)
                {
                    Logger.WriteWarning("The user has cancelled the installation operation.");
                    return MSIErrorCodes.UserExit;
                }
                bool exec;
                switch (InstallationType)
                {
                    case Installation.InstallationType.Install:
                    case Installation.InstallationType.Upgrade:
                        exec = feature.InstallationLevel <= InstallationLevel;
                        break;
                    case Installation.InstallationType.Uninstall:
                    case Installation.InstallationType.Repair:
                        // For Uninstall and Repair the passed set decides, so it must not be null
                        // for these types.
                        exec = installedFeatures.Contains(feature.Guid);
                        break;
                    default:
                        Logger.WriteError(string.Format("Installation type {0} has not been implemented yet.", InstallationType));
                        return MSIErrorCodes.CallNotImplemented;
                }

                if (exec)
                {
                    Logger.WriteInfo(string.Format("Feature {0} selected for installation.", feature.DisplayName));
                    // Add a block
                    int actionBlockStart = actions.Count;
                    long actionBlockMaxProgress = 0L;
                    foreach (Guid componentRef in feature.ComponentReferences)
                    {
                        if (cancel.IsCancellationRequested)
                        {
                            Logger.WriteWarning("The user has cancelled the installation operation.");
                            return MSIErrorCodes.UserExit;
                        }
                        INDComponent childComponent;
                        if (!m_components.TryGetValue(componentRef, out childComponent))
                        {
                            Logger.WriteError(string.Format("Failed to locate component {0} for feature {1}.", componentRef.ToString(), feature.DisplayName));
                            return MSIErrorCodes.UnknownComponent;
                        }
                        // A component shared by several features is added under the first selected
                        // feature only; later features skip it.
                        if (!componentInstallLevelMap.Add(componentRef))
                        {
                            continue;// component already added
                        }
                        // Uninstall handles only the components the registry lists as installed;
                        // the other types take every component of the feature.
                        if (InstallationType != Installation.InstallationType.Uninstall || installedComponents.Contains(childComponent.Guid))
                        {
                            Logger.WriteInfo(string.Format("Component {0} selected for installation.", childComponent.Guid.ToString()));
                            bool failedComponent = false;
                            foreach (string componentDir in childComponent.GetDirectories())
                            {
                                IInstallationDirectory mapDir;
                                if (!m_directories.TryGetValue(componentDir, out mapDir))
                                {
                                    Logger.WriteError(string.Format("Failed to locate directory {0} for component {1}.", childComponent.Directory, childComponent.Guid.ToString()));
                                    failedComponent = true;
                                    continue;
                                }
                                // Walks up from the component's directory until it reaches one
                                // already created, or the root, inserting at the front so creation
                                // runs parent first. With InstallDir > Bin > Plugins, a first
                                // component in Plugins yields InstallDir, Bin, Plugins, and a
                                // later one in Bin yields nothing.
                                parentDirectories.Clear();
                                while (mapDir != null && mockupCreatedDirectories.Add(mapDir.ID))
                                {
                                    parentDirectories.AddFirst(mapDir);
                                    mapDir = mapDir.Parent;
                                }
                                foreach (IInstallationDirectory createDirDir in parentDirectories)
                                {
                                    AddActionToList(actions, ref progressMax, ref actionBlockMaxProgress, new CreateDirectoryAction(createDirDir.FullPath));
                                }
                            }
                            // All missing directories of a component are logged before the build
                            // fails with InvalidField.
                            if (failedComponent)
                            {
                                return MSIErrorCodes.InvalidField;
                            }
                            estimatedInstallationSize += childComponent.GetEstimatedSizeOnDisk(this, cancel);
                            // The component's actions are added as a group, with their progress
                            // taken from the component's total rather than from each action.
                            long componentMaxProgress = childComponent.GetProgressMaximum(this);
                            progressMax += componentMaxProgress;
                            actionBlockMaxProgress += componentMaxProgress;
                            actions.AddRange(childComponent.Actions);
                            // InstallComponentAction follows the component's own actions, and
                            // InstallFeatureAction follows all components of the feature, so each
                            // marker comes after the work it records; ReverseActions puts the
                            // markers first for Uninstall.
                            AddActionToList(actions, ref progressMax, ref actionBlockMaxProgress, new InstallComponentAction(childComponent.Guid, m_directories[childComponent.Directory].FullPath));
                            componentGuidList.Add(childComponent.Guid);
                        }
                    }
                    AddActionToList(actions, ref progressMax, ref actionBlockMaxProgress, new InstallFeatureAction(feature.Guid));
                    featureGuidList.Add(feature.Guid);
                    // The block covers [actionBlockStart, actions.Count). A feature whose
                    // components were all taken by earlier features still gets a block for its
                    // feature marker.
                    actionBlockList.Add(new FeatureInstallationInfo(feature.DisplayName, feature.ID, actionBlockStart, actions.Count, actionBlockMaxProgress, this));
                }
            }
            // Derived classes may append further actions or blocks through FinalizeFeatures before
            // the list is used.
            return FinalizeFeatures(productRegistry, cancel, actions, ref estimatedInstallationSize, ref progressMax, componentGuidList, featureGuidList, actionBlockList, installedFeatures, installedComponents);
        }

        protected virtual MSIErrorCodes FinalizeFeatures(ProductInstallationRegistry productRegistry, CancellationToken cancel, List<IInstallationAction> actions, ref long estimatedInstallationSize, ref long progressMax, List<Guid> componentGuidList, List<Guid> featureGuidList, List<ActionInstallationBlock> actionBlockList, HashSet<Guid> installedFeatures, HashSet<Guid> installedComponents)
        {
            return MSIErrorCodes.Success;
        }

        /// <summary>
        /// Each manifest dependency becomes its own single-action block, in manifest order. If none
        /// of them is a package action for product 0 and this is not product 0, an implicit package
        /// action for product 0 is appended after them.
        /// </summary>
        private void BuildDependencies(List<IInstallationAction> actions, List<ActionInstallationBlock> actionBlockList, ref long estimatedInstallationSize, ref long progressMax)
        {
            IDependency confirmedMSIDependency = null;
            for (int i = 0; i < m_dependencies.Count; ++i)
            {
                IDependency dependency = m_dependencies[i];
                AddSingleActionBlockToList(dependency.DisplayName, dependency.ID, dependency, actions, actionBlockList, ref estimatedInstallationSize, ref progressMax);
                SelmeTixPackageAction inpkg = dependency as SelmeTixPackageAction;
                // An explicit dependency on product 0 suppresses the implicit one added below.
                if (inpkg != null && inpkg.ProductID == 0)
                {
                    confirmedMSIDependency = inpkg;
                }
            }
            if (confirmedMSIDependency == null && ProductID != 0)
            {
                // If no dependency on the installer runtime was specified and it's not the runtime itself we need to install it
                SelmeTixPackageAction inpkg = new SelmeTixPackageAction(this, "", "I-Novae Installer", 0, true);
                AddSingleActionBlockToList(inpkg.DisplayName, inpkg.ID, inpkg, actions, actionBlockList, ref estimatedInstallationSize, ref progressMax);
            }
        }

        /// <summary>
        /// Adds one action as its own block spanning [start, start + 1), adding its size and
        /// progress to the totals.
        /// </summary>
        protected void AddSingleActionBlockToList(string blockName, string blockID, IInstallationAction action, List<IInstallationAction> actions, List<ActionInstallationBlock> actionBlockList, ref long estimatedInstallationSize, ref long progressMax)
        {
            long actionBlockMax = 0L;
            int actionBlockStart = actions.Count;
            estimatedInstallationSize += action.GetEstimatedSizeOnDisk(this);
            AddActionToList(actions, ref progressMax, ref actionBlockMax, action);
            actionBlockList.Add(new FeatureInstallationInfo(blockName, blockID, actionBlockStart, actionBlockStart + 1, actionBlockMax, this));
        }

        /// <summary>
        /// Adds a sequence of actions as one block spanning from the first added to the last; an
        /// empty sequence yields an empty block.
        /// </summary>
        protected void AddActionsToBlockList(string blockName, string blockID, IEnumerable<IInstallationAction> actionsToAdd, List<IInstallationAction> actions, List<ActionInstallationBlock> actionBlockList, ref long estimatedInstallationSize, ref long progressMax)
        {
            long actionBlockMax = 0L;
            int actionBlockStart = actions.Count;
            foreach (IInstallationAction action in actionsToAdd)
            {
                estimatedInstallationSize += action.GetEstimatedSizeOnDisk(this);
                AddActionToList(actions, ref progressMax, ref actionBlockMax, action);
            }
            actionBlockList.Add(new FeatureInstallationInfo(blockName, blockID, actionBlockStart, actions.Count, actionBlockMax, this));
        }
        
        /// <summary>
        /// Removes a fully installed product whose version matches this package exactly. It undoes
        /// the recorded features and components in reverse order under a new action log and deletes
        /// the cached package on success.
        /// </summary>
        protected virtual MSIErrorCodes Uninstall(CancellationToken cancel)
        {
            MSIErrorCodes rc = CreateInstallationRegistry();
            if (!InstallationUtil.IsErrorCodeSuccess(rc))
            {
                return rc;
            }

            // A machine-wide product can be removed only from an elevated process whose hive is
            // also Machine.
            if (m_productInstallationInfo.Hive == InstallationHive.Machine)
            {
                if (Hive != InstallationHive.Machine || !InstallationUtil.IsElevated)
                {
                    Logger.WriteError("Cannot uninstall a machine-wide installation when not running with elevation.");
                    return MSIErrorCodes.InstallRejected;
                }
            }
            if (m_productInstallationInfo.ProductInfo.State == ProductRegistryInstallationState.Partial)
            {
                Logger.WriteError("The product is currently in a corrupt, partially installed state.");
                return MSIErrorCodes.BadConfiguration;
            }
            // Once Partial is ruled out, any state other than Installed means there is nothing to
            // remove, and success is returned.
            if (m_productInstallationInfo.ProductInfo.State != ProductRegistryInstallationState.Installed)
            {
                Logger.WriteInfo("The product has already been uninstalled.");
                return MSIErrorCodes.Success;
            }
            if (m_productInstallationInfo.ProductInfo.Version != m_productInfo.Version)
            {
                Logger.WriteInfo(string.Format("The version of the package ({0}) being used to uninstall the product does not match the version of the installed product ({1}).", m_productInfo.Version, m_productInstallationInfo.ProductInfo.Version));
                return MSIErrorCodes.ProductVersion;
            }
            // reopen registry in proper hive if necessary.
            if (Hive != m_productInstallationInfo.Hive || m_hive.Hive != m_productInstallationInfo.Hive)
            {
                Hive = m_productInstallationInfo.Hive;
                m_hive = OpenInstallationRegistry(m_productInstallationInfo.Hive);
            }

            // Opened for reading and writing; an existing action log means an interrupted
            // operation, which has to go through Repair first.
            using (ProductInstallationRegistry productRegistry = m_hive.OpenProductRegistry(ProductID, FileAccess.ReadWrite))
            {
                if (productRegistry == null)
                {
                    Logger.WriteError("Failed to open product registry.");
                    return MSIErrorCodes.Failure;
                }
                if (File.Exists(productRegistry.ActionLogPath))
                {
                    Logger.WriteError("The installation is currently in a partial, interrupted state and may be corrupted.");
                    return MSIErrorCodes.BadConfiguration;
                }
                // The installed directory is set before variables are resolved, so directory
                // values point at the installation being removed.
                InstallationDirectory = productRegistry.InstallationDirectory;
                Logger.WriteInfo("Preparing uninstallation...");
                List<KeyValuePair<string, string>> processedVariables;
                rc = ExecuteVariables(cancel, out processedVariables);
                if (!InstallationUtil.IsErrorCodeSuccess(rc))
                {
                    return rc; // error already logged
                }

                // Only these registry sets select features and components, so parts the package
                // defines but the registry does not list are left alone.
                HashSet<Guid> installedFeatures = new HashSet<Guid>(productRegistry.GetInstalledFeatures());
                HashSet<Guid> installedComponents = new HashSet<Guid>(productRegistry.GetInstalledComponents());
                List<IInstallationAction> actions = new List<IInstallationAction>();
                List<Guid> componentGuidList = new List<Guid>();
                List<Guid> featureGuidList = new List<Guid>();
                List<ActionInstallationBlock> actionBlockList = new List<ActionInstallationBlock>();
                long estSize = 0L;
                long progressMax = 0L;
                BuildDependencies(actions, actionBlockList, ref estSize, ref progressMax);
                rc = BuildFeatures(productRegistry, cancel, actions, ref estSize, ref progressMax, componentGuidList, featureGuidList, actionBlockList, installedFeatures, installedComponents);
                if (!InstallationUtil.IsErrorCodeSuccess(rc))
                {
                    return rc;
                }

                if (cancel.IsCancellationRequested)
                {
                    Logger.WriteWarning("The user has cancelled the installation operation.");
                    return MSIErrorCodes.UserExit;
                }

                // Reversing after the build makes the feature blocks run from last to first, with
                // each feature marker before its components, and the dependency blocks run at the
                // end.
                ReverseActions(actions, componentGuidList, featureGuidList, actionBlockList);

                Logger.WriteInfo(string.Format("Creating action log at {0}", productRegistry.ActionLogPath));
                bool actionLogDeletable;
                using (ActionLog actionLog = m_actionLog = ActionLog.Create(InstallationType, productRegistry.ActionLogPath, m_productInfo.Version, processedVariables, featureGuidList, componentGuidList))
                {
                    Logger.WriteInfo(string.Format("Created action log at {0}", productRegistry.ActionLogPath));
                    // Runs with isExecute false, the same value Repair passes when resuming a
                    // logged uninstall.
                    rc = RunActions(productRegistry, false, cancel, actions, actionBlockList, progressMax, out actionLogDeletable);
                    CleanupActionLog(productRegistry.ActionLogPath, actionLogDeletable);
                }
                // The cached package is deleted only after a successful run; an error during
                // deletion is logged as a warning.
                try
                {
                    if (InstallationUtil.IsErrorCodeSuccess(rc))
                    {
                        productRegistry.DeletePackageFromCache(m_productInfo.Version);
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteWarning(e.ToString());
                }
                return rc;
            }
        }

        /// <summary>
        /// Reverses the action list, both GUID lists and the block order, then passes the total
        /// count so each block can map its index range onto the reversed list.
        /// </summary>
        private static void ReverseActions(List<IInstallationAction> actions, List<Guid> componentGuidList, List<Guid> featureGuidList, List<ActionInstallationBlock> actionBlockList)
        {
            componentGuidList.Reverse();
            featureGuidList.Reverse();
            actionBlockList.Reverse();
            actions.Reverse();
            foreach (ActionInstallationBlock block in actionBlockList)
            {
                block.Reverse(actions.Count);
            }
        }

        /// <summary>
        /// Adds the action's progress maximum to both the overall total and the current block's
        /// total before appending it.
        /// </summary>
        private void AddActionToList(List<IInstallationAction> actions, ref long progressMax, ref long actionBlockMaxProgress, IInstallationAction action)
        {
            long actionMaxProgress = action.GetProgressMaximum(this);
            progressMax += actionMaxProgress;
            actionBlockMaxProgress += actionMaxProgress;
            actions.Add(action);
        }

        /// <summary>
        /// Undoes logged actions from the failed one back to the first, stepping back through
        /// blocks and counting progress down. It returns true only when each undo succeeds; a
        /// failed undo or an exception returns false, which keeps the action log for Repair.
        /// </summary>
        private bool Rollback(ref int actionBlockIndex, IReadOnlyList<ActionInstallationBlock> actionBlockList, PlatformInstallationContext context)
        {
            // Setting IsRollingBack makes the context's progress callback count down.
            context.IsRollingBack = true;
            context.CurrentActionBlock = actionBlockList[actionBlockIndex];
            Logger.WriteInfo("Rolling back installation...");
            IActionLogResult actionLogResult;
            try
            {
                // The block where the failure happened begins its rollback from the progress
                // reached by the failed action.
                context.CurrentActionBlock.BeginRollback(context.ProgressState.ActionCurrentProgress);
                // The failed action's undo result is not checked: an action that never completed
                // has nothing to undo and reports failure.
                m_actionLog.UndoCurrentAction(context);
                while (m_actionLog.CurrentActionIndex >= 0)
                {
                    // When the log's index falls before the current block's start, that block ends
                    // and the previous one begins with its feature progress at its full maximum.
                    if (context.CurrentActionBlock.ActionStartIndex > m_actionLog.CurrentActionIndex)
                    {
                        context.CurrentActionBlock.EndRollback();
                        --actionBlockIndex;
                        context.CurrentActionBlock = actionBlockList[actionBlockIndex];
                        context.FeatureProgress = context.CurrentActionBlock.MaxProgress;
                        context.CurrentActionBlock.BeginRollback(context.ProgressState.ActionCurrentProgress);
                    }
                    IInstallationAction nextAction = m_actionLog.LastAction;
                    context.ProgressState.ActionMaxProgress = nextAction.GetProgressMaximum(this);
                    // Current progress starts at the maximum, and the context callback lowers it
                    // as the undo reports progress.
                    context.ProgressState.ActionCurrentProgress = context.ProgressState.ActionMaxProgress;
                    actionLogResult = m_actionLog.UndoCurrentAction(context);
                    if (!InstallationUtil.IsResultSuccess(actionLogResult))
                    {
                        Logger.WriteError(string.Format("Rollback has failed with error code {0} and the installation may be in a corrupt state.", actionLogResult.Result.ToString()));
                        context.CurrentActionBlock.EndRollback();
                        return false;
                    }
                    // The counters drop by the whole action maximum after each successful undo.
                    // Progress events are raised only if part of the action's progress was left
                    // unreported.
                    context.FeatureProgress -= context.ProgressState.ActionMaxProgress;
                    context.OverallProgress -= context.ProgressState.ActionMaxProgress;
                    if (context.ProgressState.ActionCurrentProgress > 0)
                    {
                        context.CurrentActionBlock.UpdateProgress(context.FeatureProgress);
                        OnUpdateOverallProgress(context.OverallProgress, context.ProgressMax);
                    }
                    // Undo results that ask for validation are not validated; only a warning is
                    // logged.
                    if ((actionLogResult.Flags & InstallationActionResultFlags.RequiresValidation) == InstallationActionResultFlags.RequiresValidation)
                    {
                        Logger.WriteWarning("Validation not currently supported during Rollback.");
                    }
                }
                context.CurrentActionBlock.EndRollback();
            }
            catch (Exception e)
            {
                Logger.WriteError("Rollback has failed and the installation may be in a corrupted state:");
                Logger.WriteError(e.ToString());
                return false;
            }
            return true;
        }


        /// <summary>
        /// Three views of the same dictionary, for callers that need the engine, writable or
        /// read-only variable type.
        /// </summary>
        public bool TryGetVariable(string id, out IInstallationEngineVariable variable)
        {
            return m_variables.TryGetValue(id, out variable);
        }

        public bool TryGetVariable(string id, out IInstallationVariable variable)
        {
            return m_variables.TryGetValue(id, out variable);
        }

        public bool TryGetVariable(string id, out IReadOnlyInstallationVariable variable)
        {
            return m_variables.TryGetValue(id, out variable);
        }

        /// <summary>
        /// Expands variable references in an arbitrary string. Parser errors are logged with the
        /// variable name and the whole string, and the return value tells whether parsing
        /// succeeded.
        /// </summary>
        public bool ProcessString(string str, out string result)
        {
            VariableParsingErrorDelegate onError = new VariableParsingErrorDelegate((varName, message) =>
            {
                Logger.WriteError(string.Format("Error processing variable '{0}' within string '{1}':{2}{3}", varName, str, Environment.NewLine, message));
            });
            return VariableParser.TryParse(str, VariableDelimiter, out result, onError);
        }

        /// <summary>
        /// Passes the variable's own ID to the parser along with its value;
        /// TryGetProcessedVariableValue passes only the value.
        /// </summary>
        public bool ProcessVariable(IReadOnlyInstallationVariable variable, out string result)
        {
            VariableParsingErrorDelegate onError = new VariableParsingErrorDelegate((varName, message) =>
            {
                Logger.WriteError(string.Format("Error processing variable '{0}' within root variable ({1} = {2}):{3}{4}", varName, variable.ID, variable.Value, Environment.NewLine, message));
            });
            return VariableParser.TryParse(variable.ID, variable.Value, VariableDelimiter, out result, onError);
        }

        /// <summary>
        /// Resolves a variable by ID. It returns false with a null value when the ID is unknown,
        /// and false when parsing fails.
        /// </summary>
        public bool TryGetProcessedVariableValue(string id, out string processedValue)
        {
            IReadOnlyInstallationVariable variable;
            if (m_variables.TryGetValue(id, out variable))
            {
                VariableParsingErrorDelegate onError = new VariableParsingErrorDelegate((varName, message) =>
                {
                    Logger.WriteError(string.Format("Error processing variable '{0}' within root variable ({1} = {2}):{3}{4}", varName, variable.ID, variable.Value, Environment.NewLine, message));
                });
                return VariableParser.TryParse(variable.Value, VariableDelimiter, out processedValue, onError);
            }
            processedValue = null;
            return false;
        }

        /// <summary>
        /// bool.TryParse accepts True or False in any letter case, so a value resolving to "true"
        /// yields true and "yes" fails.
        /// </summary>
        public bool TryGetProcessedVariableValue(string id, out bool processedValue)
        {
            string val;
            if (!TryGetProcessedVariableValue(id, out val))
            {
                processedValue = false;
                return false;
            }
            return bool.TryParse(val, out processedValue);
        }

        /// <summary>
        /// int.TryParse uses the current culture, so "42" yields 42 and "4.2" fails.
        /// </summary>
        public bool TryGetProcessedVariableValue(string id, out int processedValue)
        {
            string val;
            if (!TryGetProcessedVariableValue(id, out val))
            {
                processedValue = 0;
                return false;
            }
            return int.TryParse(val, out processedValue);
        }

        /// <summary>
        /// T must be an enum type, as Enum.TryParse requires. Parsing is case-sensitive and also
        /// accepts numeric strings.
        /// </summary>
        public bool TryGetProcessedVariableValue<T>(string id, out T processedValue)
            where T : struct
        {
            string val;
            if (!TryGetProcessedVariableValue(id, out val))
            {
                processedValue = default(T);
                return false;
            }
            return Enum.TryParse(val, out processedValue);
        }

        /// <summary>
        /// Disposes the logger when it is IDisposable, then the package reader, which closes the
        /// package stream, and then the file table.
        /// </summary>
        public void Dispose()
        {
            (Logger as IDisposable)?.Dispose();
            m_pkgReader.Dispose();
            m_fileTable.Dispose();
        }

        /// <summary>
        /// Rejects and logs a second variable with an existing ID; directories and file actions are
        /// registered through this method too.
        /// </summary>
        public bool AddVariable(IInstallationEngineVariable variable)
        {
            if (m_variables.ContainsKey(variable.ID))
            {
                Logger.WriteError(string.Format("Variable with ID '{0}' already exists.", variable.ID));
                return false;
            }
            m_variables[variable.ID] = variable;
            return true;
        }

        /// <summary>
        /// Each On method logs where applicable and invokes its handlers inside a catch-all, so an
        /// exception in a subscriber does not interrupt the installation.
        /// </summary>
        protected virtual void OnBeginFeatureInstallationOperation(string id, string displayName, long currentProgress, long maxProgress)
        {
            Logger.WriteInfo(string.Format("Beginning installation of feature '{0}' with ID '{1}'...", displayName, id));
            if (m_eventBeginFeatureInstallationOperation != null)
            {
                try
                {
                    m_eventBeginFeatureInstallationOperation(id, displayName, currentProgress, maxProgress);
                }
                catch (Exception) { }
            }
        }

        protected virtual void OnEndFeatureInstallationOperation(string id, string displayName)
        {
            Logger.WriteInfo(string.Format("Finished installation of feature '{0}' with ID '{1}'.", displayName, id));
            if (m_eventEndFeatureInstallationOperation != null)
            {
                try
                {
                    m_eventEndFeatureInstallationOperation(id, displayName);
                }
                catch (Exception) { }
            }
        }

        protected virtual void OnBeginFeatureRollback(string id, string displayName, long currentProgress, long maxProgress)
        {
            Logger.WriteInfo(string.Format("Rolling back installation of feature '{0}' with ID '{1}'...", displayName, id));
            if (m_eventBeginFeatureRollback != null)
            {
                try
                {
                    m_eventBeginFeatureRollback(id, displayName, currentProgress, maxProgress);
                }
                catch (Exception) { }
            }
        }

        protected virtual void OnEndFeatureRollback(string id, string displayName)
        {
            Logger.WriteInfo(string.Format("Rollback of feature '{0}' with ID '{1}' complete.", displayName, id));
            if (m_eventEndFeatureRollback != null)
            {
                try
                {
                    m_eventEndFeatureRollback(id, displayName);
                }
                catch (Exception) { }
            }
        }

        protected virtual void OnUpdateFeatureProgress(string id, string displayName, long currentProgress, long maxProgress)
        {
            if (m_eventUpdateFeatureProgress != null)
            {
                try
                {
                    m_eventUpdateFeatureProgress(id, displayName, currentProgress, maxProgress);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// During an upgrade, progress is scaled into the current slice of MappedMaxProgress. With
        /// maxProgress 200 and currentProgress 50 in the first half, 50 / 200 × 536870912 =
        /// 134217728 is reported against 1073741824.
        /// </summary>
        protected virtual void OnUpdateOverallProgress(long currentProgress, long maxProgress)
        {
            if (m_eventUpdateOverallProgress != null)
            {
                try
                {
                    if (m_remapProgress)
                    {
                        currentProgress = 
                            (long)((double)(currentProgress) / maxProgress * (m_progressRemapper.Maximum - m_progressRemapper.Minimum)) +
                            m_progressRemapper.Minimum;
                        m_eventUpdateOverallProgress(currentProgress, m_progressRemapper.MaxProgress);
                    }
                    else
                    {
                        m_eventUpdateOverallProgress(currentProgress, maxProgress);
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Logs the final code and passes it to subscribers together with the operation type.
        /// </summary>
        protected virtual void OnInstallationOperationCompleted(MSIErrorCodes completionState)
        {
            Logger.WriteInfo(string.Format("Installation operation completed with state '{0}'.", completionState));
            if (m_eventInstallationOperationCompleted != null)
            {
                try
                {
                    m_eventInstallationOperationCompleted(InstallationType, completionState);
                }
                catch (Exception) { }
            }
        }

        protected virtual void OnInstallationOperationBegin(long maxProgress)
        {
            if (m_eventInstallationOperationBegin != null)
            {
                try
                {
                    m_eventInstallationOperationBegin(InstallationType, maxProgress);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// This class calls it only as a forwarded handler of an upgrade's child engine; the
        /// engine's own blocks raise the feature events.
        /// </summary>
        protected virtual void OnBeginDependencyInstallationOperation(string id, string displayName, long currentProgress, long maxProgress)
        {
            Logger.WriteInfo(string.Format("Beginning installation of dependency '{0}' with ID '{1}'...", displayName, id));
            if (m_eventBeginDependencyInstallationOperation != null)
            {
                try
                {
                    m_eventBeginDependencyInstallationOperation(id, displayName, currentProgress, maxProgress);
                }
                catch (Exception) { }
            }
        }

        protected virtual void OnEndDependencyInstallationOperation(string id, string displayName)
        {
            Logger.WriteInfo(string.Format("Finished installation of dependency '{0}' with ID '{1}'.", displayName, id));
            if (m_eventEndDependencyInstallationOperation != null)
            {
                try
                {
                    m_eventEndDependencyInstallationOperation(id, displayName);
                }
                catch (Exception) { }
            }
        }

        protected virtual void OnBeginDependencyRollback(string id, string displayName, long currentProgress, long maxProgress)
        {
            Logger.WriteInfo(string.Format("Rolling back installation of dependency '{0}' with ID '{1}'...", displayName, id));
            if (m_eventDependencyFeatureRollback != null)
            {
                try
                {
                    m_eventDependencyFeatureRollback(id, displayName, currentProgress, maxProgress);
                }
                catch (Exception) { }
            }
        }

        protected virtual void OnEndDependencyRollback(string id, string displayName)
        {
            Logger.WriteInfo(string.Format("Rollback of dependency '{0}' with ID '{1}' complete.", displayName, id));
            if (m_eventEndDependencyRollback != null)
            {
                try
                {
                    m_eventEndDependencyRollback(id, displayName);
                }
                catch (Exception) { }
            }
        }

        protected virtual void OnUpdateDependencyProgress(string id, string displayName, long currentProgress, long maxProgress)
        {
            if (m_eventUpdateDependencyProgress != null)
            {
                try
                {
                    m_eventUpdateDependencyProgress(id, displayName, currentProgress, maxProgress);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Sets the installation directories to their default values.
        /// </summary>
        public virtual void SetDefaultHiveDirectories()
        {
            // Sets InstallDir from the current hive: the local application data folder for
            // CurrentUser and the program files directory for Machine. Any other hive throws
            // NotSupportedException.
            switch (Hive)
            {
                case InstallationHive.CurrentUser:
                    m_installDir.Value = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    break;
                case InstallationHive.Machine:
                    m_installDir.Value = InstallationUtil.ProgramFilesDirectory;
                    break;
                default:
                    throw new NotSupportedException("Invalid installation hive: " + Hive);
            }
        }

        /// <summary>
        /// Progress block that turns block callbacks into the engine's feature events. Every block
        /// this class builds, dependency and registry blocks included, is of this type.
        /// </summary>
        protected class FeatureInstallationInfo : ActionInstallationBlock
        {
            public string ID { get; private set; }

            private InstallationEngineBase_v1 m_engine;

            public FeatureInstallationInfo(string displayName, string id, int actionStartIndex, int actionNonInclusiveEndIndex, long maxProgress, InstallationEngineBase_v1 engine)
                : base(actionStartIndex, actionNonInclusiveEndIndex, maxProgress, displayName)
            {
                ID = id;
                m_engine = engine;
            }

            public override void BeginInstallation(long currentProgress)
            {
                m_engine.OnBeginFeatureInstallationOperation(ID, DisplayName, currentProgress, MaxProgress);
            }

            public override void EndInstallation()
            {
                m_engine.OnEndFeatureInstallationOperation(ID, DisplayName);
            }

            public override void UpdateProgress(long currentProgress)
            {
                m_engine.OnUpdateFeatureProgress(ID, DisplayName, currentProgress, MaxProgress);
            }

            public override void BeginRollback(long currentProgress)
            {
                m_engine.OnBeginFeatureRollback(ID, DisplayName, currentProgress, MaxProgress);
            }

            public override void EndRollback()
            {
                m_engine.OnEndFeatureRollback(ID, DisplayName);
            }
        }

        /// <summary>
        /// Progress of the action being run or undone, shared by RunActions, Rollback and the
        /// context's progress callback.
        /// </summary>
        protected class ActionProgressState
        {
            public long ActionCurrentProgress { get; set; }
            public long ActionMaxProgress { get; set; }
        }

        /// <summary>
        /// Called from the Hive setter after the stored value changes.
        /// </summary>
        protected virtual void OnHiveChanged(InstallationHive newHive) { }

        /// <summary>
        /// Per-run context given to actions; it routes each action's progress reports into block
        /// and overall progress through the engine.
        /// </summary>
        protected class PlatformInstallationContext : InstallationContext
        {
            private InstallationEngineBase_v1 m_installEngine;

            public long ProgressMax { get; private set; }

            public long FeatureProgress { get; set; }

            public long OverallProgress { get; set; }

            public ActionInstallationBlock CurrentActionBlock { get; set; }

            public ActionProgressState ProgressState { get; } = new ActionProgressState();

            public bool IsRollingBack { get; set; }

            public PlatformInstallationContext(InstallationEngineBase_v1 engine, ProductInstallationRegistry registry, long progressMax, CancellationToken cancel)
                : base(engine, registry, cancel)
            {
                m_installEngine = engine;
                ProgressDelegate = UpdateOverallProgress;
                ProgressMax = progressMax;
            }

            /// <summary>
            /// Going forward, the block shows FeatureProgress + current and the total shows
            /// OverallProgress + current. During rollback the values count down: undoing an action
            /// with maximum 100 that reports 30 leaves ActionCurrentProgress at 70 and shows
            /// OverallProgress − 30.
            /// </summary>
            private void UpdateOverallProgress(long currentProgress, long maxProgress)
            {
                if (IsRollingBack)
                {
                    ProgressState.ActionCurrentProgress = maxProgress - currentProgress;
                    CurrentActionBlock.UpdateProgress(FeatureProgress - currentProgress);
                    m_installEngine.OnUpdateOverallProgress(OverallProgress - currentProgress, ProgressMax);
                }
                else
                {
                    CurrentActionBlock.UpdateProgress(FeatureProgress + currentProgress);
                    m_installEngine.OnUpdateOverallProgress(OverallProgress + currentProgress, ProgressMax);
                    ProgressState.ActionCurrentProgress = currentProgress;
                }
            }
        }

        /// <summary>
        /// Progress slice for Upgrade: local progress is scaled into the range Minimum to Maximum,
        /// and MaxProgress is the total reported to subscribers.
        /// </summary>
        private struct ProgressRemapper
        {
            public long Minimum;
            public long Maximum;
            public long MaxProgress;

            public ProgressRemapper(long min, long max, long maxProgress)
            {
                Minimum = min;
                Maximum = max;
                MaxProgress = maxProgress;
            }
        }
    }
}
