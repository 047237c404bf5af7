/*
 * Answers an OS recovery initialization request synchronously. The processor checks and
 * initializes OS recovery, and any details it returns are sent back as a settings response under
 * the same OsRecoveryInitialization API id.
 */
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.MessageRouter;
using System.Runtime.Versioning;
using Logger = Torritix.DordeTor.Client.Logger;

namespace Torritix.DordeTor.Client.Plugin.UICore.OsRecovery
{
    /// <summary>
    /// OsRecovery Initialization Handler
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class OsRecoveryInitializationHandler : MessageRouter.Handler.BaseHandler
    {
        #region Members

        /// <summary>
        /// Performs both the check and the reply, so this handler only passes the API id through.
        /// </summary>
        private readonly IOsRecoveryProcessor OsRecoveryProcessor;

        private readonly Logger.ILogger Logger = Torritix.DordeTor.Client.Logger.LogManager.GetLogger(
          typeof(OsRecoveryInitializationHandler), null);

        #endregion

        #region Constructors

        public OsRecoveryInitializationHandler(IOsRecoveryProcessor osRecoveryProcessor, IMessageRouterManager messageRouterManager)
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

            OsRecoveryDetails osRecoveryDetails = OsRecoveryProcessor.CheckAndInitializeOsRecovery(EApiMessageId.OsRecoveryInitialization);

            // A null result means no settings response is sent from this handler, and there is no
            // separate error reply here either.
            if (osRecoveryDetails != null)
                OsRecoveryProcessor.SendSettingsResponse(osRecoveryDetails, EApiMessageId.OsRecoveryInitialization);

        }
    }
}
