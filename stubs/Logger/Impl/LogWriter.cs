// Stand-in for the framework's logger implementation (Logger.Impl): appends lines to a log file.
namespace Torritix.DordeTor.Client.Logger.Impl
{
    public class LogWriter : ILogger
    {
        private static readonly object SyncObject = new object();

        /// <summary>
        /// The log file: UICORE_LOG when set, else logs/UICore.log beside the assembly.
        /// </summary>
        public static string LogFilePath { get; } = Environment.GetEnvironmentVariable("UICORE_LOG")
            ?? Path.Combine(AppContext.BaseDirectory, "logs", "UICore.log");

        private readonly string _source;

        public LogWriter(string source)
        {
            _source = source;
        }

        public void Debug(string message) => Write("DEBUG", message);

        public void Info(string message) => Write("INFO", message);

        public void Error(string message) => Write("ERROR", message);

        private void Write(string level, string message)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{Environment.CurrentManagedThreadId}] {level} {_source} - {message}{Environment.NewLine}";
            lock (SyncObject)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
                File.AppendAllText(LogFilePath, line);
            }
        }
    }
}
