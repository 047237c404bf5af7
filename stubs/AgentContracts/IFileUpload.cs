// Stand-in for the host's file upload (log and collection upload) agent contract (AgentContracts).
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.AgentContracts
{
    public interface IFileUpload
    {
        Task<FusDetails> UploadClickFeedAsync(EUploadType uploadType);
        Task<FusDetails> UploadCollectionsAsync(EUploadType uploadType);
        Task<FusDetails> UploadUserCollectionAsync(List<string> paths);
        Task<FusDetails> UploadDebugLogsAsync(List<DebugLogsRequest> debugLogs);
    }
}
