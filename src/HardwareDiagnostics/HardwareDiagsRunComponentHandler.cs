/*
 * Handles a UI request to run a component test. It acknowledges the request to the UI, then passes
 * the whole message to the hardware diagnostics processor with false as the second argument.
 * Nothing else is sent from this handler.
 */
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.HardwareDiagnostics
{
    [SupportedOSPlatform("windows")]
    public class HardwareDiagsRunComponentHandler : BaseHandler
    {
        private readonly IHardwareDiagsProcessor HardwareDiagsProcessor;
        private readonly ILogger Logger = LogManager.GetLogger(typeof(HardwareDiagsRunComponentHandler));

        /// <summary>
        /// Initializes a new instance of the <see cref="HardwareDiagsRunComponentHandler" /> class.
        /// </summary>
        /// <param name="messageRouter">Message Router to facilitate message transfer</param>
        public HardwareDiagsRunComponentHandler(IHardwareDiagsProcessor hardwareDiagsProcessor, IMessageRouterManager messageRouter) : base(messageRouter)
        {
            HardwareDiagsProcessor = hardwareDiagsProcessor;
        }

        public override void Invoke(BaseModel message)
        {
            Logger.Info($"Request message received at Plugin.UICore for  MessageID-{message.MessageHeader.MessageID} and Command-{message.MessageHeader.Command}");
            // The acknowledgement goes out before processing starts, so the UI has it even if
            // ProcessRequest throws.
            SendAckMessageToExternalClient(message);
            HardwareDiagsProcessor.ProcessRequest(message, false);
        }
    }
}
