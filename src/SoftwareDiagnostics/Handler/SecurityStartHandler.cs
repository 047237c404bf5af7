/*
 * Handles the Security start message from the UI. It runs the base handler step, acknowledges the
 * message to the external client, and then passes the same message object, unchanged, to the
 * injected software diagnostics invoke processor. The calls run in sequence, so the
 * acknowledgement has returned before the processor receives the message.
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
    /// Handler for Security -> Start message
    /// </summary>
    [SupportedOSPlatform("windows")]
    internal sealed class SecurityStartHandler : BaseHandler
    {
        /// <summary>
        /// The processor that receives the Security start message at the end of Invoke; it is
        /// assigned only in the constructor.
        /// </summary>
        private readonly ISoftwareDiagsInvokeProcessor _softwareDiagsInvokeProcessor;
		private readonly ILogger Logger = LogManager.GetLogger(typeof(SecurityStartHandler));
		public SecurityStartHandler( ISoftwareDiagsInvokeProcessor softwareDiagsInvokeProcessor,IMessageRouterManager messageRouterManager) :
            base(messageRouterManager)
        {
            _softwareDiagsInvokeProcessor = softwareDiagsInvokeProcessor;

        }

        public override void Invoke(BaseModel message)
        {
			Logger.Info("Processing Security -> start message from UI");

            base.Invoke(message);

            // Sent before processing, so the acknowledgement does not wait for the security work.
            SendAckMessageToExternalClient(message);

            // The message is handed over with its ID and command as received.
            _softwareDiagsInvokeProcessor.HandlerInvokeProcessor(message);

        }
    }
}
