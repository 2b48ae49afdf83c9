/*
 * Engine contract exposing the logger and the current installation settings such as level, type,
 * directories, hive and exit code. It also gives the data read from the package: file table,
 * product info, variables and directories. Operations load a manifest, resolve variables and
 * strings, estimate size and run the installation, and every event from IInstallationEngineEvents
 * is inherited.
 */
using SelmeTix.Installation.Manifest;
using SelmeTix.Installation.Package;
using SelmeTix.WebFrontend;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace SelmeTix.Installation
{
    public
    interface IInstallationEngine : IInstallationEngineEvents
    {
        ILogger Logger { get; }

        int InstallationLevel { get; set; }
        InstallationType InstallationType { get; set; }
        string InstallationDirectory { get; set; }
        string TargetDirectory { get; }

        IReadOnlyFileTable FileTable { get; }
        IReadOnlyProductInfo ProductInfo { get; }
        bool IsRollingBack { get; }

        InstallationHive Hive { get; set; }

        IReadOnlyDictionary<string,IReadOnlyInstallationVariable> Variables { get; }
        IReadOnlyDictionary<string,IInstallationDirectory> Directories { get; }
        MSIErrorCodes ExitCode { get; set; }

        int ProductID { get; }
        string PackagePath { get; }

        bool RequiresElevation { get; }

        ProductPlatform Platform { get; }

        /// <summary>
        /// Reads the manifest from the package stream for the given header, product ID and package
        /// path; false means it was not loaded.
        /// </summary>
        bool LoadManifest( INDHeader header, int productID, string packagePath, Stream indStream );
        bool TryGetProcessedVariableValue( string id, out string processedValue );
        bool TryGetProcessedVariableValue( string id, out bool processedValue );
        bool TryGetProcessedVariableValue( string id, out int processedValue );
        bool TryGetProcessedVariableValue<T>( string id, out T processedValue ) where T : struct;

        /// <summary>
        /// These overloads differ only in their out type, so callers must declare the out variable
        /// with one of the three interface types; out var is ambiguous and won't compile.
        /// </summary>
        bool TryGetVariable( string id, out IInstallationEngineVariable variable );
        bool TryGetVariable( string id, out IInstallationVariable variable );
        bool TryGetVariable( string id, out IReadOnlyInstallationVariable variable );
        bool AddVariable( IInstallationEngineVariable variable );
        bool ProcessString( string str, out string result );

        MSIErrorCodes RunInstallation( CancellationToken cancel );
        long GetEstimatedInstallationSize( CancellationToken cancel );
        void SetDefaultHiveDirectories();

        InstallationRegistry OpenInstallationRegistry( InstallationHive hive );
        InstallationRegistry OpenInstallationRegistry();
    }
}
