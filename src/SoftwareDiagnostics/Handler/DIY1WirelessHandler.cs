/*
 * Handles a DIY1 wireless message from the UI by running the base handler's own step,
 * acknowledging the message to the external client, and then passing the same message object to
 * the injected software diagnostics invoke processor. The handler does not read or change the
 * message itself. Because the steps run in order on one thread, the acknowledgement call finishes
 * before the processor receives the message.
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
    /// Handler for UITroubleshoot DIY1 message
    /// </summary>
    [SupportedOSPlatform("windows")]
    internal class DIY1WirelessHandler : BaseHandler
    {
        /// <summary>
        /// The processor that Invoke hands the incoming message to; it is assigned once in the
        /// constructor and never replaced.
        /// </summary>
        private readonly ISoftwareDiagsInvokeProcessor _softwareDiagsInvokeProcessor;
		private readonly ILogger Logger = LogManager.GetLogger(typeof(DIY1WirelessHandler));
		/// <summary>        
        /// Constructor for the class
        /// </summary>
        public DIY1WirelessHandler(ISoftwareDiagsInvokeProcessor softwareDiagsInvokeProcessor,IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {
            _softwareDiagsInvokeProcessor = softwareDiagsInvokeProcessor;
            
        }
        /// <summary>
        /// Invokes the handler
        /// </summary>
        /// <param name="message">new message being processed</param>
        public override void Invoke(BaseModel message)
        {
			Logger.Info("Processing DIY1 Wireless message from UI");
            base.Invoke(message);

            // Called before the processor, so the acknowledgement does not wait on whatever work
            // the processor does.
            SendAckMessageToExternalClient(message);

            // The message goes on exactly as received, with its header still carrying the DIY1 ID
            // and command.
            _softwareDiagsInvokeProcessor.HandlerInvokeProcessor(message);
        }
    }
}
