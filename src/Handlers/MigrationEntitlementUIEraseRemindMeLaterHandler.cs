/*
 * Records that the user chose remind-me-later on the erase-this-PC prompt and schedules a
 * follow-up notification. Invoke acknowledges the request when one is required, then saves a TRUE
 * flag and a Unix timestamp in app settings through the central data store. It registers or
 * updates the EraseEventNotification scheduler job with a configuration built from the current
 * time, and finally routes an internal MigrationEraseNotification command. Any exception sends a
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
    public class MigrationEntitlementUIEraseRemindMeLaterHandler : BaseHandler
    {
        #region Private Fields
        /// <summary>
        /// Resolves the central data store and the scheduler on each request rather than holding
        /// them.
        /// </summary>
        private readonly IPluginResolver PluginResolver;
        private readonly ILogger Logger = LogManager.GetLogger(typeof(MigrationEntitlementUIEraseRemindMeLaterHandler), null);
        #endregion

        #region Constructor
        /// <summary>
        /// constructor to initalize MigrationEntitlementUIEraseRemindMeLaterHandler
        /// </summary>
        /// <param name="messageRouterManager"></param>
        /// <param name="pluginResolver"></param>
        public MigrationEntitlementUIEraseRemindMeLaterHandler(IMessageRouterManager messageRouterManager, IPluginResolver pluginResolver) : base(messageRouterManager)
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
                Logger.Info("Erase This PC: Remind me later Message request received from source: " + message.MetaData.Source);

                // The acknowledgement goes out first, so the client is acknowledged even if the
                // saves or scheduling fail; in that case the error model is sent as well.
                if (message.MetaData.AckRequired)
                {
                    SendAckMessageToExternalClient(message);
                    Logger.Info("Ack sent for Message:" + message.MessageHeader.MessageID + " and Command:" + message.MessageHeader.Command);
                }
                // If the cast yields null, the null-conditional calls below skip both saves and
                // processing goes on to scheduling.
                ICentralDataStore centralDataStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
                //Save the migration remind me later flag
                centralDataStore?.SaveAppSettingValueAsync(EAppSetting.EraseRemindMeLaterClicked, "TRUE").ConfigureAwait(false).GetAwaiter().GetResult();
                // Written even when the save was skipped because the store was null.
                Logger.Debug("Saved EraseRemindMeLaterClicked value in appsettings as TRUE");
                //Save the migration remind me later clicked time stamp
                centralDataStore?.SaveAppSettingValueAsync(EAppSetting.EraseRemindMeLaterClickedTimeStamp, DateTime.Now.ToUnixTimeStamp().ToString()).ConfigureAwait(false).GetAwaiter().GetResult();
                //scheduling the notification for the user click on remind me later
                Logger.Info("Sucessfully scheduled notification for Erase this PC: Remind me later");


                // DateTime.Now is read again here, separately from the timestamp saved above, so
                // the two values can differ slightly.
                SchedulerConfiguration schedulerConfiguration = UiPluginHelper.ProcessMigrationNotification(DateTime.Now);
                // Unlike the store above, a null scheduler is not guarded, so it throws and the
                // error model is sent.
                IScheduler scheduler = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IScheduler)) as IScheduler;
                // Blocks until registration completes. The job name is the enum member's ToString,
                // so renaming that member changes the key used.
                scheduler.RegisterOrUpdateAsync(schedulerConfiguration, EScheulerJobEventName.EraseEventNotification.ToString(), 0).ConfigureAwait(false).GetAwaiter().GetResult();

                //set RMLFlag in core scope
                BaseCommand baseCommand = new BaseCommand() { MessageId = "MigrationEraseNotification" };
                // Runs only after the settings are saved and the job is registered; this goes to
                // the router's internal path, not to the UI.
                MessageRouter.ProcessInternalRequest(baseCommand);

            }
            catch (Exception ex)
            {
                Logger.Error("Erase This PC: Exception occurred while processing Remind me later request: " + ex.Message + " ");
                // The client gets the shared data-migration error model rather than an
                // acknowledgement for this message.
                BaseModel modelWithExceptionMsg = UiPluginHelper.HandleDataMigrationExceptionFormUI();
                MessageRouter.SendMessageToExternalClient(modelWithExceptionMsg);
            }
        }



        #endregion
    }
}
