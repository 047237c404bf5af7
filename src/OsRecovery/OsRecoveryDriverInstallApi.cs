using System.Runtime.Versioning;

using Torritix.DordeTor.Client.DomainModel.DriverUpdate;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.Utilities.Contracts;

namespace Torritix.DordeTor.Client.Plugin.UICore.OsRecovery
{
    /// <summary>
    /// Specifies the Driver Update install initiation.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class OsRecoveryDriverInstallApi : BaseHandler
    {
        #region Private Members
        private readonly ILogger Logger = LogManager.GetLogger(typeof(OsRecoveryDriverInstallApi));
        private readonly IMessageTracker MessageTracker;
        private readonly IOsRecoveryInstallProcessor OsRecoveryInstallProcessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="OsRecoveryDriverInstallApi"/> class.
        /// </summary>
        /// <param name="messageRouterManager">Reference to message router manager implementation</param>
        /// <param name="osRecoveryInstallProcessor">Reference to Os Recovery install processor</param>
        /// <param name="messageTracker">Reference to Message Tracker</param>
        public OsRecoveryDriverInstallApi(IMessageRouterManager messageRouterManager, IOsRecoveryInstallProcessor osRecoveryInstallProcessor, IMessageTracker messageTracker) : base(messageRouterManager)
        {
            MessageTracker = messageTracker;
            OsRecoveryInstallProcessor = osRecoveryInstallProcessor;
        }
        #endregion

        #region Public methods  
        /// <summary>
        /// Response message is received form scar api.
        /// </summary>
        /// <param name="message">Message received.</param>
        public override void Invoke(MessageResponse message)
        {
            Logger.Info("Response received for osRecovery driver install.");
            // A direct cast throws if ResponseData is of another type; a null passes through.
            DriverUpdateProgressResponse response = (DriverUpdateProgressResponse)message.ResponseData;
            // The error is reported whenever error details are present, with or without a
            // response object.
            if (message.ErrorDetails != null)
            {
                OsRecoveryInstallProcessor.InstallStatusMessageToUI(EOsRecoveryInstallError.Unhandled, message.ErrorDetails.ErrorNumber);
            }
            else
            {
                // Progress is reset before the response is handled, so the tracker starts fresh
                // for this result.
                MessageTracker.ResetProgress(EMessageTrackerkey.OsRecoveryDriverInstallApi);
                OsRecoveryInstallProcessor.ProcessInstallResponse(response);
            }
        }
        #endregion
    }
}
