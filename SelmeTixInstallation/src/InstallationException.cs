using System;
using System.Runtime.Serialization;

namespace SelmeTix.Installation
{
    /// <summary>
    /// The exception that is thrown when an installation process has failed.
    /// </summary>
    /// <seealso cref="System.Exception" />
    public class InstallationException : Exception
    {
        /// <summary>
        /// Standard exception constructors, including the serialization one.
        /// </summary>
        public InstallationException() : base() { }
        public InstallationException(string message) : base(message) { }
        public InstallationException(string message, Exception innerException) : base(message, innerException) { }
        public InstallationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
