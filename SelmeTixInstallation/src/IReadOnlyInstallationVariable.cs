/*
 * Read-only view of a variable: only its ID and Value.
 */
namespace SelmeTix.Installation
{
    public
    interface IReadOnlyInstallationVariable
    {
        string ID { get; }
        string Value { get; }
    }
}
