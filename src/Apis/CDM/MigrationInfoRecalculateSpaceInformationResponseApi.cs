/*
 * Relays recalculated drive-mapping and drive-space figures to the UI. Invoke acts only when the
 * response carries data. It casts the data to the recalculation payload and copies its two fields
 * plus the current progress under the recalculate-response command mapping. Failures are logged
 * and answered with the shared data-migration exception response.
 */
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using System;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.Apis.CDM
{
    /// <summary>
    /// Class that entertains UI request for Drive Mapping And Target Selection Space.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class MigrationInfoRecalculateSpaceInformationResponseApi : BaseHandler
    {
        /// <summary>
        /// Logger Reference
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(MigrationInfoRecalculateSpaceInformationResponseApi));

        /// <summary>
        /// Parameterized constructor to connect objects of a class with message router.
        /// </summary>/// <param name="messageRouterManager">Message router manager reference</param>
        public MigrationInfoRecalculateSpaceInformationResponseApi(IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {
        }

        /// <summary>
        /// Method to handle the DriveMappingAndTargetSelection data response response.
        /// </summary>
        /// <param name="message">UI Response message.</param>
        public override void Invoke(MessageResponse message)
        {
            try
            {
                BaseModel response = null;
                // When ResponseData is null, nothing is sent and nothing is logged. The
                // migration-details handler behaves differently and turns a null payload into a
                // progress message.
                if (message.ResponseData != null)
                {
                    response = UiPluginHelper.FormBaseModelReponseToUI(new CommandMapping()
                    {
                        MessageID = UIAgentCommandMapping.MigrationInfoRecalculateSpaceInformationResponse.MessageID,
                        Command = UIAgentCommandMapping.MigrationInfoRecalculateSpaceInformationResponse.Command
                    });

                    // A payload of another type makes the as-cast yield null. The following Add
                    // then throws, and the catch sends the exception response.
                    RecalculateSpaceInfoData recalculateData = message.ResponseData as RecalculateSpaceInfoData;
                    response.MessageHeader.Message.Add(ECdmMigrationDetails.DriveMappings.ToString(), recalculateData.DriveMappings);
                    response.MessageHeader.Message.Add(ECdmMigrationDetails.DriveSpaceInfo.ToString(), recalculateData.DriveSpaceInfo);
                    // Only CurrValue is set here, with no MaxValue alongside it. For example, a
                    // Progress of 70 reaches the UI as CurrValue 70.
                    response.MessageHeader.Progress.Add("CurrValue", message.Progress);

                    Logger.Info("Sucessfully send MigrationInfo RecalculateSpaceInfo message to UI");
                    MessageRouter.SendMessageToExternalClient(response);
                }
            }
            catch (Exception exception)
            {
                // The log keeps only the exception message. The UI receives the generic exception
                // model, and none of the drive-mapping data.
                Logger.Error("Failed to send Migrationinfo RecalculateSpaceInfo response to UI " + exception.Message);
                BaseModel createExceptionResponseForCDM = UiPluginHelper.HandleDataMigrationExceptionFormUI();
                MessageRouter.SendMessageToExternalClient(createExceptionResponseForCDM);
            }
        }
    }
}
