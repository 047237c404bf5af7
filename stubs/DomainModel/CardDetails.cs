// Stand-in for the framework's action card record (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class CardDetails
    {
        public long ID { get; set; }
        public string Name { get; set; }
        public NotificationType NotificationType { get; set; }
        public int NotificationTypeId { get; set; }
        /// <summary>Rank, as the int value of ECardRank.</summary>
        public int Priority { get; set; }
        public EActionTaken Action { get; set; }
        /// <summary>Unix timestamp (seconds).</summary>
        public long LastModifiedTime { get; set; }
        public long QueueId { get; set; }
        public Dictionary<string, string> AdditionalData { get; set; }
    }
}
