using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.MessageRouter;
using System.Runtime.Versioning;
using Logger = Torritix.DordeTor.Client.Logger;

namespace Torritix.DordeTor.Client.Plugin.UICore.OsRecovery
{
    /// <summary>
    /// OS Recovery Space Check Handler
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class OsRecoverySpaceCheckHandler : MessageRouter.Handler.BaseHandler
    {
        #region Members

        private readonly IOsRecoveryProcessor OsRecoveryProcessor;

        private readonly Logger.ILogger Logger = Torritix.DordeTor.Client.Logger.LogManager.GetLogger(
          typeof(OsRecoverySpaceCheckHandler), null);

        #endregion

        #region Constructors

        public OsRecoverySpaceCheckHandler(IOsRecoveryProcessor osRecoveryProcessor, IMessageRouterManager messageRouterManager)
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
            // No ACK is sent here; any reply comes from InitializeOsRecovery.
            Logger.Info($"Request message received at Plugin.UICore for  MessageID-{message.MessageHeader.MessageID} and Command-{message.MessageHeader.Command}");

            // Uses the CheckAndInitializeOsRecovery id, so the response is handled by
            // OsRecoverySpaceCheckApi.
            OsRecoveryProcessor.InitializeOsRecovery(EApiMessageId.CheckAndInitializeOsRecovery);
        }
    }

}
