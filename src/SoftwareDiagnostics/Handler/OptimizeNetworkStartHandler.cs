/*
 * Handles the OptimizeNetwork start message from the UI. It runs the base handler step, sends an
 * acknowledgement to the external client, and then passes the unchanged message to the injected
 * software diagnostics invoke processor, in that order. The handler keeps no state apart from that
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
    /// Handler for OptimizeNetwork -> Start message
    /// </summary>
    [SupportedOSPlatform("windows")]
    internal sealed class OptimizeNetworkStartHandler : BaseHandler
    {
        /// <summary>
        /// The processor that Invoke forwards the start message to; it is assigned only in the
        /// constructor.
        /// </summary>
        private readonly ISoftwareDiagsInvokeProcessor _softwareDiagsInvokeProcessor;
        private readonly ILogger Logger = LogManager.GetLogger(typeof(CleanFilesStartHandler));

        public OptimizeNetworkStartHandler(ISoftwareDiagsInvokeProcessor softwareDiagsInvokeProcessor, IMessageRouterManager messageRouterManager) :
           base(messageRouterManager)
        {
            _softwareDiagsInvokeProcessor = softwareDiagsInvokeProcessor;
        }

        public override void Invoke(BaseModel message)
        {
            Logger.Info("Processing OptimizeNetwork -> start message from UI");

            base.Invoke(message);

            // The acknowledgement call returns before the processor is called, so the client is
            // acknowledged before optimisation work starts.
            SendAckMessageToExternalClient(message);


            // The message is passed on with its header unchanged.
            _softwareDiagsInvokeProcessor.HandlerInvokeProcessor(message);
        }
    }
}
