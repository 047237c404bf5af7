using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.Utilities.Contracts;
using System;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.OsRecovery
{
    /// <summary>
    ///  Specifies the Osrecovery Apply snap shot details.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class OsRecoveryApplySnapShotApi : BaseHandler
    {
        #region PRIVATE VARIABLES
        readonly IMessageTracker MessageTracker;
        readonly IProcessUtility ProcessUtility;

        #endregion

        #region PRIVATE PROPERTIES
        private readonly ILogger Logger = LogManager.GetLogger(typeof(OsRecoveryApplySnapShotApi));
        #endregion


        /// <summary>
        /// Initializes a new instance of the <see cref="OsRecoveryApplySnapShotApi"/> class.
        /// </summary>
        /// <param name="messageRouterManager">Reference to message router manager implementation</param>
        /// <param name="messageTracker">Reference to Message tracker implementation</param>
        /// <param name="processUtility"> Reference to ProcessUtility implementation</param>
        public OsRecoveryApplySnapShotApi(IMessageRouterManager messageRouterManager, IMessageTracker messageTracker, IProcessUtility processUtility) : base(messageRouterManager)
        {
            this.MessageTracker = messageTracker;
            this.ProcessUtility = processUtility;
        }

        /// <summary>
        /// Expected response to be received after trigger (request) to invoke Api to ApiHandler
        /// </summary>
        /// <param name="message">Response message from API handler to Plugin in string format</param>
        public override void Invoke(MessageResponse message)
        {
            // Defaults to false so errors and exceptions are reported to the UI as a failed
            // recovery and never trigger a restart.
            bool recoveryStatus = false;
            BaseModel baseModel = OsRecoveryUtilities.FormBaseModelReponseToUI(UIPluginCommandTable.OsRecoveryApplySnapShot.Command);
            // Unregistered before processing, so the tracker is cleared even if handling below
            // throws.
            MessageTracker.UnRegister(EMessageTrackerkey.OsRecoveryApplySnapShotApi);
            Logger.Info("Response message received at Plugin.UICore for MessageID - OsRecoveryApplySnapShotApi");

            try
            {
                if(message.ErrorDetails != null)
                {
                    Logger.Error("Error occured while processing OsRecoveryApplySnapshotApi response");
                }
                else
                {
                    OsRecoveryDetails osRecoveryDetails = message.ResponseData as OsRecoveryDetails;
                    // A ResponseData of another type gives null here, and the exception is caught,
                    // so the status stays false.
                    recoveryStatus = osRecoveryDetails.RecoveryStatus;
                    Logger.Info($"Apply snapshot {nameof(osRecoveryDetails.RecoveryStatus)}: {osRecoveryDetails.RecoveryStatus}");
                }

                HandlerUtilities.RemoveJobDetailsOnCompletion(null, EApiMessageId.OsRecoveryApplySnapShotApi);
            }
            catch(Exception ex)
            {
                Logger.Error("Error occured while processing OsRecoveryApplySnapshotApi response: " + ex.Message);
            }

            baseModel.MessageHeader.Message[nameof(EOsRecoveryMessage.RecoveryStatus)] = recoveryStatus;
            // The UI is told the result before any restart begins.
            MessageRouter.SendMessageToExternalClient(baseModel);
            if (recoveryStatus)
                ProcessUtility.RestartSystem("3");
        }

    }
}
