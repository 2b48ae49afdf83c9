/*
 * Named variable with a settable Value and an IsReadOnly flag.
 */
namespace SelmeTix.Installation
{
    public
    interface IInstallationVariable
    {
        string ID { get; }
        string Value { get; set; }
        bool IsReadOnly { get; }
    }
}
