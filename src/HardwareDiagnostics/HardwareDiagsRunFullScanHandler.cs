using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.HardwareDiagnostics
{
    /// <summary>
    /// Handles Run Full Scan requests from the UI web interface.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class HardwareDiagsRunFullScanHandler : BaseHandler
    {
        private readonly IHardwareDiagsProcessor HardwareDiagsProcessor;
        private readonly ILogger Logger = LogManager.GetLogger(typeof(HardwareDiagsRunFullScanHandler));

        /// <summary>
        /// Initializes a new instance of the <see cref="HardwareDiagsRunFullScanHandler" /> class.
        /// </summary>
        /// <param name="hardwareDiagsProcessor">hardware Diag Processor reference</param>
        /// <param name="messageRouter">Message Router to facilitate message transfer</param>
        public HardwareDiagsRunFullScanHandler(IHardwareDiagsProcessor hardwareDiagsProcessor, IMessageRouterManager messageRouter) : base(messageRouter)
        {
            HardwareDiagsProcessor = hardwareDiagsProcessor;
        }

        /// <summary>
        /// It handles the Run Full Scan messages that triggered from UI WebInterface.
        /// </summary>
        /// <param name="message">MessageResponse</param>
        public override void Invoke(BaseModel message)
        {
            Logger.Info($"Request message received at Plugin.UICore for MessageID-{message.MessageHeader.MessageID} and Command-{message.MessageHeader.Command}");
            SendAckMessageToExternalClient(message);
            Logger.Debug($"Acknowledgement send at Plugin.UICore for Message: {message.MessageHeader.MessageID} and Command: {message.MessageHeader.Command}");
            // The request is handled the same way as the default and component runs, with the
            // false flag.
            HardwareDiagsProcessor.ProcessRequest(message, false);
        }
    }
}
