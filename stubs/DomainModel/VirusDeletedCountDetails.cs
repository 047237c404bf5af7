// Stand-in for the framework's 90-day viruses removed summary (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class VirusDeletedCountDetails
    {
        public string Optimized { get; set; }
        public string ToBeOptimized { get; set; }
        public bool IsOptimized { get; set; }
    }
}
