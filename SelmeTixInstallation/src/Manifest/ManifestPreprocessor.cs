/*
 * ManifestPreprocessor replaces '@'-delimited definitions in manifest strings with the values from
 * ManifestOptions, using a VariableStringParser. A reported parse error throws ManifestException,
 * and a parse that fails without an error returns the input unchanged.
 */
namespace SelmeTix.Installation.Manifest
{
    using System.Collections.Generic;

    public class ManifestPreprocessor
    {
        public const char PreprocessorDelimiter = '@';

        private VariableStringParser m_variables;

        public ManifestPreprocessor(ManifestOptions opts)
        {
            var variableEntries = new Dictionary<string, IReadOnlyInstallationVariable>();
            foreach (var def in opts.PreprocessorDefinitions)
            {
                // A key that appears twice keeps its last value.
                variableEntries[def.Key] = new ReadOnlyStringInstallationVariableValue(def.Key, def.Value);
            }
            m_variables = new VariableStringParser(variableEntries);
        }

        public string Preprocess(string str)
        {
            if (string.IsNullOrWhiteSpace(str))
            {
                // Null or whitespace-only input is returned unchanged.
                return str;
            }
            if(!m_variables.TryParse(str,
                PreprocessorDelimiter, 
                out string result, (string varName, string message) =>
                {
                    throw new ManifestException($"Invalid preprocessor definition '{str}':\n{message}");
                }))
            {
                return str;
            }
            return result;
        }
    }
}
