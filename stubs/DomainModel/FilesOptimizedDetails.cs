// Stand-in for the framework's history summary counter (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class FilesOptimizedDetails
    {
        public string Optimized { get; set; }
        public string ToBeOptimized { get; set; }
        public bool IsOptimized { get; set; }
    }
}
