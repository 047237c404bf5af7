// Stand-in for the framework's notification (WAC toast) record (DomainModel.Notification).
namespace Torritix.DordeTor.Client.DomainModel.Notification
{
    public class NotificationBehavior
    {
        public long QueueId { get; set; }
        public DateTime ModifiedDate { get; set; }
    }
}
