using Microsoft.Win32;
using System;

namespace SelmeTix.Installation.Manifest.Windows
{
    /// <summary>
    /// Represents a registry entry to add, remove, or modify
    /// </summary>
    [Serializable]
    public class RegistryEntry
    {
        /// <summary>
        /// Gets or sets the base registry hive
        /// </summary>
        public RegistryHive Hive { get; set; } = RegistryHive.CurrentUser;

        /// <summary>
        /// Gets or sets whether the entry is a 64-bit registry entry
        /// </summary>
        public bool Is64Bit { get; set; } = true;

        /// <summary>
        /// Gets or sets the target registry key to add/remove/change
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Gets or sets the optional value name of the target value to remove/change
        /// </summary>
        public string ValueName { get; set; }

        /// <summary>
        /// Gets or the value to assign to a new or existing value
        /// </summary>
        public string Value { get; set; }
    }
}
