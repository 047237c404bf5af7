/*
 * Reacts to the UI helper being minimized during a partition step by making sure the
 * OS-recovery-in-progress notification is shown. Invoke resolves the notification manager from the
 * UI agent plugin and then blocks on each async notification call in turn. Any exception,
 * including one from a failed resolution, is caught and logged rather than rethrown.
 */
using System;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.Notification;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using Extension = Torritix.DordeTor.Client.Utilities.Extension;

namespace Torritix.DordeTor.Client.Plugin.UICore.OsRecovery
{
    public class UIHelperUIMinimizedHandler : BaseHandler
    {
        private readonly IPluginResolver PluginResolver;

        public UIHelperUIMinimizedHandler(IMessageRouterManager messageRouterManager, IPluginResolver pluginResolver) : base(messageRouterManager)
        {
            PluginResolver = pluginResolver;
        }

        public override void Invoke(BaseModel message)
        {
            try
            {
                // Only a message whose header dictionary has a "type" entry equal to "Partition"
                // triggers notification work. Any other message goes straight to the info log.
                if (message != null && message.MessageHeader.Message.TryGetValue("type", out object messageType) && messageType.ToString() == "Partition")
                {
                    INotificationManager notificationManager = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(INotificationManager)) as INotificationManager;
                    NotificationBehavior wacInProgress = notificationManager.GetWacNotificationDetailsAsync(ENotificationName.OSRecoveryInProgress).GetAsyncResult();
                    // A null result means no stored notification exists, so it is raised fresh.
                    if (wacInProgress == null)
                    {
                        notificationManager.ProcessNotificationAsync(ENotificationName.OSRecoveryInProgress).GetAsyncResult();
                    }
                    else
                    {
                        // A MinValue modified date is treated as unknown, and the existing
                        // notification is left untouched.
                        if (wacInProgress.ModifiedDate != DateTime.MinValue)
                        {
                            var difference = DateTime.Now.Subtract(wacInProgress.ModifiedDate);
                            // A notification modified more than 23 seconds ago, measured against
                            // local time, is deleted and raised again. For example, one modified
                            // 30 seconds ago is replaced, while one modified 10 seconds ago is
                            // kept.
                            if (difference.TotalSeconds > 23)
                            {
                                notificationManager.DeleteNotificationAsync(ENotificationName.OSRecoveryInProgress).GetAsyncResult();
                                notificationManager.ProcessNotificationAsync(ENotificationName.OSRecoveryInProgress).GetAsyncResult();
                            }
                        }
                    }

                }
                // Logged after every call that did not throw, whether or not the notification
                // changed.
                Logger.Info($"UI minimized during partition");
            }
            catch (Exception ex)
            {

                Logger.Error($"Error while minimizing UI during partition{ex.Message}");
            }
        }

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(UIHelperUIMinimizedHandler));
    }
}
