// Stand-in for the framework's common helpers (Utilities): which log files make up a debug log upload.
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger.Impl;

namespace Torritix.DordeTor.Client.Utilities
{
    public static class CommonUtility
    {
        /// <summary>
        /// The log files of the type: for UI the plug-in's own log, for the others the "&lt;type&gt;*.log" files
        /// beside it.
        /// </summary>
        public static DebugLogsRequest GetDebugLogInfo(EDebugLogType debugLogType)
        {
            string logFolder = Path.GetDirectoryName(LogWriter.LogFilePath);
            var logFiles = debugLogType == EDebugLogType.UI
                ? new List<string> { LogWriter.LogFilePath }
                : Directory.Exists(logFolder) ? Directory.GetFiles(logFolder, $"{debugLogType}*.log").ToList() : new List<string>();
            return new DebugLogsRequest { DebugLogType = debugLogType, LogFilePath = logFiles };
        }
    }
}
