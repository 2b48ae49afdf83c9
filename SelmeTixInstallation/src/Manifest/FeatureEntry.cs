namespace SelmeTix.Installation.Manifest
{
    using System;

    public class FeatureEntry
    {
        public string ID { get; set; }
        public string DisplayName { get; set; }

        /// <summary>
        /// Defaults to 100 when the manifest gives no level.
        /// </summary>
        public int InstallationLevel { get; set; } = 100;

        /// <summary>
        /// Empty until assigned; AddComponent groups components by this value.
        /// </summary>
        public Guid Guid { get; set; } = Guid.Empty;

        /// <summary>
        /// Array of component guids that are part of this feature
        /// </summary>
        public Guid[] Components { get; set; }

        /// <summary>
        /// Array of component group ids used to signify which components are part of the feature.
        /// </summary>
        public string[] ComponentGroups { get; set; }
    }
}
