using System.IO;

namespace SelmeTix.Installation.Manifest.Windows
{
    /// <summary>
    /// Represents a shortcut to create
    /// </summary>
    public class ShortcutEntry : IReadOnlyInstallationVariable, IManifestAction
    {
        /// <summary>
        /// Gets the shortcut ID
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Gets or sets the name of the shortcut
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the arguments to pass to the target
        /// </summary>
        public string Arguments { get; set; }

        /// <summary>
        /// Gets or sets the description of the shortcut
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the working directory of the target
        /// </summary>
        public string WorkingDirectory { get; set; }

        /// <summary>
        /// Gets whether how to show the target window when the shortcut is executed
        /// </summary>
        public ShortcutShowWindowCmd ShowCmd { get; set; }

        /// <summary>
        /// Gets or sets the path to the target
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets the directory to place the shortcut in
        /// </summary>
        public string Directory { get; set; }

        /// <summary>
        /// Gets the variable ID
        /// </summary>
        string IReadOnlyInstallationVariable.ID { get => ID; }

        /// <summary>
        /// Gets the variable value
        /// </summary>
        string IReadOnlyInstallationVariable.Value { get => Path; }

        /// <summary>
        /// Gets a serializable action representing the current instance
        /// </summary>
        /// <param name="manifest">The parent manifest</param>
        /// <param name="state">The current build state</param>
        /// <returns>An array of serializable actions representing the current instance</returns>
        public ISerializableAction[] ToSerializableActions(IPlatformManifest manifest, BuildState state)
        {
            // Validation adds build errors but never stops serialization, so an invalid shortcut
            // still produces an action.
            if (!state.IsValidDirectory(Directory))
                state.AddError(new BuildError(manifest, this, $"Shortcut {ID} has an invalid directory '{Directory}'."));
            // Working directory is optional; it is checked only when it has text.
            if (!string.IsNullOrWhiteSpace(WorkingDirectory) && !state.IsValidDirectory(WorkingDirectory))
                state.AddError(new BuildError(manifest, this, $"Shortcut {ID} has an invalid working directory '{WorkingDirectory}'."));

            // Bad variable references are reported through the callback, and a formatting failure
            // then adds one more general error.
            if (!state.ProcessString(Arguments, out _, (varName, message) => { state.AddError(new BuildError(manifest, this, message)); }))
                state.AddError(new BuildError(manifest, this, $"Shortcut {ID} has an improperly formatted Arguments: " + Arguments ?? ""));

            if (!state.ProcessString(Description, out _, (varName, message) => { state.AddError(new BuildError(manifest, this, message)); }))
                state.AddError(new BuildError(manifest, this, $"Shortcut {ID} has an improperly formatted Description: " + Description ?? ""));

            // A blank target path is reported as missing and is not passed to ProcessString, so it
            // gives one error instead of two.
            if (string.IsNullOrWhiteSpace(Path))
                state.AddError(new BuildError(manifest, this, $"Shortcut {ID} is missing a target path."));
            else
                if (!state.ProcessString(Path, out _, (varName, message) => { state.AddError(new BuildError(manifest, this, message)); }))
                state.AddError(new BuildError(manifest, this, $"Shortcut {ID} has an improperly formatted Path: " + Path ?? ""));

            return new ISerializableAction[]
            {
                new ShortcutSerializationInfo(this)
            };
        }

        /// <summary>
        /// Serialization information class for the shortcut entry class
        /// </summary>
        public class ShortcutSerializationInfo : ISerializableAction
        {
            /// <summary>
            /// Gets the currently serialized shortcut values
            /// </summary>
            public ShortcutEntry Shortcut { get; private set; }

            /// <summary>
            /// Creates a new instance of the ShortcutSerializationInfo class
            /// </summary>
            /// <param name="shortcut">The underlying ShortcutEntry instance</param>
            public ShortcutSerializationInfo(ShortcutEntry shortcut)
            {
                // Holds a reference to the shortcut, so later edits still show up in what
                // Serialize writes.
                Shortcut = shortcut;
            }

            /// <summary>
            /// Invoked to serialize the instance
            /// </summary>
            /// <param name="writer">The serialization target</param>
            public virtual void Serialize(BinaryWriter writer)
            {
                // This order differs from the order the properties are declared in; whatever reads
                // shortcut actions must read fields in exactly this order.
                writer.Write((ushort)OpCodes.Shortcut);
                writer.Write(Shortcut.Arguments ?? "");
                writer.Write(Shortcut.Description ?? "");
                writer.Write(Shortcut.Directory ?? "");
                writer.Write(Shortcut.Path ?? "");
                writer.Write(Shortcut.WorkingDirectory ?? "");
                writer.Write(Shortcut.ID ?? "");
                writer.Write(Shortcut.Name ?? "");
                // ShowCmd is narrowed to one byte.
                writer.Write((byte)Shortcut.ShowCmd);
            }
        }
    }
}
