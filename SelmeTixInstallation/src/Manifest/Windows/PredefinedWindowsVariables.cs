using System.Collections.Generic;

namespace SelmeTix.Installation.Manifest.Windows
{
    /// <summary>
    /// Variables the Windows engine supplies at install time, in addition to PredefinedVariables.
    /// </summary>
    public static class PredefinedWindowsVariables
    {
        /// <summary>
        /// Adds an empty stand-in for each of them, as PredefinedVariables does for its own.
        /// </summary>
        public static void CreatePredefinedVariablePlaceholders(Dictionary<string, IReadOnlyInstallationVariable> variables)
        {
            variables["ProgramMenuFolder"] = new ReadOnlyStringInstallationVariableValue("ProgramMenuFolder", "");
        }
    }
}
