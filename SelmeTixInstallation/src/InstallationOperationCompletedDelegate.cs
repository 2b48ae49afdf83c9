/*
 * Raised when an operation ends, with its type and its final MSIErrorCodes result.
 */
namespace SelmeTix.Installation
{
    public
    delegate
    void InstallationOperationCompletedDelegate( InstallationType installationType, MSIErrorCodes completionState );
}
