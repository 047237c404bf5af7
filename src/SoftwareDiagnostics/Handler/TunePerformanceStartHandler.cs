/*
 * Handles the TunePerformance start message from the UI. It runs the base handler step, sends an
 * acknowledgement to the external client, and then passes the unchanged message to the injected
 * software diagnostics invoke processor. Because these calls are sequential, the acknowledgement
 * call completes before any tuning work begins. The handler keeps no state besides the processor
 * and the logger.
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
    /// Handler for TunePerformance -> Start message
    /// </summary>
    [SupportedOSPlatform("windows")]
    internal class TunePerformanceStartHandler : BaseHandler
    {
        /// <summary>
        /// The processor that Invoke forwards the start message to; it is set once in the
        /// constructor.
        /// </summary>
        private readonly ISoftwareDiagsInvokeProcessor _softwareDiagsInvokeProcessor;
        private readonly ILogger Logger = LogManager.GetLogger(typeof(TunePerformanceStartHandler));
        public TunePerformanceStartHandler(ISoftwareDiagsInvokeProcessor softwareDiagsInvokeProcessor, IMessageRouterManager messageRouterManager) :
            base(messageRouterManager)
        {
            _softwareDiagsInvokeProcessor = softwareDiagsInvokeProcessor;

        }

        public override void Invoke(BaseModel message)
        {
            Logger.Info("Processing TunePerformance -> start message from UI");

            base.Invoke(message);

            // The acknowledgement comes first, so the client receives it whether or not the
            // processor call that follows succeeds.
            SendAckMessageToExternalClient(message);
            // The header goes to the processor unchanged.
            _softwareDiagsInvokeProcessor.HandlerInvokeProcessor(message);
        }
    }
}
