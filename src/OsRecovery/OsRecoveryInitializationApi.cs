using System;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.Utilities.Contracts;
using Torritix.DordeTor.Client.MessageRouter.Handler;

namespace Torritix.DordeTor.Client.Plugin.UICore.OsRecovery
{
    /// <summary>
    /// Handlesthe response of the Process which checks whether the Application of OS Recovery Tool is
    /// already installed and accordingly proceeds with the Installation or Upgrade or Reports the 'Setup'
    /// status of the tool
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class OsRecoveryInitializationApi : BaseHandler 
    {
        /// <summary>
        /// Gets the logger
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(OsRecoveryInitializationApi), null);

        /// <summary>
        /// Gets the Message tracker
        /// </summary>

        private readonly IMessageTracker MessageTracker;

        /// <summary>
        /// Gets the OS Recovery Processor
        /// </summary>
        private readonly IOsRecoveryProcessor OsRecoveryProcessor;

        /// <summary>
        /// Creates instances of the type OsRecoveryInitializationApi
        /// </summary>
        /// <param name="messageRouterManager">Message router</param>
        /// <param name="osRecoveryProcessor">Instance of OsRecoveryProcessor</param>
        /// <param name="messageTracker">Message tracker to track messages for the corresponding plugin</param>
        public OsRecoveryInitializationApi(IMessageRouterManager messageRouterManager, IOsRecoveryProcessor osRecoveryProcessor,
            IMessageTracker messageTracker) : base(messageRouterManager)
        {
            MessageTracker = messageTracker;
            OsRecoveryProcessor = osRecoveryProcessor;
        }

        /// <summary>
        /// Occurs when the response message is received from the message router for the message Id 
        /// registered(<see cref="EApiMessageId.OsRecoveryInitialization"/>) corresponding 
        /// to this api execution.
        /// </summary>
        /// <param name="message">message with response</param>
        public override void Invoke(MessageResponse message)
        {
            // The details key is unregistered first, so it is released even when the error path or
            // the catch block returns early.
            MessageTracker.UnRegister(EMessageTrackerkey.OsRecoveryDetails);
            Logger.Info("Response message received at Plugin.UICore for MessageID-OsRecoveryInitializationApi");
            try
            {
                if (null != message.ErrorDetails)
                {
                    Logger.Error("Error occured while processing OsRecoveryInitializationApi response");
                    // Code 5001 means the reply failed or processing threw; 5002 below means the
                    // reply arrived but an install or upgrade is needed.
                    OsRecoveryUtilities.SendErrorRespose(MessageRouter, EApiMessageId.OsRecoveryInitialization,
                        "5001", "Error occured while processing CheckAndInitializeOsRecovery");
                    return;
                }

                // A payload of another type becomes null here and is handed to the processor as
                // is; any exception lands in the catch and goes out as 5001.
                OsRecoveryDetails responseData = message.ResponseData as OsRecoveryDetails;
                bool isSuccessfulApiResponse = OsRecoveryProcessor.ProcessApiSuccessStatus(responseData);

                if (!isSuccessfulApiResponse)
                {
                    Logger.Info("Installation or Upgrade of OsRecovery Application is required");
                    OsRecoveryUtilities.SendErrorRespose(MessageRouter, EApiMessageId.OsRecoveryInitialization,
                        "5002", "Need Install or Upgrade");
                    return;
                }

                // Settings are sent to the UI only after the processor reports a successful
                // status.
                OsRecoveryProcessor.SendSettingsResponse(responseData, EApiMessageId.OsRecoveryInitialization);
            }
            catch(Exception ex)
            {
                Logger.Error("Error occured while processing OsRecoveryInitializationApi response: " + ex.Message);
                OsRecoveryUtilities.SendErrorRespose(MessageRouter, EApiMessageId.OsRecoveryInitialization,
                    "5001", "Error occured while processing CheckAndInitializeOsRecovery");
            }
        }
    }
}
