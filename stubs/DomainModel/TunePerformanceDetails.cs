// Stand-in for the framework's tune performance fix detail (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class TunePerformanceDetails
    {
        public long ID { get; set; }
        public int OptimizationsDone { get; set; }
    }
}
