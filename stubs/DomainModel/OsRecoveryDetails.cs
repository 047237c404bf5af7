// Stand-in for the framework's OS recovery settings and agent payload (DomainModel).
using Torritix.DordeTor.Client.AgentContracts;

namespace Torritix.DordeTor.Client.DomainModel
{
    public class OsRecoveryDetails : IResponseData
    {
        public bool IsInstantRestoreEnabled { get; set; }
        public int MinimumSpace { get; set; }
        public int MaximumSpace { get; set; }
        public int RecommendedSpace { get; set; }
        public int SnapshotsUsedSpace { get; set; }
        public int UserOptedSpace { get; set; }
        public bool BackUpExists { get; set; }
        /// <summary>Unix timestamp (seconds).</summary>
        public long ModifiedTime { get; set; }
        public bool IsValidServiceVersion { get; set; }
        public bool RecoveryStatus { get; set; }
        public string PreSetupResult { get; set; }
        public List<Dictionary<string, object>> SnapshotDetails { get; set; }
    }
}
