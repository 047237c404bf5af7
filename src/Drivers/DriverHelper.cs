/*
 * Builds outgoing BaseModel responses for driver features and holds the IsCancelledClicked flag
 * that other driver classes share. ConstructInstallExceptionResponse reads the driver list from
 * the central data store through the driver processor, turns it into per-driver progress entries,
 * and fills an existing response with an install stage chosen from the error.
 * FormBaseModelErrorReponseToUI creates a fresh response envelope for a command. The message
 * router is kept in a settable property, while the processor and resolver are read-only fields.
 */
using System;
using System.Collections.Generic;
using Torritix.DordeTor.Client;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.DriverUpdate;
using Torritix.DordeTor.Client.DriverProcessor;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.SystemInformation.RDP;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.Drivers
{
    [SupportedOSPlatform("windows")]
    public class DriverHelper : IDriverHelper
    {
        private readonly IDriverProcessor _driverProcessor;
        private readonly IPluginResolver _pluginResolver;
        public IMessageRouterManager MessageRouter { get; set; }
        /// <summary>
        /// Set true by DriversDownloadCancelHandler when the user cancels and reset to false by
        /// DriverEventProcessor.ClearAllData.
        /// </summary>
        public bool IsCancelledClicked { get; set; }

        /// Constructor of the DriverHelper
        public DriverHelper(IMessageRouterManager messageRouterManager,
            IInitExtensionHelper initExtensionHelper,
            IDriverProcessor driverProcessor,
            IPluginResolver pluginResolver)
        {
            MessageRouter = messageRouterManager;
            _driverProcessor = driverProcessor;
            _pluginResolver = pluginResolver;
        }

        /// <summary>
        /// Constructs the install exception response for drivers.
        /// </summary>
        /// <param name="response">The response.</param>       
        /// <param name="errorDetails">The error details.</param>
        /// <returns></returns>
        public BaseModel ConstructInstallExceptionResponse(BaseModel response, ErrorDetails errorDetails)
        {
            // The data store is resolved on each call; the resulting progress list goes both
            // inside the CompletedData object and into the separate PerDriverData entry.
            List<DriverScanDetails> drivers = _driverProcessor.GetDriverDetailsList(GetCentralDataStore());
            List<FileProgress> AllDriversProgress = _driverProcessor.GetFileProgresses(drivers);

            // UpdatesFound is set true on every path, including the early no-internet return; the
            // Message dictionary must already exist on the response passed in.
            response.MessageHeader.Message[Convert.ToString(EDriversDownload.UpdatesFound)] = true;
            // Prepare the install progress object with the current install status details.
            DriverInstallInfo driversProgress = new()
            {
                ProgressItemName = "",
                CurrentItemNumber = 0,
                BytesDownloaded = 0,
                OverallErrorStatus = true,
                CurrentStage = EDriverInstallationStatus.Completed,
                TotalItemNumber = 0,
                TotalBytesToDownload = 0,
                AllDriversProgress = AllDriversProgress
            };

            // A zero code whose description mentions a fixed remote-host communication failure is
            // reported as no internet: the error details are replaced, status becomes false, and
            // no progress data is attached. Description must be non-null whenever Code is zero,
            // since Contains is called on it.
            if (errorDetails.Code == 0 && errorDetails.Description.Contains("Communication with the remote host downloads.torritix.com"))
            {
                response.MessageHeader.ErrorDetails = new ErrorDetails
                {
                    ErrorNumber = EDriverUpdateErrorCode.DRV_ERR_DownloadInternetNotAvailable.ToString(),
                    Description = "Internet Not Available",
                    Code = (int)EDriverUpdateErrorCode.DRV_ERR_DownloadInternetNotAvailable
                };

                response.MessageHeader.Status = false;
                return response;
            }
            else if (Enum.TryParse(errorDetails.ErrorNumber, out EDriverUpdateErrorCode errorCode))
            {
                switch (errorCode)
                {
                    // Both cancel codes set the stage to Cancelled and status to true, so a user
                    // cancel is reported as a successful response; the other codes leave status as
                    // it came in.
                    case EDriverUpdateErrorCode.DRV_ERR_InstallHasBeenCanceled:
                    case EDriverUpdateErrorCode.DRV_ERR_BulkInstallHasBeenCanceled:
                        driversProgress.CurrentStage = EDriverInstallationStatus.Cancelled;
                        response.MessageHeader.Status = true;
                        break;
                    case EDriverUpdateErrorCode.DRV_ERR_PlatformNotSupported:
                        driversProgress.CurrentStage = EDriverInstallationStatus.PlatformNotSupported;
                        break;
                    default:
                        driversProgress.CurrentStage = EDriverInstallationStatus.UnknownError;
                        break;
                }
            }
            else
            {
                driversProgress.CurrentStage = EDriverInstallationStatus.UnknownError;
            }

            // On these paths the caller's error details are kept as given, and the stage and
            // per-driver progress are attached.
            response.MessageHeader.ErrorDetails = errorDetails;
            response.MessageHeader.Message[Convert.ToString(EDriversDownload.CompletedData)] = driversProgress;
            response.MessageHeader.Message[Convert.ToString(EDriversDownload.PerDriverData)] = AllDriversProgress;
            return response;
        }

        /// <summary>
        /// Builds a new envelope from the mapping's message id and command, marked as sent by the
        /// browser plugin, with empty Progress and Message dictionaries ready for callers to fill.
        /// </summary>
        public BaseModel FormBaseModelErrorReponseToUI(CommandMapping commandMapping, EClientSource source = EClientSource.UI)
        {
            // Status starts true and no error details are set, so callers must add them. Target is
            // the client passed in, the UI unless another is given.
            var baseModelMessage = new BaseModel()
            {
                MetaData = new MetaData()
                {
                    AckRequired = false,
                    MessageType = EMessageType.Response,
                    Target = source,
                    Source = EClientSource.BrowserPlugin,
                    Version = "1.0.0"
                },
                MessageHeader = new MessageHeader()
                {
                    MessageID = commandMapping.MessageID,
                    Command = commandMapping.Command,
                    Status = true,
                    Progress = new Dictionary<string, object>(),
                    Message = new Dictionary<string, object>()
                }
            };
            return baseModelMessage;
        }
        ///Gets the central data store plugin
        private ICentralDataStore GetCentralDataStore()
        {
            // Resolved on each call; the as-cast gives null when the resolved plugin is not an
            // ICentralDataStore.
            return _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
        }
    }
}
