using SelmeTix.Installation.Actions;
using System;
using System.Collections.Generic;
using System.Threading;

namespace SelmeTix.Installation.Package
{
    /// <summary>
    /// A component as read from a package: the directory it installs into and the actions that
    /// install it.
    /// </summary>
    public class INDComponent : IComponentInfo
    {
        /// <summary>
        /// The ID of the directory the component installs into.
        /// </summary>
        public string Directory { get; private set; }
        public Guid Guid { get; private set; }
        public IInstallationAction[] Actions { get; private set; }
        public InstallationState CurrentInstallationState { get; private set; }
        public bool RequiresElevation { get; private set; }

        public INDComponent(string directory, Guid guid, IInstallationAction[] actions, InstallationState currentInstallationState, bool requiresElevation)
        {
            Directory = directory;
            Guid = guid;
            Actions = actions;
            CurrentInstallationState = currentInstallationState;
            RequiresElevation = requiresElevation;
        }

        /// <summary>
        /// The IDs of the component's own directory and of every directory its actions use.
        /// </summary>
        public IEnumerable<string> GetDirectories()
        {
            yield return Directory;
            foreach (IInstallationAction action in Actions)
            {
                foreach (string directory in action.GetDirectories())
                {
                    yield return directory;
                }
            }
        }

        public long GetEstimatedSizeOnDisk(IInstallationEngine engine, CancellationToken cancel)
        {
            long size = 0;
            foreach (IInstallationAction action in Actions)
            {
                cancel.ThrowIfCancellationRequested();
                size += action.GetEstimatedSizeOnDisk(engine);
            }
            return size;
        }

        public long GetProgressMaximum(IInstallationEngine engine)
        {
            long progress = 0;
            foreach (IInstallationAction action in Actions)
            {
                progress += action.GetProgressMaximum(engine);
            }
            return progress;
        }
    }
}
