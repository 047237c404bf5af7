/*
 * Takes an internet fix-connection request from the UI and turns it into a DIY20
 * TroubleshootNetwork request. It runs the base handler step and acknowledges the message to the
 * external client. It then overwrites the header's message ID and command in place and passes the
 * message to the injected invoke processor. Because of this rewrite, the processor handles the
 * message exactly as it would a DIY20 TroubleshootNetwork request.
 */
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;

namespace Torritix.DordeTor.Client.Plugin.UICore.SoftwareDiagnostics.Handler
{
    /// <summary>
    /// Handler for InternetFixConnection DIY20 message
    /// </summary>
    internal class InternetFixConnectionHandler : BaseHandler
    {
        /// <summary>
        /// The processor that receives the message after its header has been rewritten to DIY20.
        /// </summary>
        private readonly ISoftwareDiagsInvokeProcessor _softwareDiagsInvokeProcessor;
        private readonly ILogger Logger = LogManager.GetLogger(typeof(InternetFixConnectionHandler));
        /// <summary>        
        /// Constructor for the class
        /// </summary>
        public InternetFixConnectionHandler(ISoftwareDiagsInvokeProcessor softwareDiagsInvokeProcessor, IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {
            _softwareDiagsInvokeProcessor = softwareDiagsInvokeProcessor;
        }
        /// <summary>
        /// Invokes the handler
        /// </summary>
        /// <param name="message">new message being processed</param>
        public override void Invoke(BaseModel message)
        {
            Logger.Info("Processing DIY1 UITroubleshoot message from UI");
            base.Invoke(message);

            // The acknowledgement is sent before the header rewrite, so at that point the message
            // still carries the ID and command it arrived with.
            SendAckMessageToExternalClient(message);
              
            // Both the ID and the command are overwritten, so whatever values came in, the
            // processor receives DIY20 with TroubleshootNetwork.
            message.MessageHeader.MessageID = "DIY20";
            message.MessageHeader.Command = "TroubleshootNetwork";
           
            _softwareDiagsInvokeProcessor.HandlerInvokeProcessor(message);
        }
    }
}
