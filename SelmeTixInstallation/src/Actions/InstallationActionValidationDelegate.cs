/*
 * Validation callback shape: given the engine, it returns an MSIErrorCodes verdict.
 */
namespace SelmeTix.Installation.Actions
{
    public
    delegate
    MSIErrorCodes InstallationActionValidationDelegate( IInstallationEngine engine );
}
