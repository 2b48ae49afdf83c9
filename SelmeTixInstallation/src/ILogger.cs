/*
 * Log sink with a Location and one write method per severity; Write takes the severity as a
 * LogMessageType argument.
 */
namespace SelmeTix.Installation
{
    public
    interface ILogger
    {
        string Location { get; }

        void
        WriteError( string message );

        void
        WriteWarning( string message );

        void
        WriteInfo( string message );

        void
        Write( LogMessageType msgType, string message );
    }
}
