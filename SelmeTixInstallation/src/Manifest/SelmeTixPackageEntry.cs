/*
 * SelmeTixPackageEntry is both a manifest action and its own serializable action.
 * ToSerializableActions returns the entry itself as the only element, and Serialize writes the
 * type ID, the ID and ProductID.
 */
namespace SelmeTix.Installation.Manifest
{
    using System;
    using System.IO;

    public class SelmeTixPackageEntry : IManifestAction, ISerializableAction
    {
        public string ID { get; set; }
        public int ProductID { get; set; }

        public ISerializableAction[] ToSerializableActions(IPlatformManifest manifest, BuildState state)
        {
            return new ISerializableAction[] { this };
        }

        /// <summary>
        /// Explicit implementation, so it is reachable only through ISerializableAction; the ID
        /// must be non-null for BinaryWriter to write it.
        /// </summary>
        void ISerializableAction.Serialize(BinaryWriter writer)
        {
            writer.Write((UInt16)ManifestActionTypeID.SelmeTixAction);
            writer.Write(ID);
            writer.Write(ProductID);
        }
    }
}
