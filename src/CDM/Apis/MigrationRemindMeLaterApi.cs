/*
 * Shows the data migration remind-me-later desktop notification when the scheduler raises its
 * DataMigrationRemindMeLaterNotification event. Invoke only subscribes
 * ProcessMigrationRemindMeLaterNotifications to that event on the UI agent. When the event fires,
 * the handler reads the remind-later flag and its selection time from the central data store. If
 * the flag parses as true, it requests the notification and writes "false" back, so repeated
 * firings stay silent until the flag is set again. Both methods log and swallow their exceptions.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using System;
using Torritix.DordeTor.Client.Logger;
using SystemConvert = System.Convert;
using Torritix.Client.Framework.Common;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.CDM.Apis
{
    [SupportedOSPlatform("windows")]
    public class MigrationRemindMeLaterApi : BaseHandler
    {
        /// <summary>
        /// Used when the event fires to look up the central data store and the notification manager
        /// from the UI agent.
        /// </summary>
        private readonly IPluginResolver PluginResolver;

        private readonly ILogger Logger = LogManager.GetLogger(typeof(MigrationRemindMeLaterApi));

        public MigrationRemindMeLaterApi(IMessageRouterManager messageRouterManager, IPluginResolver pluginResolver) : base(messageRouterManager)
        {
            this.PluginResolver = pluginResolver;
        }

        public override void Invoke(BaseCommand message)
        {
            try
            {
                UIPlugin.UIAgent.RegisterForEvent(EScheulerJobEventName.DataMigrationRemindMeLaterNotification.ToString(), this.ProcessMigrationRemindMeLaterNotifications);
                Logger.Info("Triggering RemindMeLater Notification");
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while setting up the  RemindMeLater Notification process:" + ex.Message);
            }
        }

        public void ProcessMigrationRemindMeLaterNotifications(object sender, EventManagerArgs e)
        {
            try
            {
                ICentralDataStore centralDataStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
                // The async reads are blocked on synchronously; ConfigureAwait(false) keeps the
                // continuation off the caller's context. If the store is not resolved, both values
                // become null and the checks below return.
                string remindLaterSetting = centralDataStore?.GetAppSettingsValueAsync(EAppSetting.IsDMRemindLaterApplicable).ConfigureAwait(false).GetAwaiter().GetResult();
                string dmTimeStamp = centralDataStore?.GetAppSettingsValueAsync(EAppSetting.DataMigrationRemindLaterNotificationSelectionTime).ConfigureAwait(false).GetAwaiter().GetResult();

                // Either setting being null or empty ends the handler without notifying or
                // touching the flag.
                if (string.IsNullOrEmpty(remindLaterSetting))
                    return;
                if (string.IsNullOrEmpty(dmTimeStamp))
                    return;

                Logger.Info("Processing Migration Remind me later Notification as part of workflow");

                // Text other than "true" or "false" (case ignored) makes ToBoolean throw
                // FormatException. That exception is logged by the catch, and the flag is left
                // unchanged.
                if (SystemConvert.ToBoolean(remindLaterSetting))
                {
                    // The converted time is only written to the debug log; it plays no part in
                    // deciding whether to notify. A non-numeric value throws before any
                    // notification is requested.
                    DateTime remindLaterTime = SystemConvert.ToInt64(dmTimeStamp).ConvertToSystemDateTimeFromUnixTimeStamp();
                    Logger.Debug($"Data Migration Remind me later timestamp: {remindLaterTime}");
                    // An unresolved manager comes back null from `as`. The next call then throws
                    // into the catch, which leaves the flag true for the next event.
                    INotificationManager notificationManager = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(INotificationManager)) as INotificationManager;
                    notificationManager.ProcessNotificationAsync(ENotificationName.DataMigrationRemindLaterDesktopNotification, "");

                    // Writing "false" here is what stops the same reminder from being shown on
                    // every later firing of the event.
                    centralDataStore?.SaveAppSettingValueAsync(EAppSetting.IsDMRemindLaterApplicable, "false", false).ConfigureAwait(false).GetAwaiter().GetResult();
                    Logger.Info("Pushing Data Migration Remind me later Notification");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Processing Migration RemindMeLater Notification failed: {0}", ex.Message));
            }
        }
    }
}
