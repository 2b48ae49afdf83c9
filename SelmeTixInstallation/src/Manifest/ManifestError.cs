using System.Xml.Linq;

namespace SelmeTix.Installation.Manifest
{
    /// <summary>
    /// Represents errors encountered while analyzing a manifest.
    /// </summary>
    public class ManifestError
    {
        /// <summary>
        /// The message for the error (usually human-readable).
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// The node in the manifest where the problem was encountered.
        /// </summary>
        public XNode Node { get; private set; }

        /// <summary>
        /// Creates a new <see cref="ManifestError"/> with the specified node and error message.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="message"></param>
        public ManifestError(XNode node, string message)
        {
            // The node may be null. This overload does not check it.
            this.Node = node;
            this.Message = message;
        }

        /// <summary>
        /// Creates a new <see cref="ManifestError"/> with the specified node.
        /// </summary>
        /// <param name="node"></param>
        public ManifestError(XNode node)
        {
            // A null node makes reading NodeType throw, so this overload requires a node.
            this.Node = node;
            // The message names the node type, such as Comment or Text, but not its content or
            // position.
            Message = string.Format("Unexpected XML node {0}.", node.NodeType);
        }
    }
}
