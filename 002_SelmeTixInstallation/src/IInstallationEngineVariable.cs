namespace SelmeTix.Installation
{
    /// <summary>
    /// Variable held by the engine: writable, and readable through the read-only view as well.
    /// </summary>
    public
    interface IInstallationEngineVariable : IInstallationVariable, IReadOnlyInstallationVariable
    {
        new string ID { get; }
        new string Value { get; set; }
    }
}
