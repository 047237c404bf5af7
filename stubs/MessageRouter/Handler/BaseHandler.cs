// Stand-in for the framework's base handler (MessageRouter.Handler): common replies for handlers.
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;

namespace Torritix.DordeTor.Client.MessageRouter.Handler
{
    public abstract class BaseHandler : IBaseHandler
    {
        private readonly ILogger _logger;

        protected BaseHandler(IMessageRouterManager messageRouterManager)
        {
            MessageRouter = messageRouterManager;
            _logger = LogManager.GetLogger(GetType());
        }

        /// <summary>
        /// The router that handed the message in, and through which replies go out.
        /// </summary>
        public IMessageRouterManager MessageRouter { get; }

        public virtual void Invoke(BaseModel message)
        {
            _logger.Debug($"Received {message?.MessageHeader?.MessageID}/{message?.MessageHeader?.Command}");
        }

        public virtual void Invoke(MessageResponse message)
        {
            _logger.Debug($"Received a response with progress {message?.Progress}");
        }

        public virtual void Invoke(BaseCommand message)
        {
            _logger.Debug($"Received command {message?.MessageId}");
        }

        /// <summary>
        /// A reply to the given request: source and target swapped, the same MessageID and
        /// Command, and an empty message and progress.
        /// </summary>
        public static BaseModel GetDefaultResponse(BaseModel request)
        {
            return new BaseModel
            {
                MetaData = new MetaData
                {
                    Source = request.MetaData?.Target ?? default,
                    Target = request.MetaData?.Source ?? default,
                    SessionSignature = request.MetaData?.SessionSignature,
                    SequenceNumber = request.MetaData?.SequenceNumber ?? 0,
                    MessageType = EMessageType.Response,
                    AckRequired = false,
                    Version = request.MetaData?.Version
                },
                MessageHeader = new MessageHeader
                {
                    MessageID = request.MessageHeader?.MessageID,
                    Command = request.MessageHeader?.Command,
                    Status = true,
                    Message = new Dictionary<string, object>(),
                    Progress = new Dictionary<string, object>()
                }
            };
        }

        /// <summary>
        /// Acknowledges the request to the client that sent it.
        /// </summary>
        public void SendAckMessageToExternalClient(BaseModel request)
        {
            SendAck(request, true);
        }

        /// <summary>
        /// Tells the client that sent the request that it failed.
        /// </summary>
        public void SendAckMessageOnErrorToExternalClient(BaseModel request)
        {
            SendAck(request, false);
        }

        private void SendAck(BaseModel request, bool status)
        {
            var ack = GetDefaultResponse(request);
            ack.MetaData.MessageType = EMessageType.ACK;
            ack.MessageHeader.Status = status;
            MessageRouter.SendMessageToExternalClient(ack);
        }
    }
}
