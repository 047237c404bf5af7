/*
 * Handles a UI request to download and install a chosen set of drivers. Invoke sends an
 * acknowledgement if one is asked for. It then asks the driver processor whether the agent is
 * ready and free for an install, and either starts the download-and-install run or replies with an
 * error code. An accepted run stores the requested file list on the driver processor and records
 * job details under a fresh request id. It also registers a timeout callback with the message
 * tracker and hooks the driver manager's progress event before calling DownloadInstall. The busy
 * reply, the exception path and the timeout callback each clear the scanAndApplyUpdates job data;
 * a refusal does not.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.DriverUpdate;
using Torritix.DordeTor.Client.DriverProcessor;
using Torritix.DordeTor.Client.DriverProcessor.Model;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.Utilities.Contracts;
using Torritix.DordeTor.Client.ServiceRegistry;
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;
using System.Text.Json;

namespace Torritix.DordeTor.Client.Plugin.UICore.Drivers.Handlers
{
    [SupportedOSPlatform("windows")]
    /// <summary>
    /// This class helps to install the downloaded drivers from device.
    /// </summary> 
    public class DriversDownloadInstallHandler : BaseHandler
    {
        /// <summary>
        /// Holds the DriverInstallList that an accepted request replaces, and runs the readiness
        /// checks and DownloadInstall.
        /// </summary>
        readonly IDriverProcessor DriverProcessor;
        readonly IPluginResolver PluginResolver;
        readonly IMessageTracker MessageTracker;
        /// <summary>
        /// Supplies the progress handler attached to the driver manager for each accepted request,
        /// and ClearAllData, which resets job data after a failure.
        /// </summary>
        readonly IDriverEventProcessor DriverEventProcessor;
        readonly IDriverHelper DriverHelper;
        readonly ILogger Logger = LogManager.GetLogger(typeof(DriversDownloadInstallHandler));
        /// <summary>
        /// Initializes a new instance of the <see cref="DriversDownloadInstallHandler"/> class.
        /// </summary> 
        /// <param name="driverProcessor">Instance of driver process</param>
        /// <param name="driverEventProcessor">Instance of driver event processor</param>
        /// <param name="messageTracker">Instance of messageTrackerObject</param>
        /// <param name="pluginResolver">Instance of plugin resolver</param>
        /// <param name="driverHelper">Helper class for driver download and install</param>
        /// <param name="messageRouterManager"> Instance of messageRouterManager</param>
        public DriversDownloadInstallHandler(IDriverProcessor driverProcessor, IDriverEventProcessor driverEventProcessor, IMessageTracker messageTracker, IPluginResolver pluginResolver, IDriverHelper driverHelper,
            IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {
            DriverProcessor = driverProcessor;
            DriverEventProcessor = driverEventProcessor;
            this.MessageTracker = messageTracker;
            this.PluginResolver = pluginResolver;
            DriverHelper = driverHelper;
        }

        /// <summary>
        /// Start the handle process for driver install request.
        /// </summary>
        public override void Invoke(BaseModel message)
        {
            try
            {
                if (message.MetaData.AckRequired)
                {
                    Logger.Info($"Request message received at Plugin.UICore for MessageID-{message.MessageHeader.MessageID} and Command-{message.MessageHeader.Command}");
                    base.SendAckMessageToExternalClient(message);
                }
                Logger.Info($"Request came for driver installation");
                // The raw JSON string is kept because it is passed on unchanged as
                // DriverInstallData, while the parsed list goes to DriverInstallList.
                string driverInstallData = message.MessageHeader.Message[nameof(EDriversDownload.driverFiles)].ToString();
                ICentralDataStore centralDataStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
                // Both checks run before branching, and a false result from either one produces
                // the AgentAlreadyProcessingRequest reply.
                bool isReadyForScan = DriverProcessor.PrecheckForScan(centralDataStore, UIPlugin.UIAgent, EServiceType.DriverPlugin);
                bool isProcessingAllowed = DriverProcessor.CanProcessRequest(centralDataStore, EDriverOperationCategory.DriverInstall);
                // Parsing happens before the readiness check, so malformed JSON lands in the catch
                // block with a RequestFailed reply, even when the agent would have refused the
                // request.
                List<DriverFile> driverFilesList = JsonSerializer.Deserialize<List<DriverFile>>(driverInstallData);
                if (isReadyForScan && isProcessingAllowed)
                {
                    // Only an accepted request replaces the install list; a busy refusal leaves the
                    // running install's list alone.
                    DriverProcessor.DriverInstallList = driverFilesList;

                    // The scan source is read from the incoming message and also written to
                    // UIConstants.SourceOfScan.
                    EScanSource scansource = UiPluginHelper.GetScansource(message);
                    UIConstants.SourceOfScan = scansource;

                    // A new GUID string identifies this run; the same id keys the job details and
                    // is passed to the IoT readiness call.
                    RequestDetails requestDetails = new RequestDetails()
                    {
                        RequestId = Guid.NewGuid().ToString(),
                        ScanSource = scansource,
                        LaunchContext = ELaunchContext.DordeTor
                    };
                    // Job details are recorded under scanAndApplyUpdates, the same id that
                    // ClearAllData receives on the failure paths.
                    HandlerUtilities.AddJobDetails(requestDetails.RequestId, EApiMessageId.scanAndApplyUpdates);
                    var driverParams = new DriverInstallRequestParams();
                    driverParams.DriverInstallData = driverInstallData;
                    driverParams.RequestDetails = requestDetails;
                    //TimeoutMessage overall 
                    MessageTracker.Register(EMessageTrackerkey.DriverMessageSenderBusyList, HandleTimeOutMessage, 1020);
                    UIConstants.AnyUserActivityDone = true;
                    IDriverManager driverManager = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IDriverManager)) as IDriverManager;
                    // Removing the handler before adding it keeps repeated install requests on the
                    // same driver manager from stacking duplicate subscriptions.
                    driverManager.DriverProgressChangedEvent -= DriverEventProcessor.DriverManager_DriverProgressChangedEvent;
                    driverManager.DriverProgressChangedEvent += DriverEventProcessor.DriverManager_DriverProgressChangedEvent;
                    // For IoT-sourced requests the IoT plugin is given the request id before the
                    // install starts.
                    if (scansource == EScanSource.IoT)
                    {
                        (PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IIotPlugin)) as IIotPlugin).IotScanReadinessAsync(requestDetails.RequestId.ToString());
                    }
                    // Only MessageFacadeBusy is acted on below; any other result sends nothing
                    // from this method.
                    var result = DriverProcessor.DownloadInstall(driverParams, centralDataStore, driverManager, false);
                    bool exceptionResponse = false;
                    if (result == EDriverUpdateErrorCode.MessageFacadeBusy)
                    {
                        var baseModel = DriverHelper.FormBaseModelErrorReponseToUI(UIAgentCommandMapping.DriversInstallationHandler);
                        // Only the busy reply sets Status to false explicitly; the refusal reply
                        // below keeps whatever FormBaseModelErrorReponseToUI set.
                        baseModel.MessageHeader.Status = false;
                        // Reassigns message, so from here on, including in the catch block,
                        // message refers to the reply and no longer to the original request.
                        message = DriverHelper.ConstructInstallExceptionResponse(baseModel, new ErrorDetails { ErrorNumber = EDriverUpdateErrorCode.MessageFacadeBusy.ToString(), Code = (int)EDriverUpdateErrorCode.MessageFacadeBusy });
                        MessageRouter.SendMessageToExternalClient(message);
                        exceptionResponse = true;
                    }
                    
                    // Clearing runs after the reply is sent, so the UI gets the busy code before
                    // the job data is reset.
                    if (exceptionResponse)
                    {
                        DriverEventProcessor.ClearAllData(null, EApiMessageId.scanAndApplyUpdates);
                    }
                }
                else
                {
                    // The refusal leaves the install list, job details and tracker untouched and
                    // clears no data, since nothing was started.
                    var baseModel = DriverHelper.FormBaseModelErrorReponseToUI(UIAgentCommandMapping.DriversInstallationHandler);
                    message = DriverHelper.ConstructInstallExceptionResponse(baseModel, new ErrorDetails { ErrorNumber = EDriverUpdateErrorCode.AgentAlreadyProcessingRequest.ToString(), Code = (int)EDriverUpdateErrorCode.AgentAlreadyProcessingRequest });
                    MessageRouter.SendMessageToExternalClient(message);
                }
            }
            catch (Exception exception)
            {
                // Any exception, bad JSON included, ends here, and the reply carries RequestFailed
                // whatever step failed.
                Logger.Error(
                    $"Error occurred while processing  message from source:{message.MetaData.Source} {Environment.NewLine} Details:{exception.Message}");
                var response = DriverHelper.FormBaseModelErrorReponseToUI(UIAgentCommandMapping.DriversInstallationHandler);
                SendExceptionResponse(response);
            }
        }
        /// <summary>
        /// Registered with the message tracker under DriverMessageSenderBusyList for each accepted
        /// request; sends the same RequestFailed reply as the exception path.
        /// </summary>
        private void HandleTimeOutMessage()
        {
            var response = DriverHelper.FormBaseModelErrorReponseToUI(UIAgentCommandMapping.DriversInstallationHandler);
            SendExceptionResponse(response);
        }
        /// <summary>
        /// Shared by the exception path and the timeout callback. It builds the RequestFailed
        /// reply, clears the scanAndApplyUpdates job data, sends the reply and then uploads logs.
        /// </summary>
        private void SendExceptionResponse(BaseModel response)
        {
            //ui status message
            var message = DriverHelper.ConstructInstallExceptionResponse(response, new ErrorDetails { ErrorNumber = EDriverUpdateErrorCode.RequestFailed.ToString(), Code = (int)EDriverUpdateErrorCode.RequestFailed });
            // Data is cleared before sending here, the reverse of the order used for the busy
            // reply in Invoke.
            DriverEventProcessor.ClearAllData(null, EApiMessageId.scanAndApplyUpdates);
            MessageRouter.SendMessageToExternalClient(message);
            //centralized logging
            UiPluginHelper.UploadLogsOnFailure(PluginResolver);
        }
    }
}
