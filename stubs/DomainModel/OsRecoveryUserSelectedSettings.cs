// Stand-in for the framework's OS recovery settings exchanged with the UI (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class OsRecoveryUserSelectedSettings
    {
        public bool HasBackupExists { get; set; }
        public bool SystemRepairOption { get; set; }
        public string UserOptedSpace { get; set; }
        public bool HardDriveSpaceStatus { get; set; }
        public bool RequiredSpaceAvailable { get; set; }
        public string RequiredSpace { get; set; }
        public string MinimumSpace { get; set; }
        public bool MinimumSpaceEnabled { get; set; }
        public string RecommendedSpace { get; set; }
        public bool RecommendedSpaceEnabled { get; set; }
        public string MaximumSpace { get; set; }
        public bool MaximumSpaceEnabled { get; set; }
        public string RequiredDriveInfo { get; set; }
        public bool IsAllOptionsEnabled { get; set; }
    }
}
