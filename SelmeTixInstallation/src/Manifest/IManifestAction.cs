/*
 * Converts a manifest item into serializable actions using the manifest and build state.
 */
using SelmeTix.Installation.Actions;

namespace SelmeTix.Installation.Manifest
{
    public interface IManifestAction
    {
        ISerializableAction[] ToSerializableActions( IPlatformManifest manifest, BuildState state );
    }
}
