/*
 * Router handler that writes a debug log line and then passes the message, unchanged, to the
 * software-diagnostics invoke processor. The processor and a per-type logger are its only state,
 * and the base handler keeps the router manager.
 */
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.SoftwareDiagnostics.Api
{
    [SupportedOSPlatform("windows")]
    internal class DIY20Api : BaseHandler
    {
        private readonly ISoftwareDiagsInvokeProcessor _softwareDiagsInvokeProcessor;
        private readonly ILogger Logger = LogManager.GetLogger(typeof(DIY20Api));
        public DIY20Api(ISoftwareDiagsInvokeProcessor softwareDiagsInvokeProcessor,IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {
            _softwareDiagsInvokeProcessor = softwareDiagsInvokeProcessor;
        }
        public override void Invoke(MessageResponse message)
        {
            // The debug line is written before forwarding, so it appears even when the processor
            // then throws.
            Logger.Debug("DIY20 message response");
            _softwareDiagsInvokeProcessor.ApiInvokeProcessor(message);
        }
    }
}
