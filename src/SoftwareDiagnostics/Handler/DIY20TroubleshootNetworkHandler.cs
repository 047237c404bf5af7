/*
 * Handles a DIY20 TroubleshootNetwork message from the UI. It runs the base handler step,
 * acknowledges the message to the external client, and can rewrite the header command to Recheck
 * before passing the message to the injected invoke processor. Because the rewrite happens after
 * the acknowledgement call, that call receives the header as it arrived, while the processor sees
 * the possibly rewritten command.
 */
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;

namespace Torritix.DordeTor.Client.Plugin.UICore.SoftwareDiagnostics.Handler
{
    /// <summary>
    /// Handler for UITroubleshoot DIY20 message
    /// </summary>
    internal class DIY20TroubleshootNetworkHandler : BaseHandler
    {
        /// <summary>
        /// The processor that receives the message once the Recheck check has been applied; it is
        /// set only in the constructor.
        /// </summary>
        private readonly ISoftwareDiagsInvokeProcessor _softwareDiagsInvokeProcessor;
		private readonly ILogger Logger = LogManager.GetLogger(typeof(DIY20TroubleshootNetworkHandler));
		/// <summary>        
        /// Constructor for the class
        /// </summary>
        public DIY20TroubleshootNetworkHandler(ISoftwareDiagsInvokeProcessor softwareDiagsInvokeProcessor, IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {
            _softwareDiagsInvokeProcessor = softwareDiagsInvokeProcessor;
           
        }
        /// <summary>
        /// Invokes the handler
        /// </summary>
        /// <param name="message">new message being processed</param>
        public override void Invoke(BaseModel message)
        {
			Logger.Info( "Processing DIY20 TroubleshootNetwork message from UI");
            base.Invoke(message);

            SendAckMessageToExternalClient(message);
            // The IsRecheck value is compared as lower-cased text. A boolean true gives "True",
            // which becomes "true" and matches, and so do "TRUE" and "true". A null body, a
            // missing key, "false" or "yes" all leave the command unchanged.
            if (message.MessageHeader.Message != null && message.MessageHeader.Message.TryGetValue("IsRecheck", out object value) && value.ToString().ToLower().Equals("true"))
            {
                // The change is made in place on the shared message object, so the processor
                // receives Recheck instead of the original command.
                message.MessageHeader.Command = "Recheck";
            }
            _softwareDiagsInvokeProcessor.HandlerInvokeProcessor(message);
          
        }
    }
}
