/*
 * Records an action the user took on a takeover notification. Invoke acknowledges if asked, then
 * reads the queue id, action, notification guid, category and type from the payload, parses them,
 * and builds a TakeOverNotificationDetails. If the notification manager holds a card for that
 * queue id, the card's action is updated first. Valid details are then passed to the shared
 * processor's ProcessTakeOverNotificationAction with false, whether or not a card was found. There
 * is no try block, so exceptions propagate to the caller.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.Notification;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers.Notification;
using Torritix.DordeTor.Client.ServiceRegistry;
using System;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.TakeOver
{
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class TakeOverNotificationPerformHandler : BaseHandler
    {
        private readonly ITakeOverNotificationProcessor NotificationProcessor;
        private readonly ILogger Logger = LogManager.GetLogger(typeof(TakeOverNotificationPerformHandler));
        private readonly IPluginResolver _pluginResolver;
        public TakeOverNotificationPerformHandler(IPluginResolver pluginResolver,
                                                        IMessageRouterManager messageRouterManager,
                                                        ITakeOverNotificationProcessor notificationProcessor)
                                                        : base(messageRouterManager)
        {
            NotificationProcessor = notificationProcessor;
            _pluginResolver = pluginResolver;
        }

        /// <summary
        /// >
        /// Method to process the message sent by UI and return response to UI
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
		 public override void Invoke(BaseModel message)
		{
			// The acknowledgement is sent before any validation, so even a rejected request has
			// been acknowledged.
			if (message.MetaData.AckRequired)
			{
				// Creating a default response model.
				Logger.Info(string.Format("Forming message for MessageID-{0} and Command-{1}", message.MessageHeader.MessageID, message.MessageHeader.Command));
				BaseModel response = GetDefaultResponse(message);
				MessageRouter.SendMessageToExternalClient(response);
					
				// An empty payload is rejected here only when an acknowledgement was requested. Without
				// AckRequired, a null Message is rejected below before the key lookups.
				if (message.MessageHeader.Message == null || message.MessageHeader.Message.Count <= 0)
				{
					Logger.Error("All the required plugins are not loaded properly for executing TakeOverNotificationHandler - UI command");
					return;
				}
			}

			// An empty but non-null payload passes this check and is then rejected by the parsing,
			// because its queue id reads as an empty string.
			if (message.MessageHeader.Message == null)
			{
				Logger.Error("Parameters passed from UI are not valid");
				return;
			}

			// Keys are the enum names of ETakeoverNotificationKeys. A missing key or null value
			// becomes an empty string. For example, queue id "12" with action "clicked" parses to
			// 12 and EActionTaken.Clicked, while "12x" fails the long parse.
			string queueId = message.MessageHeader.Message.ContainsKey(ETakeoverNotificationKeys.QueueId.ToString()) ? Convert.ToString(message.MessageHeader.Message[ETakeoverNotificationKeys.QueueId.ToString()]) : string.Empty;
			string actionTaken = message.MessageHeader.Message.ContainsKey(ETakeoverNotificationKeys.ActionTaken.ToString()) ? Convert.ToString(message.MessageHeader.Message[ETakeoverNotificationKeys.ActionTaken.ToString()]) : string.Empty;
			// The notification guid is neither parsed nor checked and may stay empty.
			string notificationid = message.MessageHeader.Message.ContainsKey(ETakeoverNotificationKeys.NotificationGuid.ToString()) ? Convert.ToString(message.MessageHeader.Message[ETakeoverNotificationKeys.NotificationGuid.ToString()]) : string.Empty;
			string takeovernotificationcategory = message.MessageHeader.Message.ContainsKey(ETakeoverNotificationKeys.TakeOverNotificationCategory.ToString()) ? Convert.ToString(message.MessageHeader.Message[ETakeoverNotificationKeys.TakeOverNotificationCategory.ToString()]) : string.Empty;
			string notificationtype = message.MessageHeader.Message.ContainsKey(ETakeoverNotificationKeys.NotificationType.ToString()) ? Convert.ToString(message.MessageHeader.Message[ETakeoverNotificationKeys.NotificationType.ToString()]) : string.Empty;
			

			// The queue id must parse as a long, and the type, category and action as their enum
			// names in any letter case. Otherwise nothing is recorded.
			if (!long.TryParse(queueId, out long qId)
				|| !Enum.TryParse(notificationtype, true, out NotificationType parsedNotificationType)
				|| !Enum.TryParse(takeovernotificationcategory, true, out ETakeOverNotification parsedCategory)
				|| !Enum.TryParse(actionTaken, true, out EActionTaken parsedActionTaken))
			{
				Logger.Error("Parameters passed from UI are not valid");
				return;
			}

			// Preparing the details
			TakeOverNotificationDetails takeOverNotificationDetails = new TakeOverNotificationDetails
			{
				NotificationId = notificationid,
				NotificationType = parsedNotificationType,
				Category = parsedCategory,
				ActionTaken = parsedActionTaken,
				QueueId = qId
			};

			INotificationManager notificationManagerPlugin = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(INotificationManager)) as INotificationManager;
			// The card is looked up directly by queue id here, unlike ActionCardPerformHandler,
			// which searches all cards by card id.
			CardDetails takeOverCardDetails = notificationManagerPlugin.GetCardDetailsBasedOnQueueIdAsync(qId).ConfigureAwait(continueOnCapturedContext: false).GetAwaiter().GetResult();
			if (takeOverCardDetails != null)
			{
				// The update is keyed by the card's own ID, not the queue id.
				notificationManagerPlugin.UpdateCardDetailsActionAsync(takeOverCardDetails.ID, takeOverNotificationDetails.ActionTaken).ConfigureAwait(continueOnCapturedContext: false).GetAwaiter().GetResult();
			}

			// The details go to the processor even when no card matched the queue id.
			NotificationProcessor.ProcessTakeOverNotificationAction(takeOverNotificationDetails, false);
		}

    }
}
