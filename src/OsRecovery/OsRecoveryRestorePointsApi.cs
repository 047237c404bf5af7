/*
 * Turns the agent's restore-point snapshot response into a UI message. Invoke first releases the
 * OsRecoveryDetails tracker key. If the response carries error details, it reports error code 5001
 * to the external client. Otherwise it adds the snapshot list to a freshly formed response model,
 * clears the job entry and sends that model. Any exception in between produces the same 5001 error
 * reply.
 */
using System;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.Utilities.Contracts;
using Torritix.DordeTor.Client.MessageRouter.Handler;

namespace Torritix.DordeTor.Client.Plugin.UICore.OsRecovery
{
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class OsRecoveryRestorePointsApi : BaseHandler
    {
        /// <summary>
        /// Gets the logger
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(OsRecoveryRestorePointsApi), null);

        /// <summary>
        /// Gets the Message tracker
        /// </summary>

        private readonly IMessageTracker MessageTracker;
        
        /// <summary>
        /// Gets the Message router to send message to the client
        /// </summary>
        private readonly IMessageRouterManager MessageRouterManager;

        /// <summary>
        /// Creates instances of the type OsRecoveryRestorePointsApi
        /// </summary>
        /// <param name="messageRouterManager">Message router</param>
        /// <param name="messageTracker">Message tracker to track messages for the corresponding plugin</param>
        public OsRecoveryRestorePointsApi(IMessageRouterManager messageRouterManager, IMessageTracker messageTracker)
            : base(messageRouterManager)
        {
            MessageTracker = messageTracker;
            // Every send in Invoke goes through this field, which holds the same router instance
            // that is also handed to the base.
            MessageRouterManager = messageRouterManager;
        }

        public override void Invoke(MessageResponse message)
        {
            Logger.Info("Response message received at Plugin.UICore for MessageID - OsRecoveryRestorePointsApi");
            // This model is formed outside the try block, so a failure here propagates out of
            // Invoke instead of reaching the catch.
            BaseModel responseToUI = OsRecoveryUtilities.FormBaseModelReponseToUI(UIPluginCommandTable.OsRecoveryRestorePoints.Command);

            // This runs before any branch, so the key is released on the error, success and
            // exception paths alike.
            MessageTracker.UnRegister(EMessageTrackerkey.OsRecoveryDetails);

            try
            {
                if (null != message.ErrorDetails)
                {
                    Logger.Error($"Error occured while processing {EApiMessageId.GetOsRecoverySnapshots} response");
                    OsRecoveryUtilities.SendErrorRespose(MessageRouterManager, EApiMessageId.GetOsRecoverySnapshots,
                        "5001", "Error occured while processing CheckAndInitializeOsRecovery");
                    return;
                }

                // A payload that is not OsRecoveryDetails gives null here; the next line then
                // throws, and the catch sends the 5001 reply.
                OsRecoveryDetails responseData = message.ResponseData as OsRecoveryDetails;
                responseToUI.MessageHeader.Message.Add(EOsRecoveryMessage.Snapshots.ToString(), responseData.SnapshotDetails);
                // Only the success path clears the job entry; the error and catch paths leave it
                // in place.
                HandlerUtilities.RemoveJobDetailsOnCompletion(null, EApiMessageId.GetOsRecoverySnapshots);
                MessageRouterManager.SendMessageToExternalClient(responseToUI);

            }
            catch (Exception ex)
            {
                Logger.Error("Error occured while getting list of snapshots: " + ex.Message);
                OsRecoveryUtilities.SendErrorRespose(MessageRouterManager, EApiMessageId.GetOsRecoverySnapshots,
                    "5001", "Error occured while processing CheckAndInitializeOsRecovery");
            }
        }
    }
}
