/*
 * Forwards OS recovery responses from the message router to the job currently in progress, or
 * sends an error reply when the response carries nothing usable. OnResponseReceived has an
 * event-handler shape. The router given to the constructor is used both for the error reply and
 * for normal forwarding.
 */
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.Utilities;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.OsRecovery
{
    [SupportedOSPlatform("windows")]
    public class OsRecoveryEventProcessor : IOsRecoveryEventProcessor
    {
        private readonly IMessageRouterManager MessageRouter;
        private readonly ILogger Logger = LogManager.GetLogger(typeof(OsRecoveryEventProcessor));

        #region Public Methods
        public OsRecoveryEventProcessor(IMessageRouterManager messageRouter)
        {
            MessageRouter = messageRouter;
        }

        public void OnResponseReceived(object sender, MessageResponse response)
        {
            // A response with an empty request-details collection is treated the same as a null
            // one. The error reply, with code 5001, is addressed to the message id of the
            // in-progress OsRecovery job.
            if (response == null || response.RequestDetails == null || response.RequestDetails.Count == 0)
            {
                Logger.Error("OsRecovery response is null or RequestId is null or empty, hence dropping the command");
                var messageId = HandlerUtilities.GetMessageIdFromJobDetailsInProgress("OsRecovery");
                OsRecoveryUtilities.SendErrorRespose(MessageRouter, messageId, "5001", "OsRecovery response is null or RequestId is null or empty, hence dropping the response");
                return;
            }
            MessageRouter.ProcessInternalResponse(response, HandlerUtilities.GetJobDetailsInProgress());
        }

        #endregion
    }
}
