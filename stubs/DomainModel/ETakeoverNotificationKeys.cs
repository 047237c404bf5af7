// Stand-in for the framework's ETakeoverNotificationKeys enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum ETakeoverNotificationKeys
    {
        ActionTaken,
        NotificationGuid,
        NotificationType,
        QueueId,
        TakeOverNotificationCategory,
    }
}
