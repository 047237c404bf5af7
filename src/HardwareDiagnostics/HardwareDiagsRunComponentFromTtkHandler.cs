using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.HardwareDiagnostics
{
    /// <summary>
    /// Diag Send Add Request Handled for each component
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class HardwareDiagsRunComponentFromTtkHandler : BaseHandler
    {
        /// <summary>
        /// Reference Object for DiagClientInterface Plugin
        /// </summary>
        private readonly IHardwareDiagsProcessor HardwareDiagsProcessor;

        /// <summary>
        /// To log the UI Agent operations
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(HardwareDiagsRunComponentFromTtkHandler));

        /// <summary>
        /// Initializes a new instance of the <see cref="HardwareDiagsRunComponentFromTtkHandler" /> class.
        /// </summary>
        /// <param name="hardwareDiagsProcessor">hardware Diag Processor reference</param>
        /// <param name="messageRouterManager">Message Router to facilitate message transfer</param>
        public HardwareDiagsRunComponentFromTtkHandler(IHardwareDiagsProcessor hardwareDiagsProcessor, IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {
            // The processor is shared with the other run handlers. Each handler forwards its
            // request with the same flag.
            HardwareDiagsProcessor = hardwareDiagsProcessor;
        }

        /// <summary>
        ///  To Handle the Component JSON results
        /// </summary>
        /// <param name="message">To hold the Component JSON results</param>
        public override void Invoke(BaseModel message)
        {
            // The ID and command are logged before the acknowledgement, so requests can be traced
            // even if processing fails.
            Logger.Info($"Request message received at Plugin.UICore for  MessageID-{message.MessageHeader.MessageID} and Command-{message.MessageHeader.Command}");
            SendAckMessageToExternalClient(message);
            Logger.Debug($"Acknowledgement send at Plugin.UICore  for Message: {message.MessageHeader.MessageID} and Command: {message.MessageHeader.Command}");
            // The acknowledgement is always sent first, so the UI is not waiting while the
            // processor runs. The false flag is passed in the same way by every run handler.
            HardwareDiagsProcessor.ProcessRequest(message, false);
        }
    }
}
