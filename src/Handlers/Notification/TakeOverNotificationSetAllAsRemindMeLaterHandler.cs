/*
 * Marks every takeover notification currently offered to the user as RemindMeLater in the
 * notification manager. It reads the list held by the shared takeover notification processor,
 * returns at once when that list is null or empty, and otherwise updates each entry according to
 * its notification type. Failures are logged and answered with an error acknowledgement.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.Notification
{
    public class TakeOverNotificationSetAllAsRemindMeLaterHandler : BaseHandler
    {
        /// <summary>
        /// Logger object
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(TakeOverNotificationSetAllAsRemindMeLaterHandler));

        /// <summary>
        /// Shared processor whose TakeoverDetailsList supplies the notifications to update; this
        /// handler reads the list but neither filters nor clears it.
        /// </summary>
        private readonly ITakeOverNotificationProcessor NotificationProcessor;

        private readonly IPluginResolver PluginResolver;

        public TakeOverNotificationSetAllAsRemindMeLaterHandler(IPluginResolver pluginResolver,
                                            IMessageRouterManager messageRouterManager,
                                            ITakeOverNotificationProcessor notificationProcessor) : base(messageRouterManager)
        {
            NotificationProcessor = notificationProcessor;
            PluginResolver = pluginResolver;
        }

        /// <summary>
        /// Method to process on RemindMeLater
        /// </summary>
        /// <param name="message">base model message</param>
        public override void Invoke(BaseModel message)
        {
            try
            {
                var notificationManager = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(INotificationManager)) as INotificationManager;
                var takeoverNotificationDetailList = NotificationProcessor.TakeoverDetailsList;
                // An empty or missing list returns without sending any message to the client.
                if (takeoverNotificationDetailList == null || takeoverNotificationDetailList.Count == 0)
                {
                    return;
                }

                foreach (var takeOverNotificationDetails in takeoverNotificationDetailList)
                {
                    // In-built entries are updated with their QueueId and add-on entries without
                    // one; an entry of any other type is skipped.
                    if (takeOverNotificationDetails.NotificationType == NotificationType.InBuilt)
                    {
                        // Each update is awaited synchronously, so an exception stops the loop and
                        // the remaining entries stay unchanged.
                        notificationManager.UpdateInBuiltTakeoverNotificationActionAsync(takeOverNotificationDetails.NotificationId, EActionTaken.RemindMeLater, takeOverNotificationDetails.QueueId).GetAsyncResult();
                        Logger.Info($"Status of " + takeOverNotificationDetails.NotificationId + " as remind me later");
                    }

                    if (takeOverNotificationDetails.NotificationType == NotificationType.AddOn)
                    {
                        notificationManager.UpdateAddOnTakeoverNotificationActionAsync(takeOverNotificationDetails.NotificationId, EActionTaken.RemindMeLater).GetAsyncResult();
                        Logger.Info($"Status of " + takeOverNotificationDetails.NotificationId + " as remind me later");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Error occurred while making Status of all Takeover Notifications as RemindMeLater : " + ex.Message);
                // Only this error path sends an acknowledgement; a successful run sends nothing
                // back from here.
                SendAckMessageOnErrorToExternalClient(message);
            }
        }
    }
}
