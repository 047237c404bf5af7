/*
 * Records that the user chose never to be reminded about a hardware alert, then acknowledges the
 * request. Invoke passes the message to UpdateAlertStatus with true, where the product-purchased
 * handler passes false. It then sends an ack whether or not the request asked for one.
 */
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using System.Runtime.Versioning;


namespace Torritix.DordeTor.Client.Plugin.UICore.HardwareDiagnostics
{  
    [SupportedOSPlatform("windows")]
    public class HwRemediationNeverRemindMeHandler : BaseHandler
    {  
        #region private & protected Fields

        private readonly ILogger Logger;
        private readonly IHardwareDiagsProcessor HardwareDiagsProcessor;
        #endregion

        #region public Constructor

        public HwRemediationNeverRemindMeHandler(IHardwareDiagsProcessor hardwareDiagsProcessor, IMessageRouterManager messageRouter) : base(messageRouter)
        {
            Logger = LogManager.GetLogger(this.GetType());  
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

            // Runs before the ack, so the ack is sent only if this call returns without throwing.
            HardwareDiagsProcessor.UpdateAlertStatus(message, true);    
           
            SendAckMessageToExternalClient(message);
        }

        #endregion
    }
}
