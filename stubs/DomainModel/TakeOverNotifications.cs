// Stand-in for the framework's add-on (takeover) notification history entry (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class TakeOverNotifications
    {
        public string ScanName { get; set; }
        public string Type { get; set; }
        public string Title { get; set; }
        public string FinalResult { get; set; }
        public DateTime Time { get; set; }
    }
}
