// Stand-in for the framework's handler contract (MessageRouter): what the router invokes.
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.MessageRouter
{
    public interface IBaseHandler
    {
        /// <summary>Handles a message from the UI.</summary>
        void Invoke(BaseModel message);

        /// <summary>Handles an agent's response to a job.</summary>
        void Invoke(MessageResponse message);

        /// <summary>Handles an internal command.</summary>
        void Invoke(BaseCommand message);
    }
}
