/*
 * Router handler that forwards every incoming message, unchanged, to the software-diagnostics
 * invoke processor. Its constructor only stores that processor and hands the router manager to
 * BaseHandler.
 */
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.MessageRouter;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.SoftwareDiagnostics.Api
{
    [SupportedOSPlatform("windows")]
    internal class CleanFilesApi : BaseHandler
    {
        private readonly ISoftwareDiagsInvokeProcessor _softwareDiagsInvokeProcessor;
        public CleanFilesApi(ISoftwareDiagsInvokeProcessor softwareDiagsInvokeProcessor,
           IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {
            _softwareDiagsInvokeProcessor = softwareDiagsInvokeProcessor;
        }
        /// <summary>
        /// Any exception from the processor propagates to the router, because nothing here catches
        /// it.
        /// </summary>
        public override void Invoke(MessageResponse message)
        {
            _softwareDiagsInvokeProcessor.ApiInvokeProcessor(message);
        }
    }
}
