// Stand-in for the framework's web service helper (WebServiceLayer): ties a local HTTP request to the process that made it.
using System.Globalization;

namespace Torritix.DordeTor.Client.WebServiceLayer
{
    public static class ServiceUtility
    {
        /// <summary>
        /// Finds the local process that owns the client end of the connection from
        /// <paramref name="sourcePort"/> to <paramref name="destinationPort"/>, and returns its id
        /// (empty when no local process owns it).
        /// </summary>
        public static string ValidateSession(string sessionId, int destinationPort, int sourcePort)
        {
            string inode = FindSocketInode(sourcePort, destinationPort);
            if (inode == null)
            {
                return string.Empty;
            }

            // A process holds the socket as a descriptor that links to "socket:[inode]".
            string target = $"socket:[{inode}]";
            foreach (var processDir in Directory.EnumerateDirectories("/proc"))
            {
                if (!int.TryParse(Path.GetFileName(processDir), out int processId))
                {
                    continue;
                }

                try
                {
                    foreach (var descriptor in Directory.EnumerateFileSystemEntries(Path.Combine(processDir, "fd")))
                    {
                        if (new FileInfo(descriptor).LinkTarget == target)
                        {
                            return processId.ToString(CultureInfo.InvariantCulture);
                        }
                    }
                }
                catch (Exception ex) when (ex is UnauthorizedAccessException || ex is IOException)
                {
                    // Another user's process, or one that has just ended.
                }
            }

            return string.Empty;
        }

        /// <summary>The inode of the TCP socket whose local port is localPort and remote port remotePort.</summary>
        private static string FindSocketInode(int localPort, int remotePort)
        {
            foreach (var table in new[] { "/proc/net/tcp", "/proc/net/tcp6" })
            {
                if (!File.Exists(table))
                {
                    continue;
                }

                // Lines: "sl local_address rem_address st ... inode", addresses as HEXIP:HEXPORT.
                foreach (var line in File.ReadLines(table).Skip(1))
                {
                    var fields = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (fields.Length > 9
                        && int.Parse(fields[1].Split(':')[1], NumberStyles.HexNumber) == localPort
                        && int.Parse(fields[2].Split(':')[1], NumberStyles.HexNumber) == remotePort)
                    {
                        return fields[9];
                    }
                }
            }

            return null;
        }
    }
}
