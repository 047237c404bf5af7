// Stand-in for the framework's EMessageType enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EMessageType
    {
        ACK,
        ApplicationMessage,
        Callback,
        Command,
        Event,
        Notification,
        REQUEST,
        Reponse,
        Request,
        Response,
        UIFeedback,
        command,
    }
}
