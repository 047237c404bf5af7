/*
 * Forwards each router message to the software-diagnostics invoke processor unchanged. It stores
 * only that processor and passes the router manager to the base handler.
 */
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.MessageRouter;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.SoftwareDiagnostics.Api
{
    [SupportedOSPlatform("windows")]
    internal class DIY5Api : BaseHandler
    {
        private readonly ISoftwareDiagsInvokeProcessor _softwareDiagsInvokeProcessor;
        public DIY5Api(ISoftwareDiagsInvokeProcessor softwareDiagsInvokeProcessor,
            IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {
            _softwareDiagsInvokeProcessor = softwareDiagsInvokeProcessor;
        }
        /// <summary>
        /// The processor decides what the message asks for; this handler adds no logic or error
        /// handling.
        /// </summary>
        public override void Invoke(MessageResponse message)
        {
            _softwareDiagsInvokeProcessor.ApiInvokeProcessor(message);
        }
    }
}
