using System.IO;

namespace SelmeTix.Installation.Manifest
{
    /// <summary>
    /// Base class that represents a variable or variables.
    /// </summary>
    public abstract class VariableEntryBase : IReadOnlyInstallationVariable
    {
        /// <summary>
        /// The interface view exposes the raw, unexpanded value, so a variable is read the same way
        /// as a FileEntry.
        /// </summary>
        string IReadOnlyInstallationVariable.ID => ID;
        string IReadOnlyInstallationVariable.Value => GetInternalValue();

        /// <summary>
        /// The human-readable id used to access this variable.
        /// </summary>
        public string ID { get; set; } = "";
        

        /// <summary>
        /// Leaves ID as an empty string rather than null, so a variable built this way still has a
        /// usable ID.
        /// </summary>
        public VariableEntryBase()
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="VariableEntryBase"/> that assigns a specified ID to this variable.
        /// </summary>
        /// <param name="id"></param>
        public VariableEntryBase(string id)
        {
            // The value is stored as given, so a null id replaces the empty-string default.
            ID = id;
        }

        /// <summary>
        /// Performs serialization.
        /// </summary>
        /// <param name="writer"></param>
        public abstract void Serialize(BinaryWriter writer);

        /// <summary>
        /// Gets the value to use (not processed/expanded) to assign to the variable.
        /// </summary>
        /// <returns></returns>
        protected abstract string GetInternalValue();
    }
}
