// Stand-in for the framework's ENotification enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum ENotification
    {
        QueueID,
    }
}
