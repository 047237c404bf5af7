// Stand-in for the framework's log manager (Logger): hands out loggers that write to one log file.
using Torritix.DordeTor.Client.Logger.Impl;

namespace Torritix.DordeTor.Client.Logger
{
    public static class LogManager
    {
        /// <summary>
        /// Gets a logger for the given type; the name, when given, replaces the type's name in the lines.
        /// </summary>
        public static ILogger GetLogger(Type type, string name = null)
        {
            return new LogWriter(name ?? type.FullName);
        }
    }
}
