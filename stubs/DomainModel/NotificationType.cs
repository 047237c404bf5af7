// Stand-in for the framework's notification type enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum NotificationType
    {
        InBuilt,
        AddOn,
        AppActionCard,
    }
}
