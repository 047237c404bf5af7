// Stand-in for the framework's software diagnostics (SRE) progress/result data (DomainModel).
using Torritix.DordeTor.Client.AgentContracts;

namespace Torritix.DordeTor.Client.DomainModel
{
    public class SreResponseData : IResponseData
    {
        public string ScanName { get; set; }
        public string Command { get; set; }
        public int CurrValue { get; set; }
        public int MaxValue { get; set; }
        public bool IsRedirectRequired { get; set; }
        public string CurrentTask { get; set; }
        public string CurrentPUPName { get; set; }
        public string Info { get; set; }
        public bool RebootRequired { get; set; }
        public string ScanStage { get; set; }
        public string StageStatus { get; set; }
        public long ScannedFiles { get; set; }
        public long DeletedFiles { get; set; }
        public List<ScanIdAndCount> DeletedFilesList { get; set; }
        public double ScannedSpace { get; set; }
        public double SpaceRecovered { get; set; }
        public List<ScanIdAndCount> SpaceRecoveredList { get; set; }
        public int OptimizationsAvailable { get; set; }
        public int OptimizationsDone { get; set; }
        public List<ScanIdAndCount> OptimizationsDoneList { get; set; }
        public long VirusDetected { get; set; }
        public long VirusDeleted { get; set; }
        public long SpywareDetected { get; set; }
        public long SpywareDeleted { get; set; }
    }
}
