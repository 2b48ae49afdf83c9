/*
 * ManifestOptions holds the preprocessor name/value pairs and builds a ManifestPreprocessor from
 * them. PreprocessorDefinitions must be set first, because the preprocessor's constructor iterates
 * it.
 */
namespace SelmeTix.Installation.Manifest
{
    using System.Collections.Generic;

    public class ManifestOptions
    {
        public KeyValuePair<string, string>[] PreprocessorDefinitions { get; set; }

        public ManifestPreprocessor CreatePreprocessor()
        {
            return new ManifestPreprocessor(this);
        }
    }
}
