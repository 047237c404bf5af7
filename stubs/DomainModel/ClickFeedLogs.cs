// Stand-in for the framework's click-feed (UI usage) log entry (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class ClickFeedLogs
    {
        public string page { get; set; }
        public string pageSection { get; set; }
        public string details1 { get; set; }
        public string details2 { get; set; }
        public string sessionid { get; set; }
    }
}
