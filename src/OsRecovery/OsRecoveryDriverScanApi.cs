using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.DriverUpdate;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.Utilities.Contracts;
using Torritix.DordeTor.Client.MessageRouter.Handler;

namespace Torritix.DordeTor.Client.Plugin.UICore.OsRecovery
{
    /// <summary>
    /// Handles the response of the driver scan action of OS Recovery Tool from UIAgent
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class OsRecoveryDriverScanApi: BaseHandler
    {

        /// <summary>
        /// Gets the logger
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(OsRecoveryDriverScanApi), null);

        /// <summary>
        /// Gets the OsRecoveryInstallProcessor
        /// </summary>
        private readonly IOsRecoveryInstallProcessor OsRecoveryInstallProcessor;

        /// <summary>
        /// Gets the Message tracker
        /// </summary>

        private readonly IMessageTracker MessageTracker;


        /// <summary>
        /// Creates instances of the type OsRecoveryDriverScanApi
        /// </summary>
        /// <param name="messageRouterManager">Message router</param>
        /// <param name="osRecoveryInstallProcessor">Instance of OsRecoveryInstallProcessor</param>
        /// <param name="messageTracker">Message tracker to track messages for the corresponding plugin</param>
        public OsRecoveryDriverScanApi(IMessageRouterManager messageRouterManager, IOsRecoveryInstallProcessor osRecoveryInstallProcessor,IMessageTracker messageTracker) : base(messageRouterManager) 
        {
            MessageTracker = messageTracker;
            OsRecoveryInstallProcessor = osRecoveryInstallProcessor;
        }

        /// <summary>
        /// Occurs when the response message is received from the message router for the message Id 
        /// registered(<see cref="EApiMessageId.OsRecoveryDriverScanStatus"/>) corresponding 
        /// to this api execution.
        /// </summary>
        /// <param name="message">message with response</param>
        public override void Invoke(MessageResponse message)
        {
            Logger.Info("Got response for osRecovery Driver Scan.");
            // The cast runs before the error check, so a payload of any other type throws here
            // even when ErrorDetails is set; a null payload passes through.
            var responseData = (DriverUpdateProgressResponse)message.ResponseData;
            if (message.ErrorDetails != null)
            {
                // On error the download progress is not reset and no scan response is processed;
                // the UI only gets an unhandled-install status with the error number.
                OsRecoveryInstallProcessor.InstallStatusMessageToUI(EOsRecoveryInstallError.Unhandled, message.ErrorDetails.ErrorNumber);
                return;
            }

            // Progress is reset before the scan response is processed, so any tracking the
            // processor starts begins from a clean download entry.
            MessageTracker.ResetProgress(EMessageTrackerkey.OsRecoveryDownload);
            OsRecoveryInstallProcessor.ProcessScanResponse(responseData);
            
        }
    }
}
