using System.IO;

namespace SelmeTix.Installation.Manifest.Windows
{
    /// <summary>
    /// Represents actions to start/stop/restart Windows services during installation and uninstallation
    /// </summary>
    public class ServiceControlEntry : IManifestAction
    {
        /// <summary>
        /// Gets the name of the service - the actual service name not the display name
        /// </summary>
        public string ServiceName { get; set; }

        /// <summary>
        /// Gets or sets whether to wait for the service to start and stop
        /// </summary>
        public bool Wait { get; set; } = true;

        /// <summary>
        /// Gets or sets the schedule for starting the specified service
        /// </summary>
        public ServiceControlSchedule Start { get; set; } = ServiceControlSchedule.Install;

        /// <summary>
        /// Gets or sets the schedule for stopping the specified service
        /// </summary>
        public ServiceControlSchedule Stop { get; set; } = ServiceControlSchedule.Uninstall;

        /// <summary>
        /// Gets a serializable action representing the current instance
        /// </summary>
        /// <param name="manifest">The parent manifest</param>
        /// <param name="state">The current build state</param>
        /// <returns>An array of serializable actions representing the current instance</returns>
        public ISerializableAction[] ToSerializableActions(IPlatformManifest manifest, BuildState state)
        {
            // A service control entry maps to exactly one serialized action, and it takes no input
            // from the manifest or build state.
            return new ISerializableAction[]
            {
                new SerializationInfo(this)
            };
        }

        /// <summary>
        /// Serialization information class for the ServiceControlEntry class
        /// </summary>
        public class SerializationInfo : ISerializableAction
        {
            /// <summary>
            /// Gets the underlying ServiceControlEntry action
            /// </summary>
            public ServiceControlEntry Entry { get; private set; }

            /// <summary>
            /// Creates a new instance of the ServiceControlEntry serialization information class
            /// </summary>
            /// <param name="entry">The underlying ServiceContolEntry action</param>
            public SerializationInfo(ServiceControlEntry entry)
            {
                // Holds a reference to the entry rather than a snapshot, so changes made before
                // Serialize runs show up in the output.
                Entry = entry;
            }

            /// <summary>
            /// Invoked to serialize the instance
            /// </summary>
            /// <param name="writer">The serialization target</param>
            public virtual void Serialize(BinaryWriter writer)
            {
                // The opcode comes first so the reader can choose the matching Deserialize before
                // reading the body.
                writer.Write((ushort)OpCodes.ServiceControl);
                // A null name is written as an empty string because BinaryWriter cannot write a
                // null string, so it comes back as "" and not null.
                writer.Write(Entry.ServiceName ?? "");
                // Each schedule is narrowed to one byte, so any value above 255 would lose its
                // high bits.
                writer.Write((byte)(int)Entry.Start);
                writer.Write((byte)(int)Entry.Stop);
                writer.Write(Entry.Wait);
            }

            /// <summary>
            /// Deserializes a ServiceControlEntry action using the provided BinaryReader instance
            /// </summary>
            /// <param name="rdr">The BinaryReader to read from</param>
            /// <returns>The deserialized action</returns>
            public static ServiceControlEntry Deserialize(BinaryReader rdr)
            {
                // Fields are read in the same order Serialize wrote them, with the opcode already
                // consumed by the caller; reordering either side breaks the format.
                return new ServiceControlEntry
                {
                    ServiceName = rdr.ReadString(),
                    Start = (ServiceControlSchedule)rdr.ReadByte(),
                    Stop = (ServiceControlSchedule)rdr.ReadByte(),
                    Wait = rdr.ReadBoolean()
                };
            }
        }
    }
}
