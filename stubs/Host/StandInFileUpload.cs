// Stand-in for the host's file upload agent: there is no upload service here, so each upload answers that it was not sent.
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.Host
{
    public class StandInFileUpload : IFileUpload
    {
        public Task<FusDetails> UploadClickFeedAsync(EUploadType uploadType) => NotSent(uploadType.ToString());

        public Task<FusDetails> UploadCollectionsAsync(EUploadType uploadType) => NotSent(uploadType.ToString());

        /// <summary>A path that does not exist is reported as such rather than as an upload failure.</summary>
        public Task<FusDetails> UploadUserCollectionAsync(List<string> paths)
        {
            var missing = paths.Where(p => !File.Exists(p) && !Directory.Exists(p)).ToList();
            return missing.Count > 0
                ? Task.FromResult(new FusDetails { Status = false, Description = "Not found: " + string.Join(", ", missing) })
                : NotSent(string.Join(", ", paths));
        }

        public Task<FusDetails> UploadDebugLogsAsync(List<DebugLogsRequest> debugLogs) => NotSent(string.Join(", ", debugLogs.Select(l => l.DebugLogType)));

        private static Task<FusDetails> NotSent(string what)
        {
            return Task.FromResult(new FusDetails { Status = false, Description = $"No upload service on this machine; not uploaded: {what}" });
        }
    }
}
