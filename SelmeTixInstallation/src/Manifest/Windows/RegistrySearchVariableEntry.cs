using Microsoft.Win32;
using System.IO;

namespace SelmeTix.Installation.Manifest.Windows
{
    /// <summary>
    /// Represents a variables entry that searches the registry for a registry value
    /// </summary>
    public class RegistrySearchVariableEntry : VariableEntryBase
    {
        /// <summary>
        /// Gets or sets the base hive to search
        /// </summary>
        public RegistryHive Hive { get; set; }

        /// <summary>
        /// Gets or sets the key to search
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Gets or sets the value name to search for
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets whether the returned values are 64-bit values
        /// </summary>
        public bool Win64 { get; set; } = true;

        /// <summary>
        /// Gets whether to expand environment variables in found strings
        /// </summary>
        public bool ExpandEnvironmentVariables { get; set; } = true;

        /// <summary>
        /// Gets or sets the value search behavior
        /// </summary>
        public RegistrySearchVariableResultType Result { get; set; }

        /// <summary>
        /// Serializes the current instance
        /// </summary>
        /// <param name="writer">The stream to write to</param>
        public override void Serialize(BinaryWriter writer)
        {
            // Writes the variable type marker first, then the ID, so the reader can dispatch on
            // the type.
            writer.Write(SelmeTix.Installation.Windows.WindowsVariables.RegistrySearchVariable);
            writer.Write(ID);
            writer.Write((int)Hive);
            // Key has no null fallback, unlike Value, so a null Key makes BinaryWriter throw here.
            writer.Write(Key);
            writer.Write(Value ?? "");
            writer.Write(Win64);
            writer.Write(ExpandEnvironmentVariables);
            // Hive and Result go out as 4-byte ints, in this fixed order.
            writer.Write((int)Result);
        }

        /// <summary>
        /// Gets the value that represents this instance
        /// </summary>
        /// <returns>The value name to search for</returns>
        protected override string GetInternalValue()
        {
            // The internal value is the value name being searched for, not a value read from the
            // registry.
            return Value;
        }
    }
}
