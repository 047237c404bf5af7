/*
 * Answers a troubleshooting request synchronously. The processor checks and initializes OS
 * recovery under the TroubleShootingOsRecovery id, and any details it returns are sent back as a
 * troubleshoot response.
 */
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.MessageRouter;
using System.Runtime.Versioning;
using Logger = Torritix.DordeTor.Client.Logger;

namespace Torritix.DordeTor.Client.Plugin.UICore.OsRecovery
{
    /// <summary>
    /// OS Recovery Troubleshooting Handler
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class OsRecoveryTroubleshootingHandler : MessageRouter.Handler.BaseHandler
    {
        #region Members

        private readonly IOsRecoveryProcessor OsRecoveryProcessor;

        private readonly Logger.ILogger Logger = Torritix.DordeTor.Client.Logger.LogManager.GetLogger(
          typeof(OsRecoveryTroubleshootingHandler), null);

        #endregion

        #region Constructors

        public OsRecoveryTroubleshootingHandler(IOsRecoveryProcessor osRecoveryProcessor, IMessageRouterManager messageRouterManager)
            : base(messageRouterManager)
        {
            OsRecoveryProcessor = osRecoveryProcessor;
        }

        #endregion

        /// <summary>
        /// Invoke base handler
        /// </summary>
        /// <param name="message"></param>
        public override void Invoke(BaseModel message)
        {
            Logger.Info($"Request message received at Plugin.UICore for  MessageID-{message.MessageHeader.MessageID} and Command-{message.MessageHeader.Command}");

            // Same check as OsRecoveryInitializationHandler, but with a different API id and a
            // troubleshoot reply instead of a settings reply.
            OsRecoveryDetails osRecoveryDetails = OsRecoveryProcessor.CheckAndInitializeOsRecovery(EApiMessageId.TroubleShootingOsRecovery);
            // A null result means this handler sends nothing, not even an ack.
            if (osRecoveryDetails != null)
                OsRecoveryProcessor.SendTroubleShootResponse(osRecoveryDetails);

        }
    }
}
