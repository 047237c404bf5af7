// Stand-in for the framework's takeover notification record (DomainModel.Notification).
namespace Torritix.DordeTor.Client.DomainModel.Notification
{
    public class TakeOverNotificationDetails
    {
        public string NotificationId { get; set; }
        public long QueueId { get; set; }
        public NotificationType NotificationType { get; set; }
        public ETakeOverNotification Category { get; set; }
        public EActionTaken ActionTaken { get; set; }
        public int Priority { get; set; }
        /// <summary>Unix timestamp (seconds).</summary>
        public long LastModifiedTime { get; set; }
        /// <summary>The message body shown by the UI for this notification.</summary>
        public Dictionary<string, object> Parameters { get; set; }
    }
}
