/*
 * Holds one product's manifest data: engine version, platform, directories, components, features,
 * variables, dependency actions and product info. Directories and Info start as new instances, but
 * the array properties stay null until assigned.
 */
using SelmeTix.Installation.Package;
using SelmeTix.WebFrontend;
using System;

namespace SelmeTix.Installation.Manifest
{
    [Serializable]
    public class ProductEntry
    {
        public int EngineVersion { get; set; }

        public ProductPlatform Platform { get; set; }

        /// <summary>
        /// Get-only, so callers add entries to this collection rather than replace it.
        /// </summary>
        public DirectoryEntryCollection Directories { get; } = new DirectoryEntryCollection();

        public ComponentEntry[] Components { get; set; }

        public FeatureEntry[] Features { get; set; }

        public VariableEntryBase[] Variables { get; set; }

        public IManifestAction[] Dependencies { get; set; }

        public INDProductInfo Info { get; set; } = new INDProductInfo();
    }
}
