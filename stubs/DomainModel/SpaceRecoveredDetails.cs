// Stand-in for the framework's 90-day space recovered summary (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class SpaceRecoveredDetails
    {
        public string Optimized { get; set; }
        public string ToBeOptimized { get; set; }
        public bool IsOptimized { get; set; }
    }
}
