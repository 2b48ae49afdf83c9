using System;

namespace SelmeTix.Installation.Package
{
    /// <summary>
    /// A feature as read from a package: its level decides whether an install selects it, and its
    /// component references name the components it installs.
    /// </summary>
    public class INDFeature
    {
        public string DisplayName { get; private set; }
        public string ID { get; private set; }
        public int InstallationLevel { get; private set; }
        public Guid Guid { get; private set; }
        public Guid[] ComponentReferences { get; private set; }
        public InstallationState CurrentInstallationState { get; private set; }

        public INDFeature(string displayName, string id, int installationLevel, Guid guid, Guid[] componentReferences, InstallationState currentInstallationState)
        {
            DisplayName = displayName;
            ID = id;
            InstallationLevel = installationLevel;
            Guid = guid;
            ComponentReferences = componentReferences;
            CurrentInstallationState = currentInstallationState;
        }
    }
}
