/*
 * Raised when an operation starts, with its type and its progress maximum.
 */
namespace SelmeTix.Installation
{
    public
    delegate
    void InstallationOperationBeginDelegate( InstallationType installationType, long maxProgress );
}
