// Stand-in for the framework's clean-files fix detail record (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class CleanFileDetails
    {
        public long ID { get; set; }
        public long SuccessCount { get; set; }
        public long ReclaimedInMB { get; set; }
    }
}
