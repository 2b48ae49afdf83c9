/*
 * Severity passed to ILogger.Write; Info comes first, so it is the default value.
 */
namespace SelmeTix.Installation
{
    public
    enum LogMessageType
    {
        Info,
        Error,
        Warning
    }
}
