/*
 * Records that the user chose remind-me-later on the migration entitlement prompt and schedules a
 * follow-up notification. Invoke acknowledges the request when one is required, then saves the
 * IsMigrationRemindMeLaterClicked flag and a Unix timestamp in app settings. It registers or
 * updates the MigrationEventNotification scheduler job from a configuration built for the current
 * time, and then routes an internal MigrationRemindMeLater command. Any exception sends a
 * data-migration error model to the external client.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using System;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers
{
    /// <summary>
    /// Interacts with core to set configuration for remind me later operation
    /// </summary>
    [SupportedOSPlatform("Windows")]
    public class MigrationEntitlementUIRemindMeLaterHandler : BaseHandler
    {
        #region Private Fields
        /// <summary>
        /// Resolves the central data store and the scheduler on each request rather than holding
        /// them.
        /// </summary>
        private readonly IPluginResolver PluginResolver;
        private readonly ILogger Logger = LogManager.GetLogger(typeof(MigrationEntitlementUIRemindMeLaterHandler), null);
        #endregion

        #region Constructor
        /// <summary>
        /// constructor to initalize MigrationEntitlementUIRemindMeLaterHandler
        /// </summary>
        /// <param name="messageRouterManager"></param>
        /// <param name="pluginResolver"></param>
        public MigrationEntitlementUIRemindMeLaterHandler(IMessageRouterManager messageRouterManager, IPluginResolver pluginResolver) : base(messageRouterManager)
        {
            PluginResolver = pluginResolver;
        }
        #endregion

        #region Override method of base class
        /// <summary>
        /// Invoke fucntion to process request
        /// </summary>
        /// <param name="message"></param>
        public override void Invoke(BaseModel message)
        {
            try
            {
                Logger.Info("Migration Entitlement: Remind me later Message request received from source: " + message.MetaData.Source);

                // Acknowledging first means the client is acknowledged even if a later step fails;
                // in that case the error model follows.
                if (message.MetaData.AckRequired)
                {
                    SendAckMessageToExternalClient(message);
                    Logger.Info("Ack sent for Message:" + message.MessageHeader.MessageID + " and Command:" + message.MessageHeader.Command);
                }
                // This store is not null-checked, so a failed resolve throws on the first save and
                // nothing is saved, scheduled or routed.
                ICentralDataStore centralDataStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
                //Save the migration remind me later flag
                centralDataStore.SaveAppSettingValueAsync(EAppSetting.IsMigrationRemindMeLaterClicked, "TRUE").ConfigureAwait(false).GetAwaiter().GetResult();
                // Logged only after the save returned, since the blocking call rethrows any
                // failure.
                Logger.Debug("Saved IsMigrationRemindMeLaterClicked value in appsettings as TRUE");
                //Save the migration remind me later clicked time stamp
                centralDataStore.SaveAppSettingValueAsync(EAppSetting.RemindMeLaterClickedTimeStamp, DateTime.Now.ToUnixTimeStamp().ToString()).ConfigureAwait(false).GetAwaiter().GetResult();

                //scheduling the notification for the user click on remind me later
                SchedulerConfiguration schedulerConfiguration = UiPluginHelper.ProcessMigrationNotification(DateTime.Now);
                IScheduler scheduler = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IScheduler)) as IScheduler;
                // Blocks until registration completes. The job key is the
                // MigrationEventNotification enum name, so renaming that member changes the key.
                scheduler.RegisterOrUpdateAsync(schedulerConfiguration, EScheulerJobEventName.MigrationEventNotification.ToString(), 0).ConfigureAwait(false).GetAwaiter().GetResult();

                //set RMLFlag in core scope
                BaseCommand baseCommand = new BaseCommand() { MessageId = "MigrationRemindMeLater" };
                // Routed internally only after the settings and the job are in place.
                MessageRouter.ProcessInternalRequest(baseCommand);

            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Migration Entitlement: Exception occurred while processing Remind me later request: {0} ", ex.Message));
                // The client gets the shared data-migration error model instead of a per-message
                // acknowledgement.
                BaseModel modelWithExceptionMsg = UiPluginHelper.HandleDataMigrationExceptionFormUI();
                MessageRouter.SendMessageToExternalClient(modelWithExceptionMsg);
            }
        }



        #endregion
    }
}
