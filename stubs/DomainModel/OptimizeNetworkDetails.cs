// Stand-in for the framework's network optimization fix detail (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class OptimizeNetworkDetails
    {
        public long ID { get; set; }
        public int OptimizationsDone { get; set; }
    }
}
