/*
 * Windows-only message-router handler that passes each message straight to the shared
 * software-diagnostics invoke processor and does no work of its own. The router manager is used
 * only by the base handler.
 */
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.SoftwareDiagnostics.Api
{
    [SupportedOSPlatform("windows")]
    internal class BoostPerformanceApi : BaseHandler
    {
        private readonly ISoftwareDiagsInvokeProcessor _softwareDiagsInvokeProcessor;
        public BoostPerformanceApi(ISoftwareDiagsInvokeProcessor softwareDiagsInvokeProcessor,
            IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {
            _softwareDiagsInvokeProcessor = softwareDiagsInvokeProcessor;
        }
        /// <summary>
        /// There is no validation or logging here; all handling of the message belongs to the
        /// processor.
        /// </summary>
        public override void Invoke(MessageResponse message)
        {       
            _softwareDiagsInvokeProcessor.ApiInvokeProcessor(message);
        }
    }
}
