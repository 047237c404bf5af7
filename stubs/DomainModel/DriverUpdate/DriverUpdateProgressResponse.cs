// Stand-in for the framework's driver scan/install progress report (DomainModel.DriverUpdate).
using Torritix.DordeTor.Client.AgentContracts;

namespace Torritix.DordeTor.Client.DomainModel.DriverUpdate
{
    public class DriverUpdateProgressResponse : IResponseData
    {
        public EDriverProgressStage Stage { get; set; }
        public int PercentageCompleted { get; set; }
        public bool IsFinalResponse { get; set; }
        public bool IsCancelled { get; set; }
        public List<DriverScanDetails> DriverDetails { get; set; }
        public DriverInstallInfo DriverInstallInfo { get; set; }
    }
}
