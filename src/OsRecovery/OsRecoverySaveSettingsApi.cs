using System;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.Utilities.Contracts;
using Torritix.DordeTor.Client.MessageRouter.Handler;

namespace Torritix.DordeTor.Client.Plugin.UICore.OsRecovery
{
    /// <summary>
    /// Handles the response of the request which saves the settings of the OS Recovery Tool
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class OsRecoverySaveSettingsApi : BaseHandler
    {
        /// <summary>
        /// Gets the logger
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(OsRecoverySaveSettingsApi), null);

        /// <summary>
        /// Gets the OS Recovery Processor
        /// </summary>
        private readonly IOsRecoveryProcessor OsRecoveryProcessor;

        /// <summary>
        /// Gets the Message tracker
        /// </summary>

        private readonly IMessageTracker MessageTracker;

        
        /// <summary>
        /// Creates instances of the type OsRecoverySaveSettingsApi
        /// </summary>
        /// <param name="messageRouterManager">Message router</param>
        /// <param name="osRecoveryProcessor">Instance of OS Recovery Processor</param>
        /// <param name="messageTracker">Message tracker to track messages for the corresponding plugin</param>
        public OsRecoverySaveSettingsApi(IMessageRouterManager messageRouterManager, IOsRecoveryProcessor osRecoveryProcessor, IMessageTracker messageTracker) : base(messageRouterManager)
        {
            OsRecoveryProcessor = osRecoveryProcessor;
            MessageTracker = messageTracker;
        }

        /// <summary>
        /// Occurs when the response message is received from the message router for the message Id 
        /// registered(<see cref="EApiMessageId.SaveOsRecoverySettings"/>) corresponding 
        /// to this api execution.
        /// <para>Handled response coming from the UIAgent for the SaveSettings request</para>
        /// </summary>
        /// <param name="message">message with response</param>
        public override void Invoke(MessageResponse message)
        {
            // The key is released before the error check so a failed save does not keep the tool
            // from terminating.
            MessageTracker.UnRegister(EMessageTrackerkey.OsRecoveryDetails);
            Logger.Info("Response message received at Plugin.UICore for MessageID-OsRecoverySaveSettingsApi");
            try
            {
                if (null != message.ErrorDetails)
                {
                    // Here, we don't need to handle for a SaveSettings failure, as it will be taken care by the plugin itself
                    // in the case if a Scan attempt is made without Saving Settings
                    Logger.Error("Error occured while processing OsRecoverySaveSettingsApi response");
                    // A failed save is only logged; no reply goes to the UI.
                    return;
                }
              
                OsRecoveryDetails responseData = message.ResponseData as OsRecoveryDetails;
                // The status is checked only to log that an install or upgrade is needed; the
                // result triggers no other action here.
                bool isSuccessfulApiResponse = OsRecoveryProcessor.ProcessApiSuccessStatus(responseData);

                if (!isSuccessfulApiResponse)
                {
                    Logger.Info("Installation or Upgrade of OsRecovery Application is required");
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged, and the text names the initialization handler.
                Logger.Error("Error occured while processing OsRecoveryInitializationApi response: " + ex.Message);
            }
        }
    }
}
