/*
 * Takes driver scan progress responses and forwards them to the UI as status messages. Invoke runs
 * under a static lock, so responses are handled one at a time across all instances. It drops
 * responses whose request id maps to no known API message id. It then sends either an error reply
 * or a progress reply built by ProcessResponse. On the final response, ProcessResponse adds the
 * importance-level counts from GetDriverCounts. Invoke then clears the scan's event data and sends
 * the final message for the Drivers operation.
 */
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.DriverUpdate;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.Plugin.UICore.Drivers.Handlers;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers.RunAll;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using Microsoft.Extensions.DependencyInjection;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.Drivers.Api
{
    [SupportedOSPlatform("windows")]
    public class DriverScanApi : BaseHandler
    {
        private readonly ILogger Logger = LogManager.GetLogger(typeof(DriverScanApi));
        private readonly IDriverEventProcessor DriverEventProcessor;
        private readonly IInitExtensionHelper InitExtensionHelper;
        private readonly IPluginResolver PluginResolver;
        /// <summary>
        /// The lock object is static, so it is shared by all instances: two handler objects still
        /// cannot process responses at the same time.
        /// </summary>
        private static object syncObject = new object();

        public DriverScanApi(IMessageRouterManager messageRouterManager, IDriverEventProcessor driverEventProcessor, IInitExtensionHelper initExtensionHelper, IPluginResolver pluginResolver) : base(messageRouterManager)
        {
            DriverEventProcessor = driverEventProcessor;
            InitExtensionHelper = initExtensionHelper;
            this.PluginResolver = pluginResolver;
        }

        /// <summary>
        /// Invoke the Driver scan
        /// </summary>
        public override void Invoke(MessageResponse message)
        {
            lock (syncObject)
            {
                try
                {
                    Logger.Debug("Got response from driverUpdate for Driver scan.");
                    var requestId = message.RequestDetails.FirstOrDefault()?.RequestId;
                    // The request id comes from the first request detail. An id that maps to the
                    // default EApiMessageId value is treated as already handled and skipped
                    // without any reply.
                    EApiMessageId apiMessageId = HandlerUtilities.GetApiMessageIdFromRequestId(requestId);
                    if (apiMessageId == default(EApiMessageId))
                    {
                        Logger.Info("Duplicate came skipping");
                        return;
                    }

                    //Instances
                    var response = UiPluginHelper.FormBaseModelReponseToUI(UIAgentCommandMapping.DriverScanStatusHandler);
                    // If ResponseData is not a DriverUpdateProgressResponse, this cast throws, and
                    // the outer catch only logs the error.
                    DriverUpdateProgressResponse scanResponse = (DriverUpdateProgressResponse)message.ResponseData;

                    //Add the Percentage into response
                    if (null != message.ErrorDetails)
                    {
                        // An error reply reports 100 of 100 together with Status false, so the UI
                        // shows progress as finished while marking the scan as failed.
                        response.MessageHeader.Status = false;
                        response.MessageHeader.Progress = new()
                        {
                            { EDriversDownload.PercentageCompleted.ToString(), 100 },
                             {EDriversDownload.TotalPercentage.ToString(), 100}
                        };
                        response.MessageHeader.ErrorDetails = message.ErrorDetails;
                        MessageRouter.SendMessageToExternalClient(response);
                        IRunAllScanHelper runAllScanHelper = UIServiceContainer.InitializeDependencies.GetService<IRunAllScanHelper>();
                        // Error code 3020 is recorded as "3027" only when the description is
                        // exactly "DOWNLOAD_ERROR". Code 3020 with any other description, and
                        // every other code, is recorded as is.
                        if (message.ErrorDetails.Code == 3020 && message.ErrorDetails.Description == "DOWNLOAD_ERROR")
                            runAllScanHelper.SetScanErrorCode(EOperationType.Drivers.ToString(), "3027");
                        else
                            runAllScanHelper.SetScanErrorCode(EOperationType.Drivers.ToString(), message.ErrorDetails.Code.ToString());
                    }
                    else
                    {
                        response = ProcessResponse(response, scanResponse);
                        MessageRouter.SendMessageToExternalClient(response);
                    }


                    // This check runs after the error reply or the progress reply has been sent,
                    // so the UI gets that reply before the final message.
                    if (scanResponse.IsFinalResponse)
                    {
                        //Clear event data
                        DriverEventProcessor.ClearAllData(message, EApiMessageId.ScanDrivers);
                        UiPluginHelper.SendFinalMessageToUI(MessageRouter, InitExtensionHelper, PluginResolver, EOperationType.Drivers, message.RequestDetails.FirstOrDefault().ScanSource, false);
                    }
                }
                catch (Exception ex)
                {
                    // Failures are only logged here; no reply is sent to the UI for them.
                    Logger.Error("Error occured in the invoke while loading drvier scan: " + ex.Message);
                }

            }
        }

        //Process the response
        private BaseModel ProcessResponse(BaseModel response, DriverUpdateProgressResponse scanResponse)
        {
            // When scanResponse is null, the response is returned exactly as it was formed, with
            // no progress entry.
            if (null != scanResponse)
            {
                if (scanResponse.IsFinalResponse)
                {
                    // Driver counts are added only to the final response; intermediate progress
                    // replies carry percentages only.
                    response = GetDriverCounts(scanResponse.DriverDetails, response);
                }
                Logger.Info($"Response came {scanResponse.PercentageCompleted}");
                //End result does not return progress value as 100 even if the scan is completed
                if (scanResponse.PercentageCompleted == 100 && !scanResponse.IsFinalResponse)
                {
                    // For example, a non-final response reporting 100 is sent as 99, so the UI
                    // reaches 100 only on the final or cancelled response.
                    scanResponse.PercentageCompleted = 99;
                }
                
             if(scanResponse.IsCancelled)
             {
                // A cancelled scan is reported as 100 whatever value it had, and this overrides
                // the cap to 99 set just above.
                scanResponse.PercentageCompleted =100;
             }
                // PercentageCompleted is sent as a string, while TotalPercentage is sent as the
                // integer 100.
                response.MessageHeader.Progress = new()
                {
                    { EDriversDownload.PercentageCompleted.ToString(), Convert.ToString(scanResponse.PercentageCompleted) },
                    {EDriversDownload.TotalPercentage.ToString(), 100}

                };

            }
            return response;
        }

        /// <summary>
        /// Importance levels are compared as exact strings against the enum names. A driver with
        /// any other level counts only toward the total. For example, 2 Urgent, 1 Recommended, 1
        /// Optional and 1 unknown give a total of 5 with counts of 1, 2 and 1. A null list still
        /// adds all four keys with zero.
        /// </summary>
        private BaseModel GetDriverCounts(List<DriverScanDetails> drivers, BaseModel baseModel)
        {
            Logger.Info("Getting count of drivers");
            int totalScan = 0, recommended = 0, urgent = 0, optional = 0;
            if (null != drivers)
            {
                Logger.Info($"total drivers is {drivers.Count}");
                //Total Scan Driver count
                totalScan = drivers.Count;

                //Recommended
                recommended = drivers.Count(x => x.DriverImportanceLevel == EDriverImportanceLevel.Recommended.ToString());

                //Urgent
                urgent = drivers.Count(x => x.DriverImportanceLevel == EDriverImportanceLevel.Urgent.ToString());

                //optional
                optional = drivers.Count(x => x.DriverImportanceLevel == EDriverImportanceLevel.Optional.ToString());
            }

            //Update in Bucket
            baseModel.MessageHeader.Message.Add(EDriversDownload.Recommended.ToString(), recommended);
            baseModel.MessageHeader.Message.Add(EDriversDownload.Urgent.ToString(), urgent);
            baseModel.MessageHeader.Message.Add(EDriversDownload.Optional.ToString(), optional);
            baseModel.MessageHeader.Message.Add(EDriversDownload.TotalScanDrivers.ToString(), totalScan);
            return baseModel;
        }
    }
}
