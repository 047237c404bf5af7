/*
 * Handles a DIY4 UITroubleshoot message from the UI. It first runs the base handler's step, then
 * sends an acknowledgement to the external client, and finally forwards the message, unchanged, to
 * the injected software diagnostics invoke processor. Because the calls are made in sequence, the
 * processor only receives the message once the acknowledgement call has returned. Apart from the
 * processor and the logger, the handler keeps no state.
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
    /// Handler for UITroubleshoot DIY4 message
    /// </summary>
    [SupportedOSPlatform("windows")]
    internal class DIY4UITroubleshootHandler : BaseHandler
    {
        /// <summary>
        /// Injected processor for DIY4 messages. It is set once in the constructor and called at
        /// the end of Invoke.
        /// </summary>
        private readonly ISoftwareDiagsInvokeProcessor _softwareDiagsInvokeProcessor;
		private readonly ILogger Logger = LogManager.GetLogger(typeof(DIY4UITroubleshootHandler));
		/// <summary>        
        /// Constructor for the class
        /// </summary>
        public DIY4UITroubleshootHandler(ISoftwareDiagsInvokeProcessor softwareDiagsInvokeProcessor, IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {
            _softwareDiagsInvokeProcessor = softwareDiagsInvokeProcessor;
            
        }
        /// <summary>
        /// Invokes the handler
        /// </summary>
        /// <param name="message">new message being processed</param>
        public override void Invoke(BaseModel message)
        {
			Logger.Info("Processing DIY4UITroubleshoot message from UI");
            base.Invoke(message);

            // This acknowledgement goes out before any diagnostics work is started for the
            // message.
            SendAckMessageToExternalClient(message);

			// The header is passed on untouched, so the processor sees the DIY4 ID and command
			// exactly as the UI sent them.
			_softwareDiagsInvokeProcessor.HandlerInvokeProcessor(message);
        }
    }
}
