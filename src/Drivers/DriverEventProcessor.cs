/*
 * Receives driver-update progress events and forwards them to the message router, and tears down
 * the subscription and related state when a run ends or fails.
 * DriverManager_DriverProgressChangedEvent checks each response, resets the driver progress
 * tracker, and hands the response to the router with the job details in progress. An invalid
 * response goes to HandleError, which sends an error model to the external client and then calls
 * ClearAllData. ClearAllData unsubscribes the handler from the driver manager, unregisters the
 * tracker, clears the cancel flag on the shared IDriverHelper, and removes the stored app states
 * and job details.
 */
using Torritix.DordeTor.Client;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.AgentContracts;using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.Utilities.Contracts;using System;
using System.Runtime.Versioning;
using System.Text.Json;
using System.Threading.Tasks;using static Torritix.DordeTor.Client.DomainModel.EventUtil;

namespace Torritix.DordeTor.Client.Plugin.UICore.Drivers
{
    using Extension = Torritix.DordeTor.Client.Utilities.Extension;

    [SupportedOSPlatform("windows")]
    public class DriverEventProcessor : IDriverEventProcessor
    {
        private readonly ILogger Logger = LogManager.GetLogger(typeof(DriverEventProcessor));
        private readonly IMessageRouterManager MessageRouter;
        private readonly IPluginResolver PluginResolver;
        private readonly IDriverHelper DriverHelper;
        private readonly IMessageTracker MessageTracker;

        public DriverEventProcessor(
            IMessageRouterManager messageRouter,
            IDriverHelper driverHelper,
            IPluginResolver pluginResolver,
            IMessageTracker messageTracker
            )
        {
            MessageRouter = messageRouter;
            PluginResolver = pluginResolver;
            DriverHelper = driverHelper;
            MessageTracker = messageTracker;
        }

        ///<Summary>
        ///Driver Update progress change event
        ///</Summary>
        public void DriverManager_DriverProgressChangedEvent(object sender, MessageResponse response)
        {
            // Rejects a null response, or one missing response data or request details; in that
            // case no progress reset or routing happens for this event.
            if (response == null || response.ResponseData == null || response.RequestDetails == null || response.RequestDetails.Count == 0)
            {
                Logger.Error("DriverUpdate response is null");
                HandleError();
                return;
            }
            // The whole response is serialized to JSON for the debug log on every event.
            Logger.Debug($"Response received from DriverUpdate: {JsonSerializer.Serialize(response)}");
            //reset the timer delayed
            MessageTracker.ResetProgress(EMessageTrackerkey.Driver);
            // Routes the response paired with the job details currently in progress, after the
            // tracker reset above.
            MessageRouter.ProcessInternalResponse(response, HandlerUtilities.GetJobDetailsInProgress());
        }

        /// Unsubscribes the Event. 
        public void ClearAllData(MessageResponse response = null, EApiMessageId? eApiMessageId= null)
        {
            (PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IDriverManager)) as IDriverManager).DriverProgressChangedEvent -= new EventHandler<MessageResponse>(DriverManager_DriverProgressChangedEvent);
            MessageTracker.UnRegister(EMessageTrackerkey.Driver);
            // Resets the flag that DriversDownloadCancelHandler sets when the user cancels, so a
            // later run starts out not cancelled.
            DriverHelper.IsCancelledClicked = false;
            // Source defaults to OnDemand when no response is given, as on the HandleError path;
            // otherwise the first request detail's scan source is used, so a non-null response
            // must carry at least one request detail.
            var centralDataStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;EScanSource source = EScanSource.OnDemand;
            if (response != null)
            {
                source = response.RequestDetails[0].ScanSource;
            }
            // Both the DriverUpdate and DriverUpdateDownload app states are removed for that
            // source, each call blocking on its result; the null-conditional skips both when the
            // data store cannot be resolved.
            centralDataStore?.RemoveCurrentAppStateAsync(EOperationType.DriverUpdate, source).GetAsyncResult<bool>();
            centralDataStore?.RemoveCurrentAppStateAsync(EOperationType.DriverUpdateDownload, source).GetAsyncResult<bool>();
            HandlerUtilities.RemoveJobDetailsOnCompletion(response, eApiMessageId);
        }
        private void HandleError()
        {
            var messageId = HandlerUtilities.GetMessageIdFromJobDetailsInProgress();
            var baseModelError = UiPluginHelper.FormBaseModelReponseToUI(UIAgentCommandMapping.DriverScanStatusHandler);
            // Uses the install error code when the job in progress is a driver installation, and
            // the scan error code for any other message id.
            if (messageId == EApiMessageId.DriverInstallation)
            {
                baseModelError.MessageHeader.ErrorDetails = new ErrorDetails() { ErrorNumber = EDriverUpdateErrorCode.DRV_ERR_ExpInstallChängenotFound.ToString(), Description = "Invalid Operation in Driver Event Processor", Code = (int)EDriverUpdateErrorCode.DRV_ERR_ExpInstallChängenotFound };
                MessageRouter.SendMessageToExternalClient(baseModelError);
            }
            else
            {
                baseModelError.MessageHeader.ErrorDetails = new ErrorDetails() { ErrorNumber = EDriverUpdateErrorCode.DRV_ERR_ExpScanChängenotFound.ToString(), Description = "Invalid Operation in Driver Event Processor", Code = (int)EDriverUpdateErrorCode.DRV_ERR_ExpScanChängenotFound };
                MessageRouter.SendMessageToExternalClient(baseModelError);
            }
            // Cleanup runs after the error is sent, with no response so the source falls back to
            // OnDemand, and with the message id read again from the job details in progress.
            ClearAllData(null, HandlerUtilities.GetMessageIdFromJobDetailsInProgress());
        }
    }
}
