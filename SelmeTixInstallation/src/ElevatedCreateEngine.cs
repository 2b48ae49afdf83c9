/*
 * Callback that tries to build an engine, reporting through its bool, the ref error code and the
 * out engine.
 */
namespace SelmeTix.Installation
{
    public
    delegate
    bool ElevatedCreateEngine( ILogger logger, ref MSIErrorCodes errCode, out IInstallationEngine engine );
}
