using System.Collections.Generic;

namespace SelmeTix.Installation.Manifest.Windows
{
    /// <summary>
    /// Represents a windows file entry
    /// </summary>
    public class WindowsFileEntry : FileEntry
    {
        /// <summary>
        /// Gets the list of actions to invoke after installing this file
        /// </summary>
        public List<IManifestAction> Actions { get; } = new List<IManifestAction>();
        
        /// <summary>
        /// Gets the hash code for the source file
        /// </summary>
        /// <returns>A hash code for the source file</returns>
        public override int GetSourceHashCode()
        {
            // A missing source hashes to 0, so every entry without a source shares the same hash.
            if (Source == null)
                return 0;
            // Lowercasing first makes paths that differ only in case hash the same, which suits
            // Windows paths where case does not matter.
            return Source.ToLowerInvariant().GetHashCode();
        }

        /// <summary>
        /// Gets an array of serializable actions representing the current instance
        /// </summary>
        /// <param name="manifest">The parent manifest</param>
        /// <param name="state">The current build state</param>
        /// <returns>An array of serializable actions representing the current instance</returns>
        public override ISerializableAction[] ToSerializableActions(IPlatformManifest manifest, BuildState state)
        {
            // With no attached actions, the base result is returned directly and no list is built.
            if (Actions.Count > 0)
            {
                // The file's own actions come first and the attached actions follow in list order,
                // so they run after the file is installed.
                List<ISerializableAction> l = new List<ISerializableAction>(base.ToSerializableActions(manifest, state));
                foreach (IManifestAction i in Actions)
                {
                    l.AddRange(i.ToSerializableActions(manifest, state));
                }
                return l.ToArray();
            }
            return base.ToSerializableActions(manifest, state);
        }
    }
}
