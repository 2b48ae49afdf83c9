using SelmeTix.Installation.Actions.Windows;
using System.Collections.Generic;
using System.IO;

namespace SelmeTix.Installation.Manifest.Windows
{
    /// <summary>
    /// Represents an action to install a service during product installation
    /// </summary>
    public class ServiceInstallEntry : IManifestAction
    {
        /// <summary>
        /// Gets or sets the name of the service (the actual name not the display name)
        /// </summary>
        public string ServiceName { get; set; }

        /// <summary>
        /// Gets or sets the arguments to pass to the service during installation
        /// </summary>
        public string Arguments { get; set; }

        /// <summary>
        /// Gets or sets the display name for the service
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the description for the service
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the service type
        /// </summary>
        public ServiceType Type { get; set; }

        /// <summary>
        /// Gets or sets the service start type
        /// </summary>
        public ServiceStartType Start { get; set; }

        /// <summary>
        /// Gets or sets the behavior of the executable in the event of service installation error
        /// </summary>
        public ServiceErrorControl ErrorControl { get; set; }

        /// <summary>
        /// Gets or sets whether the service runs within a user's session
        /// </summary>
        public bool Interactive { get; set; }

        /// <summary>
        /// Gets or sets the optional account name to run the service under
        /// </summary>
        public string Account { get; set; }

        /// <summary>
        /// Gets or sets the password of the account to run the service under
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the load order group the service belongs to
        /// </summary>
        public string LoadOrderGroup { get; set; }

        /// <summary>
        /// Gets or sets whether this service is vital to the product
        /// Non-vital services will not fail the installation process if installation fails
        /// </summary>
        public bool Vital { get; set; } = true;

        /// <summary>
        /// Gets or sets the path to the service's binary
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Gets the services this service depends on for successful installation
        /// </summary>
        public string[] DependsOn { get; set; }

        /// <summary>
        /// Gets a serializable action representing the current instance
        /// </summary>
        /// <param name="manifest">The parent manifest</param>
        /// <param name="state">The current build state</param>
        /// <returns>An array of serializable actions representing the current instance</returns>
        public ISerializableAction[] ToSerializableActions(IPlatformManifest manifest, BuildState state)
        {
            // A service install entry always yields exactly one action, and it does no validation
            // at build time.
            return new ISerializableAction[]
            {
                new ServiceInstallSerializationInfo(this)
            };
        }

        /// <summary>
        /// Serialization information class for the ServiceInstallEntry class
        /// </summary>
        public class ServiceInstallSerializationInfo : ISerializableAction
        {
            /// <summary>
            /// Gets the underlying ServiceInstallEntry
            /// </summary>
            public ServiceInstallEntry Entry { get; private set; }

            /// <summary>
            /// Creates a new instance of the ServiceInstallEntrySerializationInfo class
            /// </summary>
            /// <param name="entry">The underlying ServiceInstallEntry instance</param>
            public ServiceInstallSerializationInfo(ServiceInstallEntry entry)
            {
                Entry = entry;
            }

            /// <summary>
            /// Invoked to serialize the instance
            /// </summary>
            /// <param name="writer">The serialization target</param>
            public virtual void Serialize(BinaryWriter writer)
            {
                // The write order below is the wire format that Deserialize reads back, so a new
                // field must be added at the same place in both.
                writer.Write((ushort)OpCodes.ServiceInstall);
                // Null strings become "" because BinaryWriter rejects null, so after a round trip
                // an absent account or password reads as an empty string.
                writer.Write(Entry.ServiceName ?? "");
                writer.Write(Entry.Arguments ?? "");
                writer.Write(Entry.DisplayName ?? "");
                writer.Write(Entry.Description ?? "");
                // Type is written as two bytes and Start and ErrorControl as one byte each, so
                // their values must fit in those widths.
                writer.Write((ushort)Entry.Type);
                writer.Write((byte)Entry.Start);
                writer.Write((byte)Entry.ErrorControl);
                writer.Write(Entry.Interactive);
                writer.Write(Entry.Account ?? "");
                writer.Write(Entry.Password ?? "");
                writer.Write(Entry.LoadOrderGroup ?? "");
                writer.Write(Entry.Vital);
                writer.Write(Entry.Path ?? "");
                // Null and empty lists both write a count of zero, so the reader cannot tell them
                // apart.
                if (Entry.DependsOn != null && Entry.DependsOn.Length > 0)
                {
                    writer.Write(Entry.DependsOn.Length);
                    foreach (string s in Entry.DependsOn)
                        writer.Write(s ?? "");
                }
                else
                {
                    writer.Write(0);
                }
            }

            /// <summary>
            /// Deserializes a ServiceInstallEntry action from the provided BinaryReader stream
            /// </summary>
            /// <param name="rdr">The stream to read from</param>
            /// <returns>The new instance</returns>
            public static ServiceInstallEntry Deserialize(BinaryReader rdr)
            {
                ServiceInstallEntry e = new ServiceInstallEntry();
                e.ServiceName = rdr.ReadString();
                e.Arguments = rdr.ReadString();
                e.DisplayName = rdr.ReadString();
                e.Description = rdr.ReadString();
                e.Type = (ServiceType)rdr.ReadUInt16();
                e.Start = (ServiceStartType)rdr.ReadByte();
                e.ErrorControl = (ServiceErrorControl)rdr.ReadByte();
                e.Interactive = rdr.ReadBoolean();
                e.Account = rdr.ReadString();
                e.Password = rdr.ReadString();
                e.LoadOrderGroup = rdr.ReadString();
                e.Vital = rdr.ReadBoolean();
                e.Path = rdr.ReadString();
                // The count is a 4-byte signed int; zero or a negative count gives an empty array.
                int p = rdr.ReadInt32();
                if (p > 0)
                {
                    List<string> s = new List<string>();
                    for (int a = 0; a < p; a++)
                    {
                        s.Add(rdr.ReadString());
                    }
                    e.DependsOn = s.ToArray();
                }
                else
                {
                    // DependsOn is never null after reading, even when it was null before writing.
                    e.DependsOn = new string[] { };
                }

                return e;
            }
        }
    }
}
