// Stand-in for the framework's notification history entry (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class HistoryInfo
    {
        public string Title { get; set; }
        public string Status { get; set; }
        public DateTime UpdateDate { get; set; }
    }
}
