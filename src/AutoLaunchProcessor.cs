/*
 * Decides whether to schedule a one-time UI prompt after data migration, and launches the UI when
 * the scheduled job fires. LaunchMigrationUI requires three things: a subscription that has not
 * ended, a stored prompt-shown flag that is not true, and a UI that is not busy. It also requires
 * the CdmUIAutoLaunch feature to be on. When all hold, it registers a 60-minute interval job on
 * first service start and subscribes LaunchUI to that job's event. LaunchUI unregisters the job
 * and saves the flag as "true", so later checks stop at the criteria. It then starts the UI. Every
 * async call is blocked on synchronously.
 */
using Torritix.Client.Framework.Common;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities.Contracts;

namespace Torritix.DordeTor.Client.Plugin.UICore
{
    /// <summary>
    /// Plugins are looked up through PluginResolver at each use rather than being cached in fields.
    /// </summary>
    public class AutoLaunchProcessor : IAutoLaunchProcessor
    {
        /// <summary>
        /// Logger
        /// </summary>
        private static readonly ILogger Logger =
               LogManager.GetLogger(typeof(AutoLaunchProcessor));

        #region Private Properties

        /// <summary>
        /// Resolves the central data store, policy manager, warranty and scheduler plugins of the
        /// UI agent.
        /// </summary>
        private IPluginResolver PluginResolver { get; }
        /// <summary>
        /// Used only by LaunchUI, which passes it on to UiPluginHelper.CheckAndLaunchUI.
        /// </summary>
        private IMessageRouterManager MessageRouter { get; set; }
        private IServiceWindowLauncher ServiceWindowLauncher { get; set; }
        #endregion


        /// <summary>
        /// Dependencies are stored without checks, so a null one fails only when it is first used.
        /// </summary>
        public AutoLaunchProcessor(IPluginResolver pluginResolver, IMessageRouterManager messageRouter, IServiceWindowLauncher serviceWindowLauncher)
        {
            PluginResolver = pluginResolver;
            MessageRouter = messageRouter;
            ServiceWindowLauncher = serviceWindowLauncher;
        }

        /// <summary>
        /// This Method initiate the AutoLaunch Of the UI , if the Migration is done.
        /// </summary>
        /// <param name="isFirstServiceStart">check if the ui is launch by Service.</param>
        public void LaunchMigrationUI(bool isFirstServiceStart)
        {
            // Any exception is logged and swallowed, so the caller never sees a failure. This
            // includes a null from an as cast when a plugin is not of the expected type.
            try
            {
                Logger.Debug("Check if Migration AutoLaunch can trigger");
                var centralDataStore = PluginResolver.GetInternalPlugin(
                                        UIPlugin.UIAgent,
                                        typeof(ICentralDataStore)) as ICentralDataStore;
                // GetAwaiter().GetResult() blocks the calling thread until each store call
                // completes.
                bool isUIBusy = centralDataStore.IsUIBusyAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                var isMigrationCompletePromptShown = (centralDataStore.GetAppSettingsValueAsync(EAppSetting.IsMigrationCompletePromptShown).ConfigureAwait(false).GetAwaiter().GetResult());
                // An empty or missing setting counts as not shown. "True" or "true" gives true.
                // Any other text makes Convert.ToBoolean throw, which the catch below turns into
                // no launch.
                bool promptShownStatus = !string.IsNullOrEmpty(isMigrationCompletePromptShown) && Convert.ToBoolean(isMigrationCompletePromptShown);
                var policyManager = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IPolicyManager)) as IPolicyManager;
                var sourceWarranty = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IWarranty)) as IWarranty;

                // All three checks must pass; the subscription lookup inside IsMigrationEntilted
                // runs first.
                if (IsMigrationEntilted(sourceWarranty) && !promptShownStatus && !isUIBusy)
                {
                    // If the feature is off, control falls through to the "criteria not met" log.
                    if (policyManager.GetFeatureStateAsync(EFeatureName.CdmUIAutoLaunch, ELaunchContext.UI, null).ConfigureAwait(false).GetAwaiter().GetResult())
                    {
                        // The job fires every 60 minutes until LaunchUI unregisters it.
                        SchedulerConfiguration configuration = new SchedulerConfiguration
                        {
                            PrimaryTriggerCondition = PrimaryTriggerCondition.TimeInterval,
                            TimeIntervalInMinutes = 60
                        };


                        // if first time trigger register the job scheduler .

                        if (isFirstServiceStart)
                        {
                            (PluginResolver.GetInternalPlugin(
                                              UIPlugin.UIAgent,
                                              typeof(IScheduler)
                                                ) as IScheduler).RegisterOrUpdateAsync(configuration, EScheulerJobEventName.AutoLaunchMigrationNotification.ToString(), 0)
                                                .ConfigureAwait(false).GetAwaiter().GetResult();
                        }

                        // The subscription is made on every qualifying call, not only on first
                        // start, so a job registered before a restart still reaches LaunchUI.
                        UIPlugin.UIAgent.RegisterForEvent(EScheulerJobEventName.AutoLaunchMigrationNotification.ToString(), LaunchUI);
                        Logger.Info("Triggering RemindMeLater Notification");
                        // Returning here skips the "criteria not met" log below.
                        return;
                    }
                }

                Logger.Info("Migration AutoLaunch creiteria not met.");
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while setting up the  RemindMeLater Notification process:" + ex.Message);
            }
        }

        /// <summary>
        /// Event handler for the scheduler job. The job is removed and the flag saved before
        /// launching, so the prompt is offered only once.
        /// </summary>
        private void LaunchUI(object sender, EventManagerArgs e)
        {
            (PluginResolver.GetInternalPlugin(
                                UIPlugin.UIAgent,
                                typeof(IScheduler)
                                  ) as IScheduler).UnRegisterAsync(EScheulerJobEventName.AutoLaunchMigrationNotification.ToString());

            (PluginResolver.GetInternalPlugin(
                                    UIPlugin.UIAgent,
                                    typeof(ICentralDataStore)) as ICentralDataStore).SaveAppSettingValueAsync(EAppSetting.IsMigrationCompletePromptShown, "true");
            //Launch  the UI. it can either one will be successfull, ignoring the return status.
            var commandLine = new CommandLineArgs { Action = LaunchAction.MigrationUIStart.ToString(), Mode = LaunchMode.Quite.ToString(), Notification = false };
            // Starts the UI quietly with the MigrationUIStart action and Startup as the source.
            UiPluginHelper.CheckAndLaunchUI(commandLine, MessageRouter, ServiceWindowLauncher,
                                    PluginResolver.GetInternalPlugin(
                                  UIPlugin.UIAgent,
                                  typeof(ICentralDataStore)
                        ) as ICentralDataStore, source: EScanSource.Startup);
        }


        /// <summary>
        /// Validate if the device is eligible for the migration or not.We would need the warranty service.
        /// </summary>
        /// <param name="warranty"></param>
        /// <returns></returns>
        private static bool IsMigrationEntilted(IWarranty warranty)
        {
            // A null result means not entitled.
            CdmSubcription cdmSubscriptionDetails = warranty.GetCDMSubscriptionDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            // The comparison is inclusive and uses local time, so an EndDate equal to the current
            // moment still counts as entitled.
            if (cdmSubscriptionDetails != null && cdmSubscriptionDetails.EndDate >= DateTime.Now)
                return true;
            return false;
        }
    }
}
