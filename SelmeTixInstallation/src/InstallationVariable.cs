/*
 * A named, writable string value whose ID must not be blank; the value itself may be null or
 * empty.
 */
using System;

namespace SelmeTix.Installation
{
    /// <summary>
    /// Represents a installation variable containing a string value.
    /// </summary>
    public class InstallationVariable : IInstallationEngineVariable
    {
        #region Fields
        private string m_value;
        #endregion

        #region Properties
        public string ID { get; private set; }
        public string Value { get { return m_value; } set { m_value = value; } }
        /// <summary>
        /// The read-only interface view returns the same field, so a caller holding that interface
        /// sees later changes made through Value.
        /// </summary>
        string IReadOnlyInstallationVariable.Value { get { return m_value; } }
        public bool IsReadOnly { get { return false; } }
        #endregion

        public InstallationVariable(string id, string value)
        {
            if (String.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentException("Invalid variable ID.", "id");
            }

            this.ID = id;
            this.m_value = value;
        }
    }
}
