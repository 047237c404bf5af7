// Stand-in for the framework's per-item count in a scan history entry (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class ScanIdAndCount
    {
        public long Id { get; set; }
        public long Count { get; set; }
    }
}
