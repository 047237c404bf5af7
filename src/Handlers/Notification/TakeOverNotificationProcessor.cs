/*
 * Drives the takeover-notification screens in the UI by sending InstanceRedirect and takeover
 * handler messages through the message router. ProcessOpenTakeOverNotifications fetches the
 * pending list from the notification manager, narrows it to one queue id and tells the UI to show
 * or stop the takeover page, or redirects to a pending launch page. ProcessRequiredActionForWAC
 * either reopens that flow or stops it and redirects to the page that the WAC action names.
 * ProcessTakeOverNotificationAction records the user's choice, removes the handled entry and shows
 * the next one. TakeoverDetailsList is public shared state that these methods replace, filter and
 * clear, and both the open and stop paths may block up to 10 seconds waiting for the UI extension
 * init signal.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.Notification;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.Plugin.UICore.OsRecovery;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.Notification
{
    [SupportedOSPlatform("windows")]
    public class TakeOverNotificationProcessor : ITakeOverNotificationProcessor
    {
        /// <summary>
        /// Logger object
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(TakeOverNotificationProcessor));

        public readonly IPluginResolver PluginResolver;

        private readonly IUICoreProcessor UICoreProcessor;

        private IMessageRouterManager MessageRouter { get; set; }

        /// <summary>
        /// Set by ProcessRequiredActionForWAC to the last queue id it handled; nothing else in this
        /// class reads it.
        /// </summary>
        public string QueueId { get; set; }

        /// <summary>
        /// Holds the takeovers currently offered to the user. It is replaced on each fetch, and its
        /// entries are removed or cleared as actions complete. The remind-me-later handler reads
        /// it, so it may be null before any fetch.
        /// </summary>
        public List<TakeOverNotificationDetails> TakeoverDetailsList { get; set; }

        public TakeOverNotificationProcessor(IPluginResolver pluginResolver,
                                            IMessageRouterManager messageRouterManager,
                                            IUICoreProcessor uICoreProcessor)
        {
            PluginResolver = pluginResolver;
            MessageRouter = messageRouterManager;
            UICoreProcessor = uICoreProcessor;
        }

        /// <summary>
        /// Method to process OpenTakeOverNotifications request
        /// </summary>
        public void ProcessOpenTakeOverNotifications(string notificationQueueId = "")
        {
            EScanSource source = EScanSource.None;

            // QueueId passed from WAC, "QueueId1, QueueId2, ... , QueueIdN".
            // However, we want to render only the takeover notification for QueueId1.
            if (notificationQueueId != null && notificationQueueId.Contains(','))
            {
                // For example, "12,34,56" becomes "12"; only the first id is kept, untrimmed.
                notificationQueueId = notificationQueueId.Split(',')[0];
            }
            var isTakeoverAvailable = false;
            // A redirect is needed when no queue id was given but a launch page is waiting. In
            // that case the list is not fetched, isTakeoverAvailable stays false, and the UI first
            // gets StopTakeOverNotification and then the launch page.
            var isRedirectRequired = string.IsNullOrWhiteSpace(notificationQueueId) && !string.IsNullOrWhiteSpace(UiPluginHelper.LaunchPageName);

            if (!isRedirectRequired)
            {
                var notificationManager = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(INotificationManager)) as INotificationManager;
                TakeoverDetailsList = notificationManager.GetTakeOverNotificationListAsync().GetAsyncResult();
                Logger.Info($"Notification list received: {TakeoverDetailsList?.Count}");

                // Filtering applies only with a queue id and a non-empty list, and it matches by
                // the string form of each entry's QueueId, so with no queue id every fetched
                // takeover is kept.
                if (!string.IsNullOrWhiteSpace(notificationQueueId) && TakeoverDetailsList.Count > 0)
                {
                    TakeoverDetailsList = TakeoverDetailsList?.Where(x => x.QueueId.ToString() == notificationQueueId).ToList();
                }

                isTakeoverAvailable = TakeoverDetailsList.Count > 0;
            }

            Logger.Debug($"Process Open TakeOverNotifications, Is INIT extension sent: {UICoreProcessor.IsInitUiExtnSent}");
            // Blocks up to 10,000 ms on the init signal, if one exists, then continues whether or
            // not it was set, because the WaitOne result is ignored.
            if (!UICoreProcessor.IsInitUiExtnSent)
            {
                //InitUIExtn will perform HandleTakeoverNotification, which is why need to wait here.
                UICoreProcessor.InitUiExtnAutoReset?.WaitOne(10000);
            }

            var formattedPageName = ConstructPageName(isTakeoverAvailable);
            SendMessagetoUI(UIPluginCommandTable.InstanceRedirect, formattedPageName, "UI");

            Logger.Debug($"ProcessOpenTakeOverNotifications isRedirectRequired : {isRedirectRequired}");
            if (isRedirectRequired)
            {
                var iotPlugin = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IIotPlugin)) as IIotPlugin;
                // A non-empty IoT scan name marks the redirect source as EULA; otherwise the
                // source sent is None.
                if (!string.IsNullOrEmpty(iotPlugin.GetIotScanNameAsync().GetAsyncResult()))
                {
                    source = EScanSource.EULA;
                }
                SendMessagetoUI(UIPluginCommandTable.InstanceRedirect, UiPluginHelper.LaunchPageName, source.ToString());
                // Cleared so that the next call without a queue id fetches notifications instead
                // of redirecting again.
                UiPluginHelper.LaunchPageName = string.Empty;
            }
        }

        /// <summary>
        /// Finding the type of the Notification and get proper notification 
        /// </summary>
        /// <param name="isTakeoverAvailable"></param>
        /// <returns></returns>
        private static string ConstructPageName(bool isTakeoverAvailable)
        {
            // These two page names are sent as the Action value of the InstanceRedirect message.
            return isTakeoverAvailable ? "ShowTakeOverNotification" : "StopTakeOverNotification";
        }

        /// <summary>
        /// Process required action based on wac notification
        /// </summary>
        /// <param name="queueId">QueueId</param>
        /// <param add="isActionTaken">If any user action has been done or not</param>
        public void ProcessRequiredActionForWAC(string queueId, bool isActionTaken = false)
        {
            this.QueueId = queueId;
            var centralStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            // The busy state is only logged; it does not change what follows.
            var isUiBusy = centralStore.IsUIBusyAsync().GetAsyncResult();
            Logger.Debug($"IsUIBusy: {isUiBusy}");
            var notificationManager = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(INotificationManager)) as INotificationManager;
            var wacDetails = notificationManager.GetWacNotificationActionAsync(queueId).GetAsyncResult();
            // Item1 true means the WAC notification should be shown, so the open flow runs for
            // this queue id and nothing is cleared.
            if (wacDetails.Item1)
            {
                ProcessOpenTakeOverNotifications(queueId);
                return;
            }
            // Otherwise the offered list is emptied, and the stop-and-redirect only happens when
            // the caller reports no user action yet.
            TakeoverDetailsList?.Clear();
            if (isActionTaken == false)
            {
                Logger.Debug($"ProcessRequiredActionForWAC, Is InitUiExtn Sent: {UICoreProcessor.IsInitUiExtnSent}");
                StopTakeOverNotifications(wacDetails);
            }
        }

        /// <summary>
        /// Stop Take Over Notifications
        /// </summary>
        private void StopTakeOverNotifications(Tuple<bool, string, ENotificationName> wacDetails)
        {
            if (!UICoreProcessor.IsInitUiExtnSent)
            {
                //InitUIExtn will perform HandleTakeoverNotification, which is why need to wait here.
                UICoreProcessor.InitUiExtnAutoReset?.WaitOne(10000);
            }
            SendMessagetoUI(UIPluginCommandTable.InstanceRedirect, "StopTakeOverNotification", "UI");
            // Item2 is the page to redirect to. When it is empty, a second InstanceRedirect goes
            // out with no Action key, since SendMessagetoUI omits blank page names.
            if (string.IsNullOrEmpty(wacDetails.Item2))
            {
                SendMessagetoUI(UIPluginCommandTable.InstanceRedirect, "", "UI");
                return;
            }
            // A case-insensitive match on OsRecoveryInProgress resets the OS recovery view flag
            // before redirecting there.
            if (wacDetails.Item2.Equals("OsRecoveryInProgress", StringComparison.InvariantCultureIgnoreCase))
            {
                OsRecoveryUtilities.IsOSRecoveryViewProgress = false;
            }

            string source = "UI";
            // Item3 selects the source: IotOOBRemediation sends EULA, and every other name sends
            // UI.
            if (wacDetails.Item3 == ENotificationName.IotOOBRemediation)
            {
                source = EScanSource.EULA.ToString();
            }
            SendMessagetoUI(UIPluginCommandTable.InstanceRedirect, wacDetails.Item2, source);
        }

        /// <summary>
        /// Process Take Over notification action performed by the user
        /// </summary>
        /// <param add="isActionTaken">If any user action has been done or not</param>
        public void ProcessTakeOverNotificationAction(TakeOverNotificationDetails takeOverNotificationDetails, bool isActionTaken = false)
        {
            // Null details are ignored and no UI message is sent.
            if (takeOverNotificationDetails == null)
            {
                return;
            }
            var notificationManager = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(INotificationManager)) as INotificationManager;

            if (takeOverNotificationDetails.NotificationType == NotificationType.InBuilt)
            {
                // ActionTaken is compared by its string form, ignoring case; only RightTouched
                // triggers the category-specific action.
                if (string.Equals(takeOverNotificationDetails.ActionTaken.ToString(), EActionTaken.RightTouched.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    PerformInBuiltTakeoverNotificationAction(takeOverNotificationDetails);
                }
                // Runs after the category action, so categories that already marked the
                // notification Remediated get a second update with the user's ActionTaken value.
                notificationManager.UpdateInBuiltTakeoverNotificationActionAsync(takeOverNotificationDetails.NotificationId, takeOverNotificationDetails.ActionTaken, takeOverNotificationDetails.QueueId).ConfigureAwait(false).GetAwaiter().GetResult();
            }
            else
            {
                // Add-on notifications are updated by id and action only, without a queue id.
                notificationManager.UpdateAddOnTakeoverNotificationActionAsync(takeOverNotificationDetails.NotificationId, takeOverNotificationDetails.ActionTaken).GetAsyncResult();
            }

            // Removes every entry that shares the handled QueueId; the category action may already
            // have cleared the whole list.
            if (TakeoverDetailsList?.Count > 0)
            {
                // To remove InBuilt Notification from queue
                TakeoverDetailsList.RemoveAll(x => x.QueueId == takeOverNotificationDetails.QueueId);
            }

            if (!isActionTaken)
            {
                if (TakeoverDetailsList != null && TakeoverDetailsList.Count > 0)
                {
                    // The second OrderBy re-sorts the whole sequence by Priority, and because LINQ
                    // ordering is stable, entries with equal Priority keep the newest-first order
                    // from LastModifiedTime. For example, priorities 2 (t=100), 1 (t=50) and 1
                    // (t=90) yield the priority 1 entry at t=90.
                    var latestTakeoverNotification = TakeoverDetailsList.OrderByDescending(x => Extension.ConvertToSystemDateTimeFromUnixTimeStamp(Convert.ToInt64(x.LastModifiedTime))).OrderBy(x => x.Priority).FirstOrDefault();
                    ShowTakeOverNotification(latestTakeoverNotification);
                }
                else
                {
                    // With nothing left, the UI is told to stop the takeover handler.
                    SendMessagetoUI(UIPluginCommandTable.TakeOverNotificationHandlerStop, "", "UI");
                }
            }
        }

        /// <summary>
        /// To initiate show take over Notification UI
        /// </summary>
        /// <param name="takeOverNotificationDetails"></param>
        public void ShowTakeOverNotification(TakeOverNotificationDetails takeOverNotificationDetails)
        {
            //show Take over notification in UI
            var takeOverNotificationResponse = UiPluginHelper.FormBaseModelReponseToUI(UIPluginCommandTable.TakeOverNotificationHandlerShow, null, null);
            // The message dictionary is replaced by the notification's Parameters, so the UI
            // receives exactly those keys.
            takeOverNotificationResponse.MessageHeader.Message = takeOverNotificationDetails.Parameters;
            Logger.Debug("Sending response to Controller for TakeOver");
            MessageRouter.SendMessageToExternalClient(takeOverNotificationResponse);
        }

        /// <summary>
        /// To construct response  
        /// </summary>
        private void SendMessagetoUI(CommandMapping command, string pageName = "", string source = "UI")
        {
            var uiMessage = UiPluginHelper.FormBaseModelReponseToUI(command, null, null);
            if (!string.IsNullOrWhiteSpace(pageName))
            {
                // Action is added only for a non-blank page name, while Source is always added.
                uiMessage.MessageHeader.Message.Add("Action", pageName);
            }
            uiMessage.MessageHeader.Message.Add("Source", source);
            
            MessageRouter.SendMessageToExternalClient(uiMessage);
        }

        /// <summary>
        /// To perform the inbuilt take over notification
        /// </summary>
        /// <param name="takeOverNotificationDetails"></param>
        private void PerformInBuiltTakeoverNotificationAction(TakeOverNotificationDetails takeOverNotificationDetails)
        {
            var notificationManager = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(INotificationManager)) as INotificationManager;

            // SecureBootUEFICertificateUpgradeRequired and any category not listed take no action
            // here.
            switch (takeOverNotificationDetails.Category)
            {
                case ETakeOverNotification.NotRegistered:
                    // Marked Remediated before the takeover page is closed.
                    notificationManager.UpdateInBuiltTakeoverNotificationActionAsync(takeOverNotificationDetails.NotificationId, EActionTaken.Remediated, takeOverNotificationDetails.QueueId)
                                                                                                .ConfigureAwait(false).GetAwaiter().GetResult();
                    PerformRegistration();
                    break;

                case ETakeOverNotification.ConfigureForOptimization:
                    // Unlike NotRegistered, the page is closed before the notification is marked
                    // Remediated.
                    ProceedForOptimization();
                    notificationManager.UpdateInBuiltTakeoverNotificationActionAsync(takeOverNotificationDetails.NotificationId, EActionTaken.Remediated, takeOverNotificationDetails.QueueId)
                                                                                                .ConfigureAwait(false).GetAwaiter().GetResult();
                    break;

                // Key details categories are marked Remediated without closing the page or
                // touching the list.
                case ETakeOverNotification.KeyDetailsUpdateRequest:
                case ETakeOverNotification.KeyDetailsUpdateIntimation:
                case ETakeOverNotification.MandatoryKeyDetailsUpdateRequest:
                case ETakeOverNotification.MandatoryKeyDetailsUpdateIntimation:
                    notificationManager.UpdateInBuiltTakeoverNotificationActionAsync(takeOverNotificationDetails.NotificationId, EActionTaken.Remediated, takeOverNotificationDetails.QueueId).ConfigureAwait(false).GetAwaiter().GetResult();
                    break;

                //In case of onlyregister we need to close the respective page only
                case ETakeOverNotification.OnlyRegister:
                // These categories only close the page and empty the offered list, with no update
                // to the notification manager here; the caller still records ActionTaken.
                case ETakeOverNotification.WindowsUpdateIssue:
                case ETakeOverNotification.OptInData:
                case ETakeOverNotification.ProfileAndConsentChange:
                case ETakeOverNotification.AddingOrRemovingInDevice:
                case ETakeOverNotification.PrreBootRescue:
                case ETakeOverNotification.IOTOobRemediation:
                    SendMessagetoUI(UIPluginCommandTable.TakeOverNotificationHandlerStop, "", "UI");
                    TakeoverDetailsList?.Clear();
                    break;
                case ETakeOverNotification.SecureBootUEFICertificateUpgradeRequired:
                    break;
            }
        }

        /// <summary>
        /// To perform registration operation
        /// </summary>
        private void PerformRegistration()
        {
            Logger.Info($"Registration TakeOverNotification : Begin registration for  Action = CompleteProfile");

            // Close current takeover page, if opened
            SendMessagetoUI(UIPluginCommandTable.TakeOverNotificationHandlerStop, "", "UI");
            // Emptying the list means ProcessTakeOverNotificationAction finds nothing left and
            // sends the handler stop message again when no action was reported.
            TakeoverDetailsList?.Clear();
        }

        /// <summary>
        /// To start the optimization
        /// </summary>
        private void ProceedForOptimization()
        {
            Logger.Info($"OptimizeSystem TakeOverNotification : Trigger RunAll");

            // Close current takeover page, if opened
            SendMessagetoUI(UIPluginCommandTable.TakeOverNotificationHandlerStop, "", "UI");

            // Clear takeoverNotification list
            TakeoverDetailsList.Clear();
        }
    }
}
