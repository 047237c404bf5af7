using System;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.Plugin.UICore;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.UIAgent.Handlers
{
    /// <summary>
    /// Handles close applications response message from CDM
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class PreCheckUICloseApplicationsResponseHandler : BaseHandler
    {        
        private static readonly ILogger _logger = LogManager.GetLogger(typeof(PreCheckUICloseApplicationsResponseHandler), null);

        /// <summary>
        /// Constructor to initialize the object of type 'PreCheckUICloseApplicationsResponseHandler'.
        /// </summary>
        /// <param name="messageRouter"></param>
        public PreCheckUICloseApplicationsResponseHandler(IMessageRouterManager messageRouter) : base(messageRouter)
        {
        }

        /// <summary>
        /// Acknowledges the close applications response
        /// </summary>
        /// <param name="message">Holds the Message Data object of type 'BaseModel'.</param>
        public override void Invoke(BaseModel message)
        {
            try
            {
                // This handler only acknowledges the response; no job is registered and nothing is
                // passed on to the plugin.
                _logger.Info("CloseApplicationsResponse from CDM: " + message.MessageHeader.MessageID + " " + message.MessageHeader.Command);
                // Without AckRequired the message is logged and nothing else happens.
                if (message.MetaData.AckRequired)
                {
                    SendAckMessageToExternalClient(message);
                    _logger.Info(string.Format("Acknowledge send for Message: {0} and Command: {1}", message.MessageHeader.MessageID, message.MessageHeader.Command));
                }
            }
            catch (Exception exception)
            {
                // Failures here come from reading the message header or from sending the ack.
                _logger.Error("Unable to process PreCheck->CloseApplicationsResponse command from UI:" + exception.Message);
                //Message for UI
                BaseModel uiMessage = UiPluginHelper.HandleDataMigrationExceptionFormUI();
                // A failed ack is answered with the same generic error notice the request handlers
                // send.
                MessageRouter.SendMessageToExternalClient(uiMessage);
            }
        }
    }
}
