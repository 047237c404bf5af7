/*
 * Restarts the OS recovery flow on a retry request. It sends an acknowledgement only when the
 * message asks for one, then tells the install processor to start the OS recovery scan.
 */
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.MessageRouter;
using System.Runtime.Versioning;
using Logger = Torritix.DordeTor.Client.Logger;

namespace Torritix.DordeTor.Client.Plugin.UICore.OsRecovery
{
    /// <summary>
    /// Handler for OS Recovery Retry
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class OsRecoveryRetryHandler : MessageRouter.Handler.BaseHandler
    {
        #region Members

        private readonly IOsRecoveryInstallProcessor OsRecoveryInstallProcessor;

        private readonly Logger.ILogger Logger = Torritix.DordeTor.Client.Logger.LogManager.GetLogger(
          typeof(OsRecoveryRetryHandler), null);

        #endregion

        #region Constructors

        public OsRecoveryRetryHandler(IMessageRouterManager messageRouterManager, IOsRecoveryInstallProcessor osRecoveryInstallProcessor)
            : base(messageRouterManager)
        {
            OsRecoveryInstallProcessor = osRecoveryInstallProcessor;
        }

        #endregion

        /// <summary>
        /// Invoke base handler
        /// </summary>
        /// <param name="message"></param>
        public override void Invoke(BaseModel message)
        {
            Logger.Info($"Request message received at Plugin.UICore for  MessageID-{message.MessageHeader.MessageID} and Command-{message.MessageHeader.Command}");

            // Unlike the other request handlers here, the ack depends on the request's AckRequired
            // flag; the scan is started either way.
            if (message.MetaData.AckRequired)
            {
                base.SendAckMessageToExternalClient(message);
                Logger.Info($"Ack message send to client: {message.MetaData.Source} for : {message.MessageHeader.MessageID}-{message.MessageHeader.Command}");
            }
            // Called synchronously with no try/catch around it, so any exception it throws
            // propagates out of Invoke.
            OsRecoveryInstallProcessor.StartOsRecoveryScan();
        }
    }
}
