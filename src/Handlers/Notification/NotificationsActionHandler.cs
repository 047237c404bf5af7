/*
 * Forwards a queue id from the UI payload to the shared takeover notification processor so it can
 * carry out the required WAC action. It passes false as the second argument, whereas the Clicked
 * path in ActionCardPerformHandler passes true. Nothing is sent back to the UI, and exceptions are
 * not caught here.
 */
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.Notification
{
	[System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class NotificationsActionHandler : BaseHandler
    {
        private readonly ILogger Logger = LogManager.GetLogger(typeof(NotificationsActionHandler));

        private readonly ITakeOverNotificationProcessor NotificationProcessor;

        public NotificationsActionHandler(IMessageRouterManager messageRouterManager, ITakeOverNotificationProcessor notificationProcessor) : base(messageRouterManager)
        {
            NotificationProcessor = notificationProcessor;
        }
        public override void Invoke(BaseModel message)
        {
            // The key is the name of ENotification.QueueID. A missing key or a null value ends the
            // call silently. The value is passed on as its ToString text without checking that it
            // is numeric.
            if (message.MessageHeader.Message.ContainsKey(ENotification.QueueID.ToString()))
            {
                if (message.MessageHeader.Message[ENotification.QueueID.ToString()] != null)
                {
                    string queueId = message.MessageHeader.Message[ENotification.QueueID.ToString()].ToString();
                    Logger.Debug($"Calling ProcessRequiredActionForWAC for queue id {queueId}");
                    NotificationProcessor.ProcessRequiredActionForWAC(queueId, false);
                }
            }
        }

    }
}
