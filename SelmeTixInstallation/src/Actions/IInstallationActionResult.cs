/*
 * An action's outcome: flags, an immediate result code and a validation result as a task, plus
 * ExecuteValidation, which returns such a task for an engine.
 */
using System.Threading.Tasks;

namespace SelmeTix.Installation.Actions
{
    public
    interface IInstallationActionResult
    {
        InstallationActionResultFlags Flags { get; }
        MSIErrorCodes Result { get; }
        Task<MSIErrorCodes> ValidationResult { get; }
        Task<MSIErrorCodes> ExecuteValidation( IInstallationEngine engine );
    }
}
