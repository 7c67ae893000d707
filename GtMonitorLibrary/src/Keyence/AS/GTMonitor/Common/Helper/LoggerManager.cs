namespace Keyence.AS.GTMonitor.Common.Helper
{
    /// <summary>
    /// Holds the logger the model writes to. Until a logger is set, it is a NullLogger.
    /// </summary>
    public class LoggerManager
    {
        private static readonly LoggerManager INSTANCE = new LoggerManager();
        private ILogger _logger = new NullLogger();

        public static LoggerManager Instance { get { return INSTANCE; } }

        public static ILogger Logger { get { return INSTANCE._logger; } }

        public void SetLogger(ILogger logger)
        {
            _logger = logger;
        }
    }
}
