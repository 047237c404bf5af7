/*
 * Handles the UI's driver cancel command: it acknowledges the request if asked, marks the shared
 * IDriverHelper as cancelled, asks the driver manager to cancel the job in progress, and replies
 * with a cancel-status response carrying header details for the UI. The cancel flag is set before
 * the cancel call, and DriverEventProcessor.ClearAllData later resets it. Any exception along the
 * way is logged and answered with a driver-scan-status error model instead.
 */
using Torritix.DordeTor.Client;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.DriverUpdate;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.Drivers.Handlers
{
    [SupportedOSPlatform("windows")]
    public class DriversDownloadCancelHandler : BaseHandler
    {
        private readonly ILogger Logger = LogManager.GetLogger(typeof(DriversDownloadCancelHandler));
        private readonly IPluginResolver PluginResolver;
        private readonly IDriverHelper DriverHelper;
        /// <summary>
        /// Kept besides the inherited router; only the catch path sends through this field, while
        /// the normal path uses the base class MessageRouter.
        /// </summary>
        private readonly IMessageRouterManager MessageRouterManager;
        public DriversDownloadCancelHandler(
            IPluginResolver pluginResolver,
            IDriverHelper driverHelper,
            IMessageRouterManager messageRouterManager
        ) : base(messageRouterManager)
        {
            PluginResolver = pluginResolver;
            DriverHelper = driverHelper;
            MessageRouterManager = messageRouterManager;
        }

        /// <summary>
        /// Invokes the DriversDownloadCancelHandler based on the cancel command from the UI.
        /// Sends the cancel request to the driver manager.
        /// Sends the cancel status response back to the UI.
        /// </summary>
        /// <param name="message"></param>
        public override void Invoke(BaseModel message)
        {
            try
            {
                Logger.Info("Request came for cancel installation.");
                // Check and confirm that the ACK response is needed - if yes send an ACK response back 
                if (message.MetaData.AckRequired)
                {
                    Logger.Info($"Request message received at Plugin.UICore for MessageID-{message.MessageHeader.MessageID} and Command-{message.MessageHeader.Command}");
                    // Create a default ACK message
                    BaseModel ackMessage = BaseHandler.GetDefaultResponse(message);

                    // Fire the message with SEND STATUS request.
                    MessageRouter.SendMessageToExternalClient(ackMessage);
                }
                DriverHelper.IsCancelledClicked = true;
                // The cancel request carries the message id of the job in progress as its request
                // id, is always tagged OnDemand, and passes the application's session id.
                var driverManager = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IDriverManager)) as IDriverManager;
                driverManager.CancelAsync(new RequestDetails()
                {
                    RequestId = HandlerUtilities.GetMessageIdFromJobDetailsInProgress().ToString(),
                    ScanSource = EScanSource.OnDemand
                }, Utilities.ApplicationConstants.SessionId);
                Logger.Info("Cancel request sent to Driver plugin.");
                
                // The reply swaps the request's source and target, keeps its version, asks for an
                // acknowledgement, and uses the cancel-status command instead of the incoming one.
                BaseModel responseBaseModel = new()
                {
                    MetaData = new MetaData()
                    {
                        AckRequired = true,
                        Source = message.MetaData.Target,
                        Target = message.MetaData.Source,
                        Version = message.MetaData.Version,
                        MessageType = EMessageType.Response
                    },
                    MessageHeader = new MessageHeader()
                    {
                        Status = true,
                        MessageID = UIPluginCommandTable.DriversDownloadCancelStatusHandler.MessageID,
                        Command = UIPluginCommandTable.DriversDownloadCancelStatusHandler.Command,
                        Message = new Dictionary<string, object>(),
                        Progress = new Dictionary<string, object>()
                    }
                };
                // Header details go to the UI as they are: both buttons enabled with Install and
                // Back labels, one header key set, and the other header texts empty.
                DriverHeaderDetails DownloadTitleDetails = new()
                {
                    DriverPrimaryButtonLabel = "Install",
                    DriverSecondaryButtonLabel = "Back",
                    DriverPrimaryButtonState = true,
                    DriverSecondaryButtonState = true,
                    DriverHeader1 = "H1_1011",
                    DriverSubHeader1 = String.Empty,
                    DriverHeader2 = String.Empty,
                    DriverHeader3 = String.Empty,
                    DriverHeader4 = String.Empty

                };
                responseBaseModel.MessageHeader.Message[EDriversDownload.BrandingDetails.ToString()] = DownloadTitleDetails;

                //send cancel response to the UI
                MessageRouter.SendMessageToExternalClient(responseBaseModel);
                // The logged ids are those of the incoming request, not those of the cancel-status
                // reply.
                Logger.Info($"Response sent to UI for MessageID-{message.MessageHeader.MessageID} and Command-{message.MessageHeader.Command}");

            }
            catch (Exception ex)
            {
                Logger.Error($"Error occurred while processing  message from source:{message.MetaData.Source} {Environment.NewLine} Details:{ex.Message}");
                // The error reply reuses the install error code with this handler's own
                // description, and it is sent even if the ack or the cancel call already went out
                // before the failure.
                BaseModel baseModelError = UiPluginHelper.FormBaseModelReponseToUI(UIAgentCommandMapping.DriverScanStatusHandler);
                baseModelError.MessageHeader.ErrorDetails = new ErrorDetails() { ErrorNumber = EDriverUpdateErrorCode.DRV_ERR_ExpInstallChängenotFound.ToString(), Description = "Invalid Operation in Driver Download Cancel Handler", Code = (int)EDriverUpdateErrorCode.DRV_ERR_ExpInstallChängenotFound };
                MessageRouterManager.SendMessageToExternalClient(baseModelError);

            }

        }
    }
}
