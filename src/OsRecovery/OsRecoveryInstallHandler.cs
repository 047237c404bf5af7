/*
 * Starts OS recovery installation from a UI request. Invoke acknowledges the request, clears
 * earlier download and installation failure notifications, marks the app state busy for OS
 * recovery installation, sets the shared stage to Partitioning, and persists PartitionInProgress.
 * Last, it runs the install processor's pre-setup on a background task. The stage set here is the
 * static OsRecoveryUtilities.OsRecoveryStage, which OsRecoveryUIInitHandler reads when the UI asks
 * for progress.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.Plugin.UICore.DataStore;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using System;
using System.Threading.Tasks;
using Logger = Torritix.DordeTor.Client.Logger;

namespace Torritix.DordeTor.Client.Plugin.UICore.OsRecovery
{
    /// <summary>
    /// OsRecovery Install Handler
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class OsRecoveryInstallHandler : MessageRouter.Handler.BaseHandler
    {
        #region Members

        private readonly IPluginResolver PluginResolver;
        private readonly IOsRecoveryInstallProcessor OsRecoveryInstallProcessor;
        /// <summary>
        /// Persists the setup status string that OsRecoveryUIInitHandler reads back when the shared
        /// stage is not one it knows.
        /// </summary>
        private readonly IUIDataAccess DataAccess;
        private readonly Logger.ILogger Logger = Torritix.DordeTor.Client.Logger.LogManager.GetLogger(
        typeof(OsRecoveryInstallHandler), null);

        #endregion

        #region Constructors

        public OsRecoveryInstallHandler(IPluginResolver pluginResolver, IMessageRouterManager messageRouterManager, IOsRecoveryInstallProcessor osRecoveryInstallProcessor,
            IUIDataAccess dataAccess) : base(messageRouterManager)
        {
            PluginResolver = pluginResolver;
            OsRecoveryInstallProcessor = osRecoveryInstallProcessor;
            DataAccess = dataAccess;
        }

        #endregion

        /// <summary>
        /// Invoke base handler
        /// </summary>
        /// <param name="message"></param>
        public override void Invoke(BaseModel message)
        {
            // The catch covers only the synchronous steps up to scheduling the task. Exceptions
            // thrown inside OsRecoveryPreSetup happen on another thread and do not reach it.
            try
            {
                Logger.Info($"Request message received at Plugin.UICore for  MessageID-{message.MessageHeader.MessageID} and Command-{message.MessageHeader.Command}");

                //Ack Send
                base.SendAckMessageToExternalClient(message);

                //Remove existing OsRecovery notifications
                var notificationPlugin = PluginResolver.GetInternalPlugin(
                    UIPlugin.UIAgent, typeof(INotificationManager)) as INotificationManager;

                // The previous failure notifications are cleared before the state changes below,
                // so the new attempt starts without them.
                notificationPlugin.DeleteNotificationAsync(ENotificationName.DownloadFailed, string.Empty);
                notificationPlugin.DeleteNotificationAsync(ENotificationName.InstallationFailed, string.Empty);

                // Mark the state as UI busy, Service busy
                (PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore))
                   as ICentralDataStore).SaveCurrentAppStateAsync(new StateInfo
                   {
                       IsUIBusy = true,
                       IsServiceBusy = true,
                       CurrentOwner = EScanSource.OsRecovery,
                       OperationType = EOperationType.OsRecoveryInstallation
                   });

                // Intialize InstallInformation
                OsRecoveryUtilities.OsRecoveryStage = EOsRecoveryStage.Partitioning;
                //update the DB about OS Recovery Installation status
                DataAccess.SaveAppSettingValue(EUiAppsetting.OsRecoverySetUpStatus.ToString(), EOsRecoverySetupReq.PartitionInProgress.ToString());
                UIConstants.AnyUserActivityDone = true;

                // Invoke returns without waiting, and the task is not stored, so nothing in this
                // method observes its completion.
                Task.Run(() =>
                {
                    //OsRecoverySetup Pre-requisites
                    OsRecoveryInstallProcessor.OsRecoveryPreSetup(true);
                }); // Fire-and-forget model (Results are sent via UI-Agent message communication)
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while processing CheckAndInitializeOsRecovery method: " + ex.Message);
                // On a synchronous failure the UI gets an Unhandled install error through the
                // install processor, rather than a 5001 router error.
                OsRecoveryInstallProcessor.InstallStatusMessageToUI(EOsRecoveryInstallError.Unhandled, "Error occurred while processing CheckAndInitializeOsRecovery method");
            }
        }
    }
}
