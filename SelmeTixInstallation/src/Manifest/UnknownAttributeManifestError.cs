using System.Xml.Linq;

namespace SelmeTix.Installation.Manifest
{
    /// <summary>
    /// Represents an error caused by an unrecognized XML attribute
    /// </summary>
    public class UnknownAttributeManifestError : ManifestError
    {
        /// <summary>
        /// Gets the attribute causing the error
        /// </summary>
        public XAttribute Attribute { get; private set; }

        /// <summary>
        /// Creates a new UnrecognizedAttributeManifestError instance
        /// </summary>
        /// <param name="attrib">The unrecognized attribute</param>
        /// <param name="message">The error message</param>
        public UnknownAttributeManifestError(XAttribute attrib, string message) : base(attrib.Parent, message)
        {
            // The base constructor gets the owning element, so the error points at the element and
            // this property keeps which attribute caused it.
            Attribute = attrib;
        }

        /// <summary>
        /// Creates a new UnrecognizedAttributeManifestError instance
        /// </summary>
        /// <param name="attrib">The unrecognized attribute</param>
        public UnknownAttributeManifestError(XAttribute attrib) : base(attrib.Parent, $"Unknown attribute '{attrib.Name}'.")
        {
            // Repeats the assignment because chaining to the other constructor would need the
            // message built here anyway.
            Attribute = attrib;
        }
    }
}
