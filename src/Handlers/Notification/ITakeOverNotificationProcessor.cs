using System.Collections.Generic;
using Torritix.DordeTor.Client.DomainModel.Notification;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.Notification
{
    /// <summary>
    /// Interface for TakeOverNotificationProcessor
    /// </summary>
    public interface ITakeOverNotificationProcessor
    {
        /// <summary>
        /// Gets or sets the take over notification list
        /// </summary>
        List<TakeOverNotificationDetails> TakeoverDetailsList { get; set; }

        /// <summary>
        /// To process the open take over notifications
        /// </summary>
        /// <param name="notificationQueueId">Notification queue id</param>
        void ProcessOpenTakeOverNotifications(string notificationQueueId = "");

        /// <summary>
        /// To process the required action for WAC
        /// </summary>
        /// <param name="queueId">Queue id</param>
        /// <param name="isActionTaken">Whether the action was taken</param>
        void ProcessRequiredActionForWAC(string queueId, bool isActionTaken = false);

        /// <summary>
        /// To process the take over notification action
        /// </summary>
        /// <param name="takeOverNotificationDetails">Notification details</param>
        /// <param name="isActionTaken">Whether the action was taken</param>
        void ProcessTakeOverNotificationAction(TakeOverNotificationDetails takeOverNotificationDetails, bool isActionTaken = false);

        /// <summary>
        /// To show the take over notification
        /// </summary>
        /// <param name="takeOverNotificationDetails">Notification details</param>
        void ShowTakeOverNotification(TakeOverNotificationDetails takeOverNotificationDetails);

        /// <summary>
        /// Gets or sets the queue id
        /// </summary>
        string QueueId { get; set; }
    }
}
