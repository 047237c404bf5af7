/*
 * Handles a DIY3 UITroubleshoot message from the UI in three steps in a fixed order: the base
 * handler step, an acknowledgement to the external client, and then a hand-off of the unchanged
 * message to the injected software diagnostics invoke processor. The acknowledgement call returns
 * before the processor call begins, and the handler keeps no state of its own besides the
 * processor and the logger.
 */
using System.Runtime.Versioning;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;

namespace Torritix.DordeTor.Client.Plugin.UICore.SoftwareDiagnostics.Handler
{
    /// <summary>
    /// Handler for UITroubleshoot DIY3 message
    /// </summary>
    [SupportedOSPlatform("windows")]
    internal class DIY3UITroubleshootHandler : BaseHandler
    {
        /// <summary>
        /// Injected processor that does the work for DIY3 messages; Invoke uses it as its last
        /// step.
        /// </summary>
        private readonly ISoftwareDiagsInvokeProcessor _softwareDiagsInvokeProcessor;
		private readonly ILogger Logger = LogManager.GetLogger(typeof(DIY3UITroubleshootHandler));
		/// <summary>        
        /// Constructor for the class
        /// </summary>
        public DIY3UITroubleshootHandler(ISoftwareDiagsInvokeProcessor softwareDiagsInvokeProcessor,IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {
            _softwareDiagsInvokeProcessor = softwareDiagsInvokeProcessor;
            
        }
        /// <summary>
        /// Invokes the handler
        /// </summary>
        /// <param name="message">new message being processed</param>
        public override void Invoke(BaseModel message)
        {
			Logger.Info("Processing DIY3 UITroubleshoot message from UI");
            base.Invoke(message);

            // The acknowledgement is sent first, so the client hears back before the processor
            // starts its work.
            SendAckMessageToExternalClient(message);

			// The same message object goes to the processor, with its ID and command as received.
			_softwareDiagsInvokeProcessor.HandlerInvokeProcessor(message);
        }
    }
}
