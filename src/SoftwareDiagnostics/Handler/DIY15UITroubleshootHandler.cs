using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.MessageRouter;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.SoftwareDiagnostics.Handler
{
    /// <summary>
    /// Implements the software diagnostics message handler 
    /// </summary>
    [SupportedOSPlatform("windows")]
    internal class DIY15UITroubleshootHandler : BaseHandler
    {
        #region Private Member Variables

        /// <summary>
        /// Holds the reference of the software diagnostics invoke processor
        /// </summary>
        private readonly ISoftwareDiagsInvokeProcessor _softwareDiagsInvokeProcessor;

        #endregion

        #region Private Member Variables

        /// <summary>
        /// To log different levels of logs
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(DIY15UITroubleshootHandler));

        #endregion

        #region Constructor

        /// <summary>
        /// Public Constructor
        /// </summary>
        /// <param name="softwareDiagsInvokeProcessor">Holds the reference of software diagnostics invoke processor</param>
        public DIY15UITroubleshootHandler(ISoftwareDiagsInvokeProcessor softwareDiagsInvokeProcessor, IMessageRouterManager messageRouterManager)
            : base(messageRouterManager)
        {
            // The processor is shared with the other handlers, so scan state such as the current
            // message id is shared between them.
            _softwareDiagsInvokeProcessor = softwareDiagsInvokeProcessor;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Message handler for the software diagnostics process
        /// </summary>
        /// <param name="message">Message Received</param>
        public override void Invoke(BaseModel message)
        {
            Logger.Info("Processing DIY15 Troubleshoot start message from UI");
            // The base handler runs before the acknowledgement and before the scan start; keep
            // this order.
            base.Invoke(message);
            // The acknowledgement is sent first because HandlerInvokeProcessor does not return
            // until the scan has been requested.
            base.SendAckMessageToExternalClient(message);
            _softwareDiagsInvokeProcessor.HandlerInvokeProcessor(message);
        }
        #endregion
    }
}
