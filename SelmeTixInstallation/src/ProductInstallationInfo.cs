/*
 * Read-only summary of one recorded product: every value is set once by a constructor and exposed
 * through properties with private setters.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace SelmeTix.Installation
{
    /// <summary>
    /// Summary of one product as recorded in its installation registry. Features and Components
    /// are never null.
    /// </summary>
    public class ProductInstallationInfo
    {
        public ProductRegistryInstallationState State { get; private set; }
        public Version Version { get; private set; }
        public IReadOnlyList<Guid> Features { get; private set; }
        public IReadOnlyList<Guid> Components { get; private set; }
        public string InstallationDirectory { get; private set; }
        public int InstallationLevel { get; private set; }
        public ProcessStartInfo PrimaryExeStartInfo { get; private set; }

        /// <summary>
        /// Used when only the state is known: version, directory and start info stay null, the
        /// level is 0 and both lists are empty.
        /// </summary>
        public ProductInstallationInfo(ProductRegistryInstallationState state)
            : this(state, null, null, null, null, 0, null)
        {
        }

        public ProductInstallationInfo(ProductRegistryInstallationState state, Version version, List<Guid> features, List<Guid> components, string installationDirectory, int installationLevel, ProcessStartInfo primaryExeStartInfo)
        {
            State = state;
            Version = version;
            // A null list becomes an empty one so callers can enumerate without checks; a given
            // list is kept as the same object, so later changes to it show through.
            Features = features ?? new List<Guid>();
            Components = components ?? new List<Guid>();
            InstallationDirectory = installationDirectory;
            InstallationLevel = installationLevel;
            PrimaryExeStartInfo = primaryExeStartInfo;
        }
    }
}
