/*
 * Shows the data migration "erase later" desktop notification when the scheduler raises its
 * DataMigrationEraseNotification event. Invoke only subscribes
 * ProcessEraseRemindMeLaterNotifications to that event on the UI agent. When the event fires, the
 * handler reads the erase-later flag and the selection time from the central data store. If the
 * flag parses as true, it pushes the notification and writes "false" back, so a later firing does
 * nothing until the flag is set again. Both methods log and swallow their exceptions.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using System;
using Torritix.DordeTor.Client.Logger;
using Torritix.Client.Framework.Common;
using SystemConvert = System.Convert;

namespace Torritix.DordeTor.Client.Plugin.UICore.CDM.Apis
{
    public class MigrationEraseNotificationApi : BaseHandler
    {
        /// <summary>
        /// Used at event time, not in the constructor, to resolve the central data store and the
        /// notification manager from the UI agent.
        /// </summary>
        private readonly IPluginResolver PluginResolver;

        private readonly ILogger Logger = LogManager.GetLogger(typeof(MigrationEraseNotificationApi));

        public MigrationEraseNotificationApi(IMessageRouterManager messageRouterManager, IPluginResolver pluginResolver) : base(messageRouterManager)
        {
            this.PluginResolver = pluginResolver;
        }

        public override void Invoke(BaseCommand message)
        {
            try
            {
                UIPlugin.UIAgent.RegisterForEvent(EScheulerJobEventName.DataMigrationEraseNotification.ToString(), this.ProcessEraseRemindMeLaterNotifications);
                Logger.Info("Triggering Erase RemindMeLater Notification");
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while setting up the Erase RemindMeLater Notification process:" + ex.Message);
            }
        }

        public void ProcessEraseRemindMeLaterNotifications(object sender, EventManagerArgs e)
        {
            try
            {
                ICentralDataStore centralDataStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
                // The async store calls are blocked on synchronously. ConfigureAwait(false) stops
                // the continuation from needing the blocked caller's context. If the store cannot
                // be resolved, `?.` leaves both strings null and the checks below return early.
                string remindLaterSetting = centralDataStore?.GetAppSettingsValueAsync(EAppSetting.IsEraseLaterApplicable).ConfigureAwait(false).GetAwaiter().GetResult();
                string eraseTimeStamp = centralDataStore?.GetAppSettingsValueAsync(EAppSetting.EraseLaterNotificationSelectionTime).ConfigureAwait(false).GetAwaiter().GetResult();

                // Both settings must be present; a missing or empty value means no notification
                // and no change to the flag.
                if (string.IsNullOrEmpty(remindLaterSetting))
                    return;
                if (string.IsNullOrEmpty(eraseTimeStamp))
                    return;


                Logger.Info("Processing Erase later Notification as part of workflow");

                // Convert.ToBoolean accepts only "true" or "false", ignoring case and surrounding
                // white space. Any other text throws FormatException, which the catch below logs.
                if (SystemConvert.ToBoolean(remindLaterSetting))
                {
                    // The parsed time is only logged and is never compared with the current time,
                    // so the notification depends on the flag and on the event firing. A timestamp
                    // that is not numeric throws here, before anything is pushed.
                    DateTime eraseLaterTime = SystemConvert.ToInt64(eraseTimeStamp).ConvertToSystemDateTimeFromUnixTimeStamp();
                    Logger.Debug($"Erase later timestamp: {eraseLaterTime}");
                    // If the notification manager cannot be resolved, `as` gives null and the next
                    // call throws. The exception is caught and logged, and the flag stays true.
                    INotificationManager notificationManager = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(INotificationManager)) as INotificationManager;
                    notificationManager.ProcessNotificationAsync(ENotificationName.DataMigrationEraseLaterDesktopNotification, "").ConfigureAwait(false).GetAwaiter().GetResult();

                    // The flag is reset only after the notification call has returned. A failure
                    // while notifying therefore leaves the flag true, and the next event tries
                    // again.
                    centralDataStore?.SaveAppSettingValueAsync(EAppSetting.IsEraseLaterApplicable, "false", false).ConfigureAwait(false).GetAwaiter().GetResult();
                    Logger.Info("Pushing Erase later Notification");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Processing Erase Later Notification failed: {0}", ex.Message));
            }
        }
    }
}
