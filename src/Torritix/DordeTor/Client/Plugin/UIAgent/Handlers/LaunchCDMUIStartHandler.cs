/*
 * Starts the data migration flow when the UI requests it. The handler first acknowledges the
 * request if asked. If the service is busy, it either stops, when an app state has a UI context,
 * or runs the driver scan precheck and continues. To continue, it records a new request id under
 * LaunchCDMUI and starts InitializeMigrationAsync on the external migration plugin without waiting
 * for it. It then marks user activity and renews the migration response subscription. Any
 * exception is logged and answered with the migration error model.
 */
using Torritix.Client.Framework.Common;
using Torritix.Plugin.Common.Utility;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DriverProcessor;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.Plugin.UICore;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers.DataMigration;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.Utilities.Contracts;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UIAgent.Handlers
{
    [SupportedOSPlatform("windows")]
    public class LaunchCDMUIStartHandler : BaseHandler
    {
        #region --- Private Fields ---
        /// <summary>
        /// Resolves both the internal central data store and the external migration plugin.
        /// </summary>
        private readonly IPluginResolver PluginResolver;
        private readonly ILogger Logger = LogManager.GetLogger(typeof(LaunchCDMUIStartHandler));
        private IDataMigrationEventProcessor DataMigrationEventProcessor { get; set; }
        /// <summary>
        /// Runs the scan precheck when the service is busy with a non-UI owner.
        /// </summary>
        private IDriverProcessor DriverProcessor { get; set; }
        #endregion

        #region --- Constructors ---


        public LaunchCDMUIStartHandler(IDriverProcessor driverProcessor, IMessageRouterManager messageRouterManager, IPluginResolver pluginResolver, IDataMigrationEventProcessor dataMigrationEventProcessor) : base(messageRouterManager)
        {
            this.DriverProcessor = driverProcessor;
            this.PluginResolver = pluginResolver;
            this.DataMigrationEventProcessor = dataMigrationEventProcessor;
        }
        #endregion


        public override void Invoke(BaseModel message) {

        try
        {
            // The acknowledgement goes out before any checks, so the client is acknowledged even
            // if the migration later fails or is skipped.
            if (message.MetaData.AckRequired)
            {
                this.SendAckMessageToExternalClient(message);
                Logger.Info($"Acknowledge send for Message: {message.MessageHeader.MessageID}" +
                    $" and Command: {message.MessageHeader.Command}");
            }

            // Defaults to true, so the migration still starts when the data store cannot be
            // resolved or the service is idle.
            bool canSendMessageToMigratePlugin = true;
            // send the Startusp precheck, once that is complete, send message to migration plugin to handle migration. 
            if (PluginResolver.GetInternalPlugin(
                                    UIPlugin.UIAgent,
                                    typeof(ICentralDataStore)) is ICentralDataStore centralDataStore)
            {
                if (centralDataStore.IsServiceBusyAsync().ConfigureAwait(false).GetAwaiter().GetResult())
                {
                    // A null state list makes Any throw, and the request then goes to the catch.
                    if (centralDataStore.GetCurrentAppStateAsync().ConfigureAwait(false).GetAwaiter().GetResult().Any(item => item.Context == ELaunchContext.UI))
                    {
                        // UI is in Use , Doing nothing
                        canSendMessageToMigratePlugin = false;
                        Logger.Info("UI is already busy.So Data Migration will not start now.");
                    }
                    else
                    {
                        // After the precheck, control still reaches the migration call below.
                        DriverProcessor.PrecheckForScan(centralDataStore, UIPlugin.UIAgent, EServiceType.SelfHost);
                    }
                }
            }

            if (canSendMessageToMigratePlugin == true)
            {
                //this will only trigger Migration Plugin , Call Launch UI mode directly for UI Launch  
                string requestId = Guid.NewGuid().ToString();
                // Ties the new request id to the LaunchCDMUI job before the plugin is called.
                HandlerUtilities.AddJobDetails(requestId, EApiMessageId.LaunchCDMUI);

                // The task is not awaited; the handler returns while the migration runs.
                var task = (PluginResolver.GetExternalPlugin(
                               UIPlugin.UIAgent,
                               typeof(IDataMigration),
                                EServiceType.SelfHost) as IDataMigration).InitializeMigrationAsync(new RequestDetails
                                {
                                    RequestId = requestId,
                                    ScanSource = EScanSource.Startup
                                });

                UIConstants.AnyUserActivityDone = true;
                // This unsubscribe-then-subscribe pair runs on every start, after the migration
                // call is issued.
                DataMigrationEventProcessor.UnSubscribe_DataMigration_ResponseEvent();
                DataMigrationEventProcessor.Subscribe_DataMigration_ResponseEvent();

                // IsCompleted is only a snapshot taken at the moment of logging.
                Logger.Info($"Successfully Send message to data migration plugin {task.IsCompleted}");
            }
        }
        catch (Exception ex)
        {
            Logger.Error($"Exception occurred in while processing Start request for CDM {ex.Message} ");

                // Sends the client an error model in place of a migration result.
                var baseModel = UiPluginHelper.HandleDataMigrationExceptionFormUI();
            this.MessageRouter.SendMessageToExternalClient(baseModel);
        }

        }
    }
}
