/*
 * Starts a driver scan on a UI request. Invoke sends an acknowledgement when asked and checks
 * through the driver processor that the agent is ready and free to scan. On success it records job
 * details under a new request id, registers a timeout callback, hooks the driver manager's
 * progress event and calls TriggerScan. A refusal, a busy result or a timeout goes through
 * SendExceptionResponse. That method replies on the scan status command, clears the
 * driverScanInitiate job data, records the error code with the run-all scan helper and sends the
 * final driver-scan message to the UI. An exception takes a shorter path that only replies and
 * clears data.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.DriverUpdate;
using Torritix.DordeTor.Client.DriverProcessor;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers.RunAll;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.Utilities.Contracts;
using Torritix.DordeTor.Client.ServiceRegistry;
using System;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.Drivers.Handlers
{
    /// <summary>
    /// This class helps to initiate driver scan to gather system details.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class DriversDownloadStartHandler : BaseHandler
    {
        readonly IDriverProcessor DriverProcessor;
        readonly IPluginResolver PluginResolver;
        readonly IMessageTracker MessageTracker;
        readonly IDriverEventProcessor DriverEventProcessor;
        readonly IInitExtensionHelper InitExtensionHelper;
        /// <summary>
        /// Replies in this file go through this field, while the final UI message is given the base
        /// class's MessageRouter.
        /// </summary>
        readonly IMessageRouterManager MessageRouterManager;
        readonly ILogger Logger = LogManager.GetLogger(typeof(DriversDownloadStartHandler));
        /// <summary>
        /// Initialize a new instance of the<see cref="DriversDownloadStartHandler"/> class.
        /// </summary> 
        /// <param name="driverProcessor">Instance of driver process</param>
        /// <param name="driverEventProcessor">Instance of driver event Process</param>
        /// <param name="initExtensionHelper">Instance of initextension helper</param>
        /// <param name="messageTracker">Instance of message tracker</param>
        /// <param name="pluginResolver">Instance of plugin resolver</param>
        /// <param name="messageRouterManager">Message router manager</param>

        public DriversDownloadStartHandler(IDriverProcessor driverProcessor, IDriverEventProcessor driverEventProcessor,
            IInitExtensionHelper initExtensionHelper,
            IMessageTracker messageTracker, IPluginResolver pluginResolver, IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {
            DriverProcessor = driverProcessor;
            DriverEventProcessor = driverEventProcessor;
            MessageTracker = messageTracker;
            PluginResolver = pluginResolver;
            InitExtensionHelper = initExtensionHelper; ;
            MessageRouterManager = messageRouterManager;
        }

        /// <summary>
        /// Start the handler process for driver scan request.
        /// </summary>
        /// <param name="message">Ui input</param>
        public override void Invoke(BaseModel message)
        {
            try
            {
                if (message.MetaData.AckRequired)
                {
                    Logger.Info($"Request message received at Plugin.UICore for MessageID-{message.MessageHeader.MessageID} and Command-{message.MessageHeader.Command}");
                    base.SendAckMessageToExternalClient(message);
                }
                ICentralDataStore centralDataStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
                bool isReadyForScan = DriverProcessor.PrecheckForScan(centralDataStore, UIPlugin.UIAgent, EServiceType.DriverPlugin);
                // Uses the Scan category, where the install handler passes DriverInstall; a false
                // result from either check leads to the AgentAlreadyProcessingRequest reply.
                bool isProcessingAllowed = DriverProcessor.CanProcessRequest(centralDataStore, EDriverOperationCategory.Scan);
                // To start driver scan
                if (isReadyForScan && isProcessingAllowed)
                {

                    // The scan source is read from the message and also written to
                    // UIConstants.SourceOfScan.
                    EScanSource scansource = UiPluginHelper.GetScansource(message);
                    UIConstants.SourceOfScan = scansource;
                    RequestDetails requestDetails = new RequestDetails()
                    {
                        RequestId = Guid.NewGuid().ToString(),
                        ScanSource = scansource,
                        LaunchContext = ELaunchContext.DordeTor
                    };

                    //Set the corresponding job details for dependent common handlers
                    HandlerUtilities.AddJobDetails(requestDetails.RequestId, EApiMessageId.driverScanInitiate);

                    //TimeoutMessage overall 
                    MessageTracker.Register(EMessageTrackerkey.DriverMessageSenderBusyList, HandleTimeOutMessage, 1020);
                    UIConstants.AnyUserActivityDone = true;
                    IDriverManager driverManager = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IDriverManager)) as IDriverManager;
                    // Removing the handler before adding it keeps repeated scan requests from
                    // stacking duplicate subscriptions on the driver manager.
                    driverManager.DriverProgressChangedEvent -= DriverEventProcessor.DriverManager_DriverProgressChangedEvent;
                    driverManager.DriverProgressChangedEvent += DriverEventProcessor.DriverManager_DriverProgressChangedEvent;
                    // The scan is triggered before the IoT readiness call, the reverse of the
                    // order in the install handler.
                    var result =  DriverProcessor.TriggerScan(requestDetails, centralDataStore, driverManager, false);
                    if (scansource == EScanSource.IoT)
                    {
                        (PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IIotPlugin)) as IIotPlugin).IotScanReadinessAsync(requestDetails.RequestId.ToString());
                    }

                    // Only MessageFacadeBusy is handled; any other result sends nothing from this
                    // method.
                    if (result == EDriverUpdateErrorCode.MessageFacadeBusy)
                    {
                        SendExceptionResponse(EDriverUpdateErrorCode.MessageFacadeBusy);
                    }
                }
                else
                {
                    // A refusal still runs the full failure path, so it clears the
                    // driverScanInitiate data and sends the final UI message even though no scan
                    // was started.
                    SendExceptionResponse(EDriverUpdateErrorCode.AgentAlreadyProcessingRequest);
                }
            }
            catch (Exception exception)
            {
                Logger.Error(
                    $"Error occurred while processing  message from source:{message.MetaData.Source} {Environment.NewLine} Details:{exception.Message}");
                BaseModel response = UiPluginHelper.FormBaseModelReponseToUI(UIAgentCommandMapping.DriverScanStatusHandler);
                // This reply leaves Status unchanged and skips the run-all error code and the
                // final UI message that SendExceptionResponse sends.
                response.MessageHeader.ErrorDetails = new ErrorDetails { ErrorNumber = EDriverUpdateErrorCode.RequestFailed.ToString(), Description = "Invalid Operation in Driver Download Start Handler", Code = (int)EDriverUpdateErrorCode.RequestFailed };
                MessageRouterManager.SendMessageToExternalClient(response);
                // Job data is cleared only after the reply has been sent.
                DriverEventProcessor.ClearAllData(null, EApiMessageId.driverScanInitiate);
            }
        }
        /// <summary>
        /// Registered with the message tracker under DriverMessageSenderBusyList for each accepted
        /// scan; reports RequestTimedout and, unlike the other failures here, also uploads logs.
        /// </summary>
        private void HandleTimeOutMessage()
        {
            SendExceptionResponse(EDriverUpdateErrorCode.RequestTimedout);
            UiPluginHelper.UploadLogsOnFailure(PluginResolver);
        }
        private void SendExceptionResponse(EDriverUpdateErrorCode responseStatus)
        {
            BaseModel response = UiPluginHelper.FormBaseModelReponseToUI(UIAgentCommandMapping.DriverScanStatusHandler);
            response.MessageHeader.Status = false;
            // For RequestTimedout, ErrorNumber becomes "RequestTimedout", Description becomes
            // "Error in Driver Download Start Handler RequestTimedout", and Code becomes the
            // enum's integer value.
            response.MessageHeader.ErrorDetails = new ErrorDetails { ErrorNumber = responseStatus.ToString(), Description = "Error in Driver Download Start Handler " + responseStatus.ToString(), Code = (int)responseStatus };
            MessageRouterManager.SendMessageToExternalClient(response);
            DriverEventProcessor.ClearAllData(null, EApiMessageId.driverScanInitiate);
            // The run-all helper is resolved from the service container at call time rather than
            // injected.
            IRunAllScanHelper runAllService = Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.GetService<IRunAllScanHelper>(UIServiceContainer.InitializeDependencies);
            // The code is stored in string form under the DriverScan operation name, and the final
            // message that follows names EScanSource.Ui as source whatever source the request came
            // from.
            runAllService.SetScanErrorCode(EOperationType.DriverScan.ToString(), ((int)responseStatus).ToString());
            //Handle Anyplugin infirmity
            UiPluginHelper.SendFinalMessageToUI(MessageRouter, InitExtensionHelper,
                                                PluginResolver, EOperationType.DriverScan, EScanSource.Ui);
        }
    }
}
