/*
 * Rebuilds the OS recovery progress view for the UI. After acknowledging, Invoke continues only
 * when the request carries an OSRecoveryViewProgress key. CreateAndSendUIInitMessage then builds
 * an OsRecoveryInitResponse, either in the not-started state or from the static stage, file size
 * and version held in OsRecoveryUtilities, which the install handler updates.
 * CreateAndSendUIInitCompletedMessage fills in the completed fields. An unknown stage falls back
 * to the persisted setup status, so a finished install still shows as completed.
 */
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.Plugin.UICore.DataStore;
using System;
using System.Runtime.Versioning;
using Logger = Torritix.DordeTor.Client.Logger;

namespace Torritix.DordeTor.Client.Plugin.UICore.OsRecovery
{
    /// <summary>
    /// Handler for OS Recovery UI
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class OsRecoveryUIInitHandler : MessageRouter.Handler.BaseHandler
    {
        #region Members

        /// <summary>
        /// Typed as the install processor; here it is used only to report an unhandled install
        /// error when the stage is unknown.
        /// </summary>
        private readonly IOsRecoveryInstallProcessor OsRecoveryProcessor;
        /// <summary>
        /// Read for the persisted OsRecoverySetUpStatus when the shared stage is not a known one.
        /// </summary>
        private readonly IUIDataAccess DataAccess;

        private readonly Logger.ILogger Logger = Torritix.DordeTor.Client.Logger.LogManager.GetLogger(
          typeof(OsRecoveryUIInitHandler), null);

        #endregion

        #region Constructors

        public OsRecoveryUIInitHandler(IMessageRouterManager messageRouterManager, IOsRecoveryInstallProcessor osRecoveryProcessor,
            IUIDataAccess dataAccess)
            : base(messageRouterManager)
        {
            OsRecoveryProcessor = osRecoveryProcessor;
            DataAccess = dataAccess;
        }

        #endregion

        /// <summary>
        /// Invoke base handler
        /// </summary>
        /// <param name="message"></param>
        public override void Invoke(BaseModel message)
        {
            Logger.Info($"Request message received at Plugin.UICore for  MessageID-{message.MessageHeader.MessageID} and Command-{message.MessageHeader.Command}");

            base.SendAckMessageToExternalClient(message);

            // A null message or a missing OSRecoveryViewProgress key ends with only the ack sent
            // and a log line.
            if (message.MessageHeader.Message != null)
            {
                if (message.MessageHeader.Message.ContainsKey(EOsRecoveryMessage.OSRecoveryViewProgress.ToString()))
                {
                    Logger.Info($"Key found for view progress in UIInit handler");
                    CreateAndSendUIInitMessage(message);
                    return;
                }
            }
            Logger.Info($"Key not found for view progress in UIInit handler");
        }

        /// <summary>
        /// Method to Create And Send Ui Init Message
        /// </summary>
        /// <param name="request"></param>
        private void CreateAndSendUIInitMessage(BaseModel request)
        {
            BaseModel responseToUI = OsRecoveryUtilities.FormBasicOsRecoveryInitResponse(UIPluginCommandTable.OsRecoveryInitResponse.Command);
            // The response starts with OperationCompleted as the lowercase string "false"; only
            // the completed path changes it to "true".
            responseToUI.MessageHeader.Message[EOsRecoveryMessage.OperationCompleted.ToString()] = false.ToString().ToLower();

            // Compares the flag's string form with "False", ignoring case. So "false" or "FALSE"
            // resets the view to the start state, while "true" or any other text shows the current
            // progress.
            if (request.MessageHeader.Message[EOsRecoveryMessage.OSRecoveryViewProgress.ToString()].ToString().Equals(false.ToString(), StringComparison.CurrentCultureIgnoreCase))
            {
                // Clearing the shared size and version also affects later progress responses,
                // because they read the same static fields.
                OsRecoveryUtilities.OSRecoveryFileSize = OsRecoveryUtilities.OSRecoveryFileVersion = string.Empty;
                responseToUI.MessageHeader.Message[EOsRecoveryMessage.Driver.ToString()] = OsRecoveryUtilities.FormDriverDetails(OsRecoveryUtilities.OSRecoveryFileSize, OsRecoveryUtilities.OSRecoveryFileVersion, EDriverStatus.Eligible);
                responseToUI.MessageHeader.Message[EOsRecoveryMessage.HeaderDetails.ToString()] = OsRecoveryUtilities.FormHeaderDetails(OsRecoveryUtilities.HeaderDetailsList[EOsRecoveryStage.Start]);
                responseToUI.MessageHeader.Message[EOsRecoveryMessage.OperationStage.ToString()] = "Start";
                responseToUI.MessageHeader.Message[EOsRecoveryMessage.OperationStatus.ToString()] = "NotInitiated";
            }
            else
            {
                // The Downloading driver status and Inprogress status are defaults for every
                // in-progress stage. The Installing and Completed paths overwrite the driver
                // status below.
                responseToUI.MessageHeader.Message[EOsRecoveryMessage.Driver.ToString()] = OsRecoveryUtilities.FormDriverDetails(OsRecoveryUtilities.OSRecoveryFileSize, OsRecoveryUtilities.OSRecoveryFileVersion, EDriverStatus.Downloading);
                responseToUI.MessageHeader.Message[EOsRecoveryMessage.OperationStatus.ToString()] = "Inprogress";
                responseToUI.MessageHeader.Message[EOsRecoveryMessage.HeaderDetails.ToString()] = OsRecoveryUtilities.FormHeaderDetails(OsRecoveryUtilities.HeaderDetailsList[OsRecoveryUtilities.OsRecoveryStage]); 
                 
                // Each known stage sets OperationStage to its own name and an InstallProgress
                // tuple. The tuple's fifth item is the current stage number and its sixth is the
                // Installing stage number, both as strings.
                switch(OsRecoveryUtilities.OsRecoveryStage)
                {
                    case EOsRecoveryStage.Partitioning:
                        responseToUI.MessageHeader.Message[EOsRecoveryMessage.OperationStage.ToString()] = "Partitioning";
                        // Only partitioning reports a live value: a PartitionProgress of 40, for
                        // example, gives (40, 100, "", "", partitioning number, installing
                        // number).
                        responseToUI.MessageHeader.Message[EOsRecoveryMessage.InstallProgress.ToString()] = (OsRecoveryUtilities.PartitionProgress, 100, string.Empty, string.Empty, ((int)EOsRecoveryStage.Partitioning).ToString(), ((int)EOsRecoveryStage.Installing).ToString());
                        break;
                    case EOsRecoveryStage.Scanning:
                        responseToUI.MessageHeader.Message[EOsRecoveryMessage.OperationStage.ToString()] = "Scanning";
                        // Scanning and downloading report 0 out of 100, because no progress value
                        // for these stages is kept here.
                        responseToUI.MessageHeader.Message[EOsRecoveryMessage.InstallProgress.ToString()] = (0, 100, string.Empty, string.Empty, ((int)EOsRecoveryStage.Scanning).ToString(), ((int)EOsRecoveryStage.Installing).ToString());
                        break;
                    case EOsRecoveryStage.Downloading:
                        responseToUI.MessageHeader.Message[EOsRecoveryMessage.OperationStage.ToString()] = "Downloading";
                        responseToUI.MessageHeader.Message[EOsRecoveryMessage.InstallProgress.ToString()] = (0, 100, string.Empty, string.Empty, ((int)EOsRecoveryStage.Downloading).ToString(), ((int)EOsRecoveryStage.Installing).ToString());
                        break;
                    case EOsRecoveryStage.Installing:
                        responseToUI.MessageHeader.Message[EOsRecoveryMessage.OperationStage.ToString()] = "Installing";
                        responseToUI.MessageHeader.Message[EOsRecoveryMessage.InstallProgress.ToString()] = (0, 100, string.Empty, string.Empty, ((int)EOsRecoveryStage.Installing).ToString(), ((int)EOsRecoveryStage.Installing).ToString());
                        // Installing also replaces the Downloading driver status set before the
                        // switch.
                        responseToUI.MessageHeader.Message[EOsRecoveryMessage.Driver.ToString()] = OsRecoveryUtilities.FormDriverDetails(OsRecoveryUtilities.OSRecoveryFileSize, OsRecoveryUtilities.OSRecoveryFileVersion, EDriverStatus.Installing);
                        break;
                    case EOsRecoveryStage.Completed:
                        // Fills in the completed fields only; the message is sent after the
                        // switch, as for the other stages.
                        CreateAndSendUIInitCompletedMessage(responseToUI);
                        break;
                    // Reached for any stage not listed above; the header for that stage was
                    // already looked up before the switch.
                    default:
                        //Handle Edge case, if failed or unknown state the UI should be updated appropriately
                        string status = DataAccess.GetAppSettingValue(EUiAppsetting.OsRecoverySetUpStatus.ToString());
                        if (status != null)
                        {
                            // This is an exact, case-sensitive match on the persisted status. A
                            // null status, or any other value, falls through to the failed path.
                            if (status.Equals(EOsRecoverySetupReq.InstallationSuccess.ToString()))
                            {
                                //Reinstall happened, update the success status
                                CreateAndSendUIInitCompletedMessage(responseToUI);
                                break;
                            }
                        }
                        //If can reach till here
                        responseToUI.MessageHeader.Message[EOsRecoveryMessage.OperationStatus.ToString()] = "Failed";
                        responseToUI.MessageHeader.Message[EOsRecoveryMessage.OperationStage.ToString()] = "Failed";
                        OsRecoveryProcessor.InstallStatusMessageToUI(EOsRecoveryInstallError.Unhandled, "EOsRecoveryStage.Failed");
                        return;
                }

            }
            // Reached by the start path, by every known stage and by the persisted-success case;
            // the unknown-failure path has already returned.
            MessageRouter.SendMessageToExternalClient(responseToUI);
        }

        /// <summary>
        /// Create Os Recovery UI Init Completed Message
        /// </summary>
        /// <param name="responseToUI"></param>
        private static void CreateAndSendUIInitCompletedMessage(BaseModel responseToUI)
        {
            // Only sets the completed header, stage, driver status, operation status and
            // OperationCompleted "true" on the given response; the caller sends it.
            responseToUI.MessageHeader.Message[EOsRecoveryMessage.HeaderDetails.ToString()] = OsRecoveryUtilities.FormHeaderDetails(OsRecoveryUtilities.HeaderDetailsList[EOsRecoveryStage.Completed]); 
            responseToUI.MessageHeader.Message[EOsRecoveryMessage.OperationStage.ToString()] = "Completed";
            responseToUI.MessageHeader.Message[EOsRecoveryMessage.Driver.ToString()] = OsRecoveryUtilities.FormDriverDetails(OsRecoveryUtilities.OSRecoveryFileSize, OsRecoveryUtilities.OSRecoveryFileVersion, EDriverStatus.InstallationCompleted);
            responseToUI.MessageHeader.Message[EOsRecoveryMessage.OperationStatus.ToString()] = "Completed";
            responseToUI.MessageHeader.Message[EOsRecoveryMessage.OperationCompleted.ToString()] = true.ToString().ToLower();
        }
    }
}
