using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using System.Runtime.Versioning;
namespace Torritix.DordeTor.Client.Plugin.UICore.HardwareDiagnostics
{
    /// <summary>
    /// Handles Run Default requests from the UI web interface.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class HardwareDiagsRunDefaultHandler : BaseHandler
    {
        private readonly IHardwareDiagsProcessor HardwareDiagsProcessor;
        private readonly ILogger Logger = LogManager.GetLogger(typeof(HardwareDiagsRunDefaultHandler));

        /// <summary>
        /// Initializes a new instance of the <see cref="HardwareDiagsRunDefaultHandler" /> class.
        /// </summary>
        /// <param name="hardwareDiagsProcessor">hardware Diag Processor reference</param>
        /// <param name="messageRouterManager">Message Router to facilitate message transfer</param>
        public HardwareDiagsRunDefaultHandler(IHardwareDiagsProcessor hardwareDiagsProcessor, IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {
            HardwareDiagsProcessor = hardwareDiagsProcessor;
        }

        /// <summary>
        /// It handles the Run Default messages that triggered from UI WebInterface.
        /// </summary>
        /// <param name="message">MessageResponse</param>
        public override void Invoke(BaseModel message)
        {
            Logger.Info($"Request message received at Plugin.UICore for  MessageID-{message.MessageHeader.MessageID} and Command-{message.MessageHeader.Command}");
            SendAckMessageToExternalClient(message);
            Logger.Debug($"Acknowledgement send at Plugin.UICore  for Message: {message.MessageHeader.MessageID} and Command: {message.MessageHeader.Command}");
            // The acknowledgement is sent before processing, so a long scan does not hold back the
            // UI's request reply.
            HardwareDiagsProcessor.ProcessRequest(message, false);
        }
    }
}
