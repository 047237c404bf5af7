/*
 * Handles a DIY13 UI troubleshoot message from the UI. It logs the message, runs the base
 * handling, acknowledges the sender and passes the message on to the software diagnostics invoke
 * processor, which builds and starts the scan.
 */
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.MessageRouter;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.SoftwareDiagnostics.Handler
{
    [SupportedOSPlatform("windows")]
    internal class DIY13UITroubleshootHandler : BaseHandler
    {
        #region Private Member Variables
        private readonly ISoftwareDiagsInvokeProcessor _softwareDiagsInvokeProcessor;
        private readonly ILogger Logger = LogManager.GetLogger(typeof(DIY13UITroubleshootHandler));
        #endregion

        #region Constructor
        public DIY13UITroubleshootHandler(ISoftwareDiagsInvokeProcessor softwareDiagsInvokeProcessor, IMessageRouterManager messageRouterManager)
            : base(messageRouterManager)
        {
            _softwareDiagsInvokeProcessor = softwareDiagsInvokeProcessor;
        }
        #endregion

        #region Public Methods
        public override void Invoke(BaseModel message)
        {
            Logger.Info("Processing DIY13 UITroubleshoot message from UI");
            base.Invoke(message);
            // The acknowledgement goes out before the processor runs. The processor sends busy,
            // missing-plugin and unexpected errors to the UI as separate error messages, so the
            // acknowledgement arrives even for a scan that never starts.
            base.SendAckMessageToExternalClient(message);
            _softwareDiagsInvokeProcessor.HandlerInvokeProcessor(message);
        }
        #endregion
    }
}
