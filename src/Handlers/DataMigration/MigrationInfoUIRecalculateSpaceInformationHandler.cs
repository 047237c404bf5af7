/*
 * Handles a UI request to recompute migration space figures. If the message asks for an
 * acknowledgement, it sends one first. It then reads four JSON payloads and one boolean flag from
 * the message header, registers a new request id as a job, and passes everything to the data
 * migration plugin found through the plugin resolver. The plugin call is not awaited. Any
 * exception raised before or during that call is logged and answered with a generic data migration
 * error message to the external client.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.MigrationReportSummary;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.DataMigration
{
    /// <summary>
    /// This handler used to Send RecalculateSpaceData request to UI agent
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class MigrationInfoUIRecalculateSpaceInformationHandler : BaseHandler
    {
        #region Private

        /// <summary>
        ///  Instance of ILogger
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(MigrationInfoUIRecalculateSpaceInformationHandler));
        /// <summary>
        /// PluginResolver
        /// </summary>
        private readonly IPluginResolver PluginResolver;
        #endregion
        #region Constructor

        /// <summary>
        /// This constructor used to initializes MigrationInfoUIRecalculateSpaceInformationHandler class instance
        /// </summary>
        /// <param name="messageRouterManager">an object of IMessageRouterManager to access all the message router utilities</param>
        /// <param name="pluginResolver">an object of the IPluginResolver to handle all plugin registration and interractions</param>
        public MigrationInfoUIRecalculateSpaceInformationHandler(IMessageRouterManager messageRouterManager, IPluginResolver pluginResolver) : base(messageRouterManager)
        {
            // Kept for the handler's lifetime and used on every Invoke to look up the data
            // migration plugin.
            PluginResolver = pluginResolver;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Invoke method is used to send the RecalCulateSpaceRequest to UIAgent and ClientShell.
        /// </summary>
        /// <param name="message">Message containing the recalculate space request details from UI</param>
        public override void Invoke(BaseModel message)
        {
            try
            {
                // The acknowledgement goes out before any parsing. A client that asked for one
                // therefore receives it even when a later step throws and the error message
                // follows.
                if (message.MetaData.AckRequired)
                {
                    SendAckMessageToExternalClient(message);
                    Logger.Info($"Acknowledge send for Message: {message.MessageHeader.MessageID} and Command: {message.MessageHeader.Command}");
                }

                // Each entry is found by the enum member's name, and its ToString() text is parsed
                // as JSON. With System.Text.Json, the text "null" yields a null list rather than
                // an exception.
                List<SelectedCommonFiles>? selectedCommonFiles = JsonSerializer.Deserialize<List<SelectedCommonFiles>>(message.MessageHeader.Message[ECdmMigrationDetails.SelectedCommonFiles.ToString()].ToString());

                List<DeselectedCommonFiles>? unCheckedFolders = JsonSerializer.Deserialize<List<DeselectedCommonFiles>>(message.MessageHeader.Message[ECdmMigrationDetails.UnCheckedFolders.ToString()].ToString());

                List<DriveMapping>? driveMappings = JsonSerializer.Deserialize<List<DriveMapping>>(message.MessageHeader.Message[ECdmMigrationDetails.DriveMappings.ToString()].ToString());

                // DriveSpaceInfo is parsed the same way as the lists; text that is not valid JSON
                // for it throws JsonException, which ends in the catch block.
                DriveSpaceInfo destinationDriveSpaceInfo = JsonSerializer.Deserialize<DriveSpaceInfo>(message.MessageHeader.Message[ECdmMigrationDetails.DestinationDriveSpaceInfo.ToString()].ToString());

                // Convert.ToBoolean accepts only "true" or "false" after trimming, so "True"
                // becomes "true" and then true. Any other text throws FormatException and goes to
                // the catch block.
                bool destinationDriveSpaceInfoRequest = Convert.ToBoolean(message.MessageHeader.Message[ECdmRequestMessage.IsDestinationDriveSpaceInfoRequest.ToString()].ToString().ToLowerInvariant());

                // A fresh GUID is made on every call, so two recalculation requests never share an
                // id.
                string requestId = Guid.NewGuid().ToString();

                // The job is recorded under this id before the request is sent to the plugin.
                HandlerUtilities.AddJobDetails(requestId, EApiMessageId.UPDATED_RECALCULATE_SPACE);

                RequestDetails requestDetails = new RequestDetails { RequestId = requestId, ScanSource = EScanSource.LocalUI };

                // The as cast gives null if the resolved object is not an IDataMigration. The next
                // line would then throw, and the catch block reports it.
                var iDataMigration = (PluginResolver.GetExternalPlugin(UIPlugin.UIAgent, typeof(IDataMigration), EServiceType.Client)) as IDataMigration;
                // The returned task is discarded, so a fault raised after the method's first
                // asynchronous step is never seen by this handler.
                _ = iDataMigration.SendRecalculateSpaceInfoMessageAsync(requestDetails, destinationDriveSpaceInfoRequest, selectedCommonFiles, unCheckedFolders, driveMappings, destinationDriveSpaceInfo);
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, not the stack trace.
                Logger.Error($"Exception Occurred while sending Migration Recalculate Space info to DataMigration Plugin -{ex.Message}");

                // The error model is built without any detail from the exception and replaces any
                // reply for this request.
                BaseModel baseModel = UiPluginHelper.HandleDataMigrationExceptionFormUI();
                MessageRouter.SendMessageToExternalClient(baseModel);
            }
        }
        #endregion
    }
}
