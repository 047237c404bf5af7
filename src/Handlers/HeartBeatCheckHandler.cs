using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers
{
    /// <summary>
    /// Class to acknowledge the heartbeat messages
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class HeartBeatCheckHandler : BaseHandler
    {
        /// <summary>
        /// Initializes Instance for <see cref="HeartBeatCheckHandler"/> class.
        /// </summary>
        /// <param name="messageRouterManager">Instance to <see cref="IMessageRouterManager"/></param>
        public HeartBeatCheckHandler(IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {

        }

        /// <summary>
        /// Send acknowledgement to the sender
        /// </summary>
        /// <param name="message">Inter process message object <see cref="BaseModel"/></param>
        public override void Invoke(BaseModel message)
        {
            // The base handling runs first, then an acknowledgement goes back to the sender.
            base.Invoke(message);
            SendAckMessageToExternalClient(message);
        }
    }
}
