namespace SelmeTix.Installation
{
    /// <summary>
    /// Variable held by the engine: writable, and readable through the read-only view as well.
    /// ID is declared again so that callers reach it without naming one of the two bases.
    /// </summary>
    public
    interface IInstallationEngineVariable : IInstallationVariable, IReadOnlyInstallationVariable
    {
        new string ID { get; }
    }
}
