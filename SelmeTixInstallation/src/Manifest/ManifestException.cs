using System;
using System.Runtime.Serialization;

namespace SelmeTix.Installation.Manifest
{
    /// <summary>
    /// Exception that is usually thrown while processing a manifest.
    /// </summary>
    public class ManifestException : InstallationException
    {
        /// <summary>
        /// Creates a new <see cref="ManifestException"/>.
        /// </summary>
        public ManifestException()
            : base()
        {
        }

        /// <summary>
        /// Creates a new <see cref="ManifestException"/> with the specified message.
        /// </summary>
        /// <param name="message"></param>
        public ManifestException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Creates a new <see cref="ManifestException"/> with the specified message
        /// and inner exception.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="innerException"></param>
        public ManifestException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Creates a new <see cref="ManifestException"/> with the specified serialization context.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public ManifestException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
