// Stand-in for the framework's message router contract (MessageRouter).
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.MessageRouter
{
    public interface IMessageRouterManager
    {
        /// <summary>Hands a message from an external client (the UI) to its handler.</summary>
        void ProcessExternalRequest(BaseModel message);

        /// <summary>Hands an internal command to the handler named after its MessageId.</summary>
        void ProcessInternalRequest(BaseCommand command);

        /// <summary>Hands an agent's response to the handler of the job it answers.</summary>
        void ProcessInternalResponse(MessageResponse response, Dictionary<string, EApiMessageId> jobDetails);

        /// <summary>Sends a message to the connected external client.</summary>
        void SendMessageToExternalClient(BaseModel message);

        /// <summary>The session signature of a client.</summary>
        string GetClientSession(EClientSource source);

        /// <summary>Records a client's connection state, and gives it a new session when asked.</summary>
        void UpdateClientConnectionState(bool isConnected, EClientSource source, bool refreshSession);
    }
}
