/*
 * Handles a UI report of an action taken on a card. Invoke first acknowledges if asked. It then
 * validates the "Id" and "Action" payload values, finds the card among all cards held by the
 * notification manager plugin, and fetches any takeover details stored for the card's queue id.
 * The OOBE check runs next and may remove a toast from WAC. ProcessNotification then records the
 * action and hands off to the shared takeover notification processor. Async plugin calls are
 * waited on synchronously. Exceptions inside the try block are logged and answered with an error
 * acknowledgement.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using System;
using System.Linq;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.Notification
{
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class ActionCardPerformHandler : BaseHandler
    {
        private readonly ITakeOverNotificationProcessor NotificationProcessor;
        private readonly ILogger Logger = LogManager.GetLogger(typeof(ActionCardPerformHandler));
        private readonly IPluginResolver _pluginResolver;
        public ActionCardPerformHandler(IPluginResolver pluginResolver,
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
            // The default acknowledgement goes out before the payload is checked, so the UI gets
            // it even when the request is rejected below.
            if (message.MetaData.AckRequired)
            {
                // Creating a default response model.
                Logger.Info(string.Format("Forming message for MessageID-{0} and Command-{1}", message.MessageHeader.MessageID, message.MessageHeader.Command));
                BaseModel response = GetDefaultResponse(message);
                MessageRouter.SendMessageToExternalClient(response);
			}
			// This check sits outside the try block, so a null or empty payload ends the call with
			// only a log entry and no error acknowledgement.
			if (message.MessageHeader.Message == null || message.MessageHeader.Message.Count <= 0)
			{
				Logger.Error("Required parameters not passed from UI");
				return;
			}

			try
            {
                // A missing key or a null value turns into an empty string, because
                // Convert.ToString returns string.Empty for a null object. For example, Id "42"
                // gives cardId 42, while a missing Id or "abc" fails the parse.
                string actionTaken = message.MessageHeader.Message.TryGetValue("Action", out object actionTakenObj) ? Convert.ToString(actionTakenObj) : string.Empty;
                bool isCardIdValid = long.TryParse(message.MessageHeader.Message.TryGetValue("Id", out object cardIdObj) ? Convert.ToString(cardIdObj) : string.Empty, out long cardId);
                // This overload of Enum.TryParse compares names case-sensitively, so "clicked" is
                // rejected where "Clicked" passes.
                bool isActionTakenValid = Enum.TryParse(actionTaken, out EActionTaken eActionTaken);

                if (!isCardIdValid || !isActionTakenValid)
                {
                    Logger.Error("Parameters passed from UI are not valid");
                    return;
                }

                INotificationManager notificationManagerPlugin = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(INotificationManager)) as INotificationManager;
                // Every card is loaded and the first one whose ID equals cardId is taken. If no
                // card matches, the result is null and handled next.
                CardDetails cardDetails = notificationManagerPlugin.GetAllCardDetailsAsync().ConfigureAwait(continueOnCapturedContext: false).GetAwaiter().GetResult().FirstOrDefault(x => x.ID == cardId);

                if (cardDetails == null)
                {
                    Logger.Error($"Card details not found for card id:{cardId}");
                    return;
                }

                // A null result means no takeover notification is tied to this queue id, which
                // sends ProcessNotification down the plain action card path.
                DomainModel.Notification.TakeOverNotificationDetails existingTakeOverDetails = notificationManagerPlugin.GetTakeOverDetailsBasedOnQueueIdAsync(cardDetails.QueueId).ConfigureAwait(continueOnCapturedContext: false).GetAwaiter().GetResult();

                // The OOBE removal check runs before the action is recorded on the card.
                CheckOOBENotification(notificationManagerPlugin, cardDetails);
                ProcessNotification(cardId, eActionTaken, notificationManagerPlugin, cardDetails, existingTakeOverDetails);


            }
            catch (Exception ex)
            {
                // Only the exception message is logged, not the stack trace.
                Logger.Error("Error occurred while performing action taken for cards:" + ex.Message);
                SendAckMessageOnErrorToExternalClient(message);
            }

        }

        /// <summary>
        /// The action is persisted on the card before branching. When takeover details exist, the
        /// action is copied onto them and passed on with true. Otherwise only a Clicked action
        /// triggers ProcessRequiredActionForWAC, using the queue id as text, and any other action
        /// on a plain card is only recorded.
        /// </summary>
        private void ProcessNotification(long cardId, EActionTaken actionTaken, INotificationManager notificationManagerPlugin, CardDetails cardDetails, DomainModel.Notification.TakeOverNotificationDetails existingTakeOverDetails)
        {
            Logger.Info("Processing the notification.");
            notificationManagerPlugin.UpdateCardDetailsActionAsync(cardId, actionTaken).ConfigureAwait(continueOnCapturedContext: false).GetAwaiter().GetResult();
            if (existingTakeOverDetails != null)
            {
                //For takeover notification, this flow will be triggered. 
                existingTakeOverDetails.ActionTaken = actionTaken;
                NotificationProcessor.ProcessTakeOverNotificationAction(existingTakeOverDetails, true);
            }
            else
            {
                //For action card, this will be called.
                if (actionTaken == EActionTaken.Clicked)
                {
                    NotificationProcessor.ProcessRequiredActionForWAC(cardDetails.QueueId.ToString(), true);

                }
            }
        }

        /// <summary>
        /// Only cards whose Name equals the OOBESetupAction enum name are handled. The toast for
        /// the card's NotificationTypeId is removed from WAC only when current OOBE behavior exists
        /// and carries the same QueueId, so acting on an older OOBE card leaves a newer one in
        /// place.
        /// </summary>
        private void CheckOOBENotification(INotificationManager notificationManagerPlugin, CardDetails cardDetails)
        {
            if (cardDetails.Name == ENotificationName.OOBESetupAction.ToString())
            {
                Logger.Info("Processing OOBE Action card");
                // check if queueid is same as latest oobe queue id, if not do not remove from wac
                DomainModel.Notification.NotificationBehavior oobeNotificationBehaviors = notificationManagerPlugin.GetWacNotificationDetailsAsync(ENotificationName.OOBESetupAction)
                    .ConfigureAwait(continueOnCapturedContext: false).GetAwaiter().GetResult();

                if (oobeNotificationBehaviors != null && oobeNotificationBehaviors.QueueId == cardDetails.QueueId)
                {
                    notificationManagerPlugin.RemoveToastNotificationFromWacAsync(cardDetails.NotificationTypeId).ConfigureAwait(continueOnCapturedContext: false).GetAwaiter().GetResult();
                }
            }
        }
    }
}
