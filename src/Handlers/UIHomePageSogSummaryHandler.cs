namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers
{
    using Torritix.DordeTor.Client.DomainModel;
    using Torritix.DordeTor.Client.Logger;
    using Torritix.DordeTor.Client.MessageRouter;
    using Torritix.DordeTor.Client.MessageRouter.Handler;

    /// <summary>
    /// Provides history summary for Scan, Optimize, Get help
    /// </summary>
    public class UIHomePageSogSummaryHandler : BaseHandler
    {
        #region Private Variables

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(UIHomePageSogSummaryHandler));
        private readonly IInitExtensionHelper InitExtensionHelper;

        #endregion Private Variables

        #region Constructor
        /// <summary>
        /// Create and initialize the UIHomePageSogSummaryHandler class.
        /// </summary>
        /// <param name="messageRouterManager">MessageRouterManager instance.</param>
        /// <param name="initExtensionHelper">InitExtensionHelper instance.</param>
        public UIHomePageSogSummaryHandler(IMessageRouterManager messageRouterManager, IInitExtensionHelper initExtensionHelper)
            : base(messageRouterManager)
        {
            InitExtensionHelper = initExtensionHelper;
        }
        #endregion Constructor

        #region Public Methods
        /// <summary>
        /// Handles the request to provide Actvity summary for scan, optimize and get help
        /// </summary>
        /// <param name="message">Details of Actvity summary for scan, optimize and get help</param>
        public override void Invoke(BaseModel message)
        {
            // Always replies, without try/catch or an error ack, so an exception from the history
            // call propagates to the caller.
            BaseModel response = GetDefaultResponse(message);
            response.MessageHeader.Message = new System.Collections.Generic.Dictionary<string, object>();
            // The UI reads the summary under the HistorySummary key.
            response.MessageHeader.Message.Add("HistorySummary", InitExtensionHelper.Get90DaysHistorySummary());
            MessageRouter.SendMessageToExternalClient(response);
            Logger.Info("SOGSummary sent to UI successfully");
        }
        #endregion Public Methods
    }
}
