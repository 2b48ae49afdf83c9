/*
 * Variable with an ID that can run against an engine, reporting success as a bool.
 */
namespace SelmeTix.Installation
{
    public
    interface IExecutableVariable
    {
        string ID { get; }
        bool Execute( IInstallationEngine engine );
    }
}
