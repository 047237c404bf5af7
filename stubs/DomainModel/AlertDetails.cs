// Stand-in for the framework's hardware alert model (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class AlertDetails
    {
        public int TrapId { get; set; }
        public string EventId { get; set; }
        public string Commodity { get; set; }
        public string CaseId { get; set; }
        public EEventSource EventSource { get; set; }
        /// <summary>Unix timestamp (seconds).</summary>
        public long? ModifiedTime { get; set; }
        public AlertRecommendations AlertRecommendations { get; set; }
    }
}
