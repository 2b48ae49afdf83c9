/*
 * Forwards Location and each write call unchanged to the logger given at construction, and
 * declares no Dispose of its own.
 */
namespace SelmeTix.Installation
{
    public class NonDisposableLoggerWrapper : ILogger
    {
        private ILogger m_logger;

        public string Location { get { return m_logger.Location; } }

        /// <summary>
        /// The logger is stored without a null check, so a null logger makes every later call throw
        /// NullReferenceException.
        /// </summary>
        public NonDisposableLoggerWrapper(ILogger logger)
        {
            this.m_logger = logger;
        }

        public void Write(LogMessageType msgType, string message)
        {
            m_logger.Write(msgType, message);
        }

        public void WriteError(string message)
        {
            m_logger.WriteError(message);
        }

        public void WriteInfo(string message)
        {
            m_logger.WriteInfo(message);
        }

        public void WriteWarning(string message)
        {
            m_logger.WriteWarning(message);
        }
    }
}
