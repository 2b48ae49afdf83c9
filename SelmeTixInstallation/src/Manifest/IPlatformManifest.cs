using System.Collections.Generic;
using System.IO;

namespace SelmeTix.Installation.Manifest
{
    public interface IPlatformManifest
    {
        /// <summary>
        /// The product information associated with this deployment.
        /// </summary>
        /// <value>The product information for the deployment.</value>
        ProductEntry Product { get; }

        /// <summary>
        /// Named objects associated with this deployment.
        /// </summary>
        IReadOnlyDictionary<string, object> NamedObjects { get; }

        /// <summary>
        /// Installation variables associated with this deployment.
        /// </summary>
        /// <value>A read-only dictionary of the installation variables.</value>
        IReadOnlyDictionary<string, IReadOnlyInstallationVariable> Variables { get; }

        /// <summary>
        /// Any fatal errors encountered while building the deployment.
        /// </summary>
        IReadOnlyList<ManifestError> ManifestErrors { get; }

        /// <summary>
        /// Writes the package into dest and returns the resulting build state; fatal problems are
        /// reported through ManifestErrors.
        /// </summary>
        BuildState BuildDeployment( Stream dest );
    }
}
