using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using System;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.DataMigration
{
    /// <summary>
    /// This handler used to Send migration cancel request to UIAgent
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class MigrationUICancelHandler : BaseHandler
    {
        #region Private

        /// <summary>
        /// Instance of ILogger
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(MigrationUICancelHandler));
        /// <summary>
        /// PluginResolver
        /// </summary>
        private readonly IPluginResolver PluginResolver;
        #endregion
        #region Constructor
        /// <summary>
        /// This constructor used to initializes MigrationUICancelHandler class instance
        /// </summary>
        /// <param name="messageRouterManager">an object of IMessageRouterManager to access all the message router utilities</param>
        /// <param name="pluginResolver">an object of the IPluginResolver to handle all plugin registration and interractions</param>
        public MigrationUICancelHandler(IMessageRouterManager messageRouterManager, IPluginResolver pluginResolver) : base(messageRouterManager)
        {
            PluginResolver = pluginResolver;
        }
        #endregion


        #region Public Methods

        /// <summary>
        /// Invoke method is used to send the Cancel Request to UIAgent and ClientShell.
        /// </summary>
        /// <param name="message">Message containing the cancel request from UI</param>
        public override void Invoke(BaseModel message)
        {
            // This handler sends no acknowledgement, unlike the others, even when the message asks
            // for one.
            try
            {
                string requestId = Guid.NewGuid().ToString();

                // The job is recorded under CDM_MIGRATION_CANCEL before the call so its reply can
                // be matched.
                HandlerUtilities.AddJobDetails(requestId, EApiMessageId.CDM_MIGRATION_CANCEL);

                RequestDetails requestDetails = new RequestDetails { RequestId = requestId, ScanSource = EScanSource.LocalUI };

                var iDataMigration = (PluginResolver.GetExternalPlugin(UIPlugin.UIAgent, typeof(IDataMigration), EServiceType.Client)) as IDataMigration;
                // The task is kept only for logging and is not awaited; errors after it starts do
                // not reach the catch.
                var cancelTask = iDataMigration.CancelMigrationAsync(requestDetails);

                // IsCompleted is read right after the call, so it usually logs false while the
                // request is still running; it is not a success flag.
                Logger.Debug($"Request for Canceling Migration send to CDM: {cancelTask.IsCompleted}");
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception Occurred while sending Canceling Migration message-{ex.Message}");

                // Only synchronous failures, such as resolving or calling the plugin, lead to this
                // error message.
                BaseModel baseModel = UiPluginHelper.HandleDataMigrationExceptionFormUI();
                MessageRouter.SendMessageToExternalClient(baseModel);

            }
        }
        #endregion
    }
}
