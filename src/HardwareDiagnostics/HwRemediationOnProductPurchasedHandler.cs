/*
 * Handles the UI's notice that a recommended product was purchased. Invoke updates the alert
 * status with false and acks the request unconditionally. It then sends a second message: the
 * default response for the request, with its payload replaced by the message map that
 * ConstructInitExtensionMessage builds.
 */
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.HardwareDiagnostics
{  
    [SupportedOSPlatform("windows")]
    public class HwRemediationOnProductPurchasedHandler : BaseHandler
    {  
        #region private & protected Fields

        private readonly ILogger Logger;
        private readonly IInitExtensionHelper InitExtensionHelper;
        private readonly IHardwareDiagsProcessor HardwareDiagsProcessor;
        #endregion

        #region public Constructor

        public HwRemediationOnProductPurchasedHandler(IInitExtensionHelper initExtensionHelper, IHardwareDiagsProcessor hardwareDiagsProcessor, IMessageRouterManager messageRouter) : base(messageRouter)
        {
            Logger = LogManager.GetLogger(this.GetType());
            InitExtensionHelper = initExtensionHelper;
            HardwareDiagsProcessor = hardwareDiagsProcessor;
        }

        #endregion

        #region public methods

        /// <summary>
        /// This method does an invoke on requests
        /// </summary>
        /// <param name="message"></param>
        public override void Invoke(BaseModel message)
        {
            Logger.Info($"Request message received at Plugin.UICore for MessageID-{message.MessageHeader.MessageID} and Command-{message.MessageHeader.Command}");

            // Passing false here, against true in the never-remind-me handler, is the only
            // difference between the two status updates.
            HardwareDiagsProcessor.UpdateAlertStatus(message, false);

            SendAckMessageToExternalClient(message);

            #region InitExtensions send

            BaseModel reply = GetDefaultResponse(message);
            // Only the Message map of the constructed model is kept; the reply's ID and command
            // come from the default response for this request.
            reply.MessageHeader.Message = InitExtensionHelper.ConstructInitExtensionMessage(MessageRouter).MessageHeader.Message;
            MessageRouter.SendMessageToExternalClient(reply);

            #endregion
        }

        #endregion
    }
}
