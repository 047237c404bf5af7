using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.MessageRouter;
using System.Runtime.Versioning;
using Torritix.DordeTor.Client.Plugin.UICore.SoftwareDiagnostics;

namespace Torritix.DordeTor.Client.Plugin.UICore.SoftwareDiagnostics.Handler
{
    /// <summary>
    /// Implements the software diagnostics message handler 
    /// </summary>
    [SupportedOSPlatform("windows")]
    internal sealed class CleanFilesStartHandler : BaseHandler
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
        private readonly ILogger Logger = LogManager.GetLogger(typeof(CleanFilesStartHandler));

        #endregion

        #region Constructor

        /// <summary>
        /// Public Constructor
        /// </summary>
        /// <param name="softwareDiagsInvokeProcessor">Holds the reference of software diagnostics invoke processor</param>
        public CleanFilesStartHandler(ISoftwareDiagsInvokeProcessor softwareDiagsInvokeProcessor, IMessageRouterManager messageRouterManager)
            : base(messageRouterManager)
        {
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
            // Processes the clean files start message: the base handler runs first, then the
            // acknowledgement is sent, then the scan is started.
            Logger.Info("Processing CleanFiles -> start message from UI");
            base.Invoke(message);
            // The acknowledgement goes out before the scan is started, so the UI gets it even if
            // starting the scan fails.
            base.SendAckMessageToExternalClient(message);
            _softwareDiagsInvokeProcessor.HandlerInvokeProcessor(message);
        }
        #endregion
    }
}
