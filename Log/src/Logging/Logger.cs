using System;
using log4net;

namespace Logging
{
    /// <summary>
    /// A logger that is handed to the classes logging through it; it writes through log4net.
    /// </summary>
    public class Logger
    {
        private readonly ILog _log;

        public Logger(Type type)
        {
            _log = LogManager.GetLogger(type);
        }

        public void Log(string message)
        {
            _log.Info(message);
        }

        public void Log(Exception exception)
        {
            // The exception goes along so log4net writes its stack trace, not only the message.
            _log.Error("Exception: " + exception.Message, exception);
        }
    }
}
