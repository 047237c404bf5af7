/*
 * Answers a UI request for takeover notifications. It acknowledges if asked, then has the shared
 * processor show one entry from its TakeoverDetailsList, preferring the lowest Priority value and,
 * within it, the most recently modified entry. A null or empty list leads to nothing beyond the
 * acknowledgement. Exceptions are logged without a reply, including a LastModifiedTime that cannot
 * convert to Int64.
 */
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using System;
using System.Linq;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.Notification
{
	[System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class TakeOverNotificationGetHandler : BaseHandler
    {
        private readonly ILogger Logger = LogManager.GetLogger(typeof(TakeOverNotificationGetHandler));
        private readonly ITakeOverNotificationProcessor NotificationProcessor;

        public TakeOverNotificationGetHandler(IMessageRouterManager messageRouterManager, ITakeOverNotificationProcessor notificationProcessor) : base(messageRouterManager)
        {
            NotificationProcessor = notificationProcessor;
        }

        /// <summary
        /// >
        /// Method to process the message sent by UI and return response to UI
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public override void Invoke(BaseModel message)
        {
            try
            {
                if (message.MetaData.AckRequired)
                {
                    // Creating a default response model.
                    Logger.Info(string.Format("Forming message for MessageID-{0} and Command-{1}", message.MessageHeader.MessageID, message.MessageHeader.Command));
                    BaseModel response = GetDefaultResponse(message);
                    MessageRouter.SendMessageToExternalClient(response);
                }
                if (NotificationProcessor.TakeoverDetailsList != null && NotificationProcessor.TakeoverDetailsList.Count != 0)
                {
                    // The second OrderBy becomes the main sort key. LINQ ordering is stable, so
                    // the earlier descending time order survives as the tie-breaker among equal
                    // priorities. For example, items (priority 2, newest), (1, older) and (1,
                    // newer) select (1, newer). LastModifiedTime is read as a Unix timestamp.
                    var orderedItems = NotificationProcessor.TakeoverDetailsList
                                   .OrderByDescending(x => Convert.ToInt64(x.LastModifiedTime).ConvertToSystemDateTimeFromUnixTimeStamp())
                                   .OrderBy(x => x.Priority);
                    NotificationProcessor.ShowTakeOverNotification(orderedItems.FirstOrDefault());
                }

            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while getting AckRequired :" + ex.Message);
            }

        }
    }
}
