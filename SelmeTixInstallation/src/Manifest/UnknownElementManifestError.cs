using System.Xml.Linq;

namespace SelmeTix.Installation.Manifest
{
    /// <summary>
    /// Represents an error caused by an unrecognized element
    /// </summary>
    public class UnknownElementManifestError : ManifestError
    {
        /// <summary>
        /// Creates a new UnknownElementManifestError instance
        /// </summary>
        /// <param name="elem">The unrecognized element</param>
        public UnknownElementManifestError(XElement elem) : base(elem, $"Unknown element {elem.Name}.") { }

        /// <summary>
        /// Creates a new UnknownElementManifestError instance
        /// </summary>
        /// <param name="elem">The unrecognized element</param>
        /// <param name="message">The error message</param>
        public UnknownElementManifestError(XElement elem, string message) : base(elem, message) { }
    }
}
