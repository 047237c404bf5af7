/*
 * Handles the backup-exists response for OS recovery. It stops tracking a message key and, on a
 * successful response, uses the processor's verdict and the backup flag to unregister the OS
 * recovery timer job and raise a backup-found notification. It then shuts OS recovery down through
 * the UI plugin helper, unless an apply-snapshot, create-package or driver-install request is
 * still tracked. The scheduler, the notification manager and the termination helper are all
 * reached through the injected plugin resolver, and any exception is logged rather than rethrown.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.SystemInformation.SystemDetails;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.Utilities.Contracts;
using System;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.OsRecovery
{
    /// <summary>
    /// Specifies the Osrecovery backup existing details .
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class OsRecoveryBackUpExistsApi : BaseHandler
    {
        #region PRIVATE VARIABLES

        /// <summary>
        /// Its verdict on the response decides, at the status check in Invoke, whether the timer
        /// job is dropped.
        /// </summary>
        private readonly IOsRecoveryProcessor OsRecoveryProcessor;
        private readonly IPluginResolver PluginResolver;
        private readonly IMessageTracker MessageTracker;

        #endregion

        #region PRIVATE PROPERTIES
        private readonly ILogger Logger = LogManager.GetLogger(typeof(OsRecoveryBackUpExistsApi));
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="OsRecoveryBackUpExistsApi"/> class.
        /// </summary>
        /// <param name="pluginResolver">Reference to Plugin resolver implementation</param>
        /// <param name="messageRouterManager">Reference to message router manager implementation</param>
        /// <param name="osRecoveryProcessor">Reference to Os Recovery processor</param>
        /// <param name="messageTracker">Reference to Message Tracker</param>
        public OsRecoveryBackUpExistsApi(IPluginResolver pluginResolver, IMessageRouterManager messageRouterManager, IOsRecoveryProcessor osRecoveryProcessor, IMessageTracker messageTracker) : base(messageRouterManager)
        {
            OsRecoveryProcessor = osRecoveryProcessor;
            PluginResolver = pluginResolver;
            MessageTracker = messageTracker;
        }

        /// <summary>
        /// Expected response to be received after trigger (request) to invoke Api to ApiHandler
        /// </summary>
        /// <param name="message">Response message from API handler to Plugin in string format</param>
        public override void Invoke(MessageResponse message)
        {
            MessageTracker.UnRegister(EMessageTrackerkey.OsRecoveryApplySnapShotApi);
            Logger.Info("Response message received at Plugin.UICore for MessageID - OsRecoveryBackUpExistsApi");
            try
            {
                if(message.ErrorDetails != null)
                {
                    Logger.Error("Error occured while processing OsRecoveryBackUpExistsApi response");
                    // Returning here skips every later step, including the termination check, so
                    // OS recovery is left running after an error response.
                    return;
                }
                IScheduler scheduler = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IScheduler)) as IScheduler;
                OsRecoveryDetails details = message.ResponseData as OsRecoveryDetails;
                // A false status stops the recurring timer job. This check and the backup check
                // below are independent, so one call can unregister the same job name twice.
                if (!OsRecoveryProcessor.ProcessApiSuccessStatus(details))
                {
                    Logger.Info("Installation or Upgrade of OsRecovery Application is required");
                    scheduler.UnRegisterAsync(EScheulerJobEventName.OsRecoveryTimerRegister.ToString());
                }

                // A found backup raises the backup-found notification with an empty payload and
                // also stops the same timer job.
                if (details.BackUpExists)
                {
                    (PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(INotificationManager)) as INotificationManager).ProcessNotificationAsync(ENotificationName.TriggerOsRecovBackupFoundNotification, "");
                    scheduler.UnRegisterAsync(EScheulerJobEventName.OsRecoveryTimerRegister.ToString());
                }

                // Termination happens only when none of these three keys is still registered, so a
                // pending apply, package or driver-install request keeps OS recovery alive. For
                // example, a registered driver-install key alone skips the call.
                if (!(MessageTracker.IsMessageTrackerKeyRegistered(EMessageTrackerkey.OsRecoveryApplySnapShotApi)
                        || MessageTracker.IsMessageTrackerKeyRegistered(EMessageTrackerkey.OsRecoveryCreatePackageApi)
                        || MessageTracker.IsMessageTrackerKeyRegistered(EMessageTrackerkey.OsRecoveryDriverInstallApi)))
                {
                    UiPluginHelper.TerminateOsRecovery(PluginResolver);
                }
            }
            catch(Exception ex)
            {
                Logger.Error("Error occured while processing OsRecoveryBackUpExistsApi response: " + ex.Message);
            }
        }
    }
}
