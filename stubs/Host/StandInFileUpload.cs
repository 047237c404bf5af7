// Stand-in for the host's file upload agent: there is no upload service here, so a collection is "uploaded" by copying it into an upload folder on this machine.
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger.Impl;

namespace Torritix.DordeTor.Client.Host
{
    public class StandInFileUpload : IFileUpload
    {
        private readonly StandInCentralDataStore _dataStore;

        public StandInFileUpload(StandInCentralDataStore dataStore)
        {
            _dataStore = dataStore;
        }

        public Task<FusDetails> UploadClickFeedAsync(EUploadType uploadType) => NotSent(uploadType.ToString());

        /// <summary>The default collection is the client's log file.</summary>
        public Task<FusDetails> UploadCollectionsAsync(EUploadType uploadType) => Upload(uploadType.ToString(), new List<string> { LogWriter.LogFilePath });

        /// <summary>A path that does not exist is reported as such rather than as an upload failure.</summary>
        public Task<FusDetails> UploadUserCollectionAsync(List<string> paths) => Upload("User", paths);

        public Task<FusDetails> UploadDebugLogsAsync(List<DebugLogsRequest> debugLogs) => NotSent(string.Join(", ", debugLogs.Select(l => l.DebugLogType)));

        /// <summary>Copies the files and folders into a new folder under ProgramData's Upload folder; fails, copying nothing, when one is missing.</summary>
        private Task<FusDetails> Upload(string collection, List<string> paths)
        {
            var missing = paths.Where(p => !File.Exists(p) && !Directory.Exists(p)).ToList();
            if (missing.Count > 0)
            {
                return Task.FromResult(new FusDetails { Status = false, Description = "Not found: " + string.Join(", ", missing) });
            }
            string target = Path.Combine(_dataStore.Install.ProgramDataDir, "Upload", $"{collection}-{DateTime.Now:yyyyMMddHHmmssfff}");
            foreach (string path in paths)
            {
                Copy(path, Path.Combine(target, Path.GetFileName(Path.TrimEndingDirectorySeparator(path))));
            }
            return Task.FromResult(new FusDetails { Status = true, Description = $"Uploaded to {target}: {string.Join(", ", paths)}" });
        }

        private static void Copy(string source, string target)
        {
            if (File.Exists(source))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(source, target, true);
                return;
            }
            Directory.CreateDirectory(target);
            foreach (string entry in Directory.EnumerateFileSystemEntries(source))
            {
                Copy(entry, Path.Combine(target, Path.GetFileName(entry)));
            }
        }

        private static Task<FusDetails> NotSent(string what)
        {
            return Task.FromResult(new FusDetails { Status = false, Description = $"No upload service on this machine; not uploaded: {what}" });
        }
    }
}
