/*
 * Marks a notification as completed in the notification manager plugin when the UI sends this
 * command. The queue id comes from the shared takeover notification processor's current QueueId,
 * not from the message payload, which is never read. No acknowledgement is sent, and exceptions
 * raised while resolving the plugin or starting the call are only logged.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using System;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.Notification
{
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class NotificationProcessToastHandler : BaseHandler
    {
        private readonly ITakeOverNotificationProcessor NotificationProcessor;
        private readonly ILogger Logger = LogManager.GetLogger(typeof(NotificationProcessToastHandler));
        public readonly IPluginResolver PluginResolver;
        public NotificationProcessToastHandler(IPluginResolver pluginResolver, IMessageRouterManager messageRouterManager, ITakeOverNotificationProcessor notificationProcessor)
                                                : base(messageRouterManager)
        {
            PluginResolver = pluginResolver;
            NotificationProcessor = notificationProcessor;
        }

        public override void Invoke(BaseModel message)
        {
            try
            {
                Logger.Info(string.Format("Got message for MessageID-{0} and Command-{1} from UI", message.MessageHeader.MessageID, message.MessageHeader.Command));
                // Calling Plugin
                INotificationManager notificationManager = (PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(INotificationManager)) as INotificationManager);
                // The returned task is not awaited, so Invoke returns before completion, and
                // exceptions the task raises later are not seen by the catch below.
                notificationManager.SetNotificationStatusAsCompletedAsync(NotificationProcessor.QueueId);
            }
            catch (Exception ex)
            {
                Logger.Error("Faild to parse ActionTaken Key :" + ex.Message);
            }
        }

    }
}
