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
    /// This handler used to Send migration stop request to UIAgent
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class MigrationUIStopHandler : BaseHandler
    {
        #region Private

        /// <summary>
        /// Instance of ILogger
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(MigrationUIStopHandler));
        /// <summary>
        /// PluginResolver
        /// </summary>
        private readonly IPluginResolver PluginResolver;
        #endregion

        #region Constructor

        /// <summary>
        /// This constructor used to initializes MigrationUIStopHandler class instance
        /// </summary>
        /// <param name="messageRouterManager">an object of IMessageRouterManager to access all the message router utilities</param>
        /// <param name="pluginResolver">an object of the IPluginResolver to handle all plugin registration and interractions</param>
        public MigrationUIStopHandler(IMessageRouterManager messageRouterManager, IPluginResolver pluginResolver) : base(messageRouterManager)
        {
            PluginResolver = pluginResolver;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Invoke method is used to send the stop request to UIAgent and ClientShell.
        /// </summary>
        /// <param name="message">Message containing the stop request from UI</param>
        public override void Invoke(BaseModel message)
        {
            try
            {
                // The result is not null-checked here, unlike the start handler; a missing data
                // store throws and the stop request is not sent.
                var centralDataStore = (PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore))) as ICentralDataStore;
                // The app state is removed before the stop request is sent and is not awaited, so
                // it is removed even if sending later fails.
                centralDataStore.RemoveCurrentAppStateAsync(EOperationType.DataMigration, EScanSource.LocalUI);
                Logger.Debug("Removed the appstate related to the Migration");

                string requestId = Guid.NewGuid().ToString();

                // The stop request is tracked under CANCEL_MIGRATION, a different id from the
                // cancel handler's CDM_MIGRATION_CANCEL.
                HandlerUtilities.AddJobDetails(requestId, EApiMessageId.CANCEL_MIGRATION);

                RequestDetails requestDetails = new RequestDetails { RequestId = requestId, ScanSource = EScanSource.LocalUI };

                var iDataMigration = (PluginResolver.GetExternalPlugin(UIPlugin.UIAgent, typeof(IDataMigration), EServiceType.Client)) as IDataMigration;
                var stopTask = iDataMigration.SendMigrationStopMessageAsync(requestDetails);

                // IsCompleted is read at once and usually logs false; the log does not confirm
                // delivery.
                Logger.Info($"Successfully Send message to data migration plugin {stopTask.IsCompleted}");

            }
            catch (Exception ex)
            {
                Logger.Error($"MigrationUI Stop: Exception occurred while stopping migration: {ex.Message} ");

                BaseModel baseModel = UiPluginHelper.HandleDataMigrationExceptionFormUI();
                MessageRouter.SendMessageToExternalClient(baseModel);

            }
        }
        #endregion
    }
}
