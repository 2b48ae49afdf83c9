/*
 * Action result that can also write its validation status to an action log.
 */
using SelmeTix.Installation.Actions;

namespace SelmeTix.Installation
{
    public
    interface IActionLogResult : IInstallationActionResult
    {
        void WriteValidationStatusToActionLog();
    }
}
