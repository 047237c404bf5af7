/*
 * Relays the migration report from the agent to the UI. Invoke builds a response model for the
 * migration report command. When the payload is a MigrationReportResponseData, it copies that
 * payload's fields into the message dictionary, each under the name of its enum key. It then sends
 * the model through the router. On any exception it logs the message and sends the data migration
 * error model instead.
 */
using Torritix.DordeTor.Client.DomainModel.DataMigration;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using System;
using Torritix.DordeTor.Client.DomainModel;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.CDM.Apis
{
    [SupportedOSPlatform("windows")]
    public class MigrationReportResponseApi : BaseHandler
    {
        private readonly ILogger Logger = LogManager.GetLogger(typeof(MigrationReportResponseApi));
        public MigrationReportResponseApi(IMessageRouterManager messageRouter) : base(messageRouter)
        {
        }

        public override void Invoke(MessageResponse message)
        {
            try
            {
                BaseModel baseModel = UiPluginHelper.FormBaseModelReponseToUI(new CommandMapping
                {
                    Command = UIAgentCommandMapping.MigrationReportResponse.Command,
                    MessageID = UIAgentCommandMapping.MigrationReportResponse.MessageID,
                });
                MigrationReportResponseData response = message.ResponseData as MigrationReportResponseData;
                // A missing or differently typed payload still produces a report response,
                // carrying only what FormBaseModelReponseToUI put in.
                if (response != null)
                {
                    // The indexer assignments replace any value already stored under the same key
                    // instead of failing on it.
                    baseModel.MessageHeader.Message[ECdmRequestMessage.MigrationFrom.ToString()] = response.MigratedFrom;
                    baseModel.MessageHeader.Message[ECdmRequestMessage.RebootRequired.ToString()] = response.RebootRequired;
                    baseModel.MessageHeader.Message[ECdmRequestMessage.ReasonForRebootKey.ToString()] = response.ReasonForRebootKey;
                    baseModel.MessageHeader.Message[ECdmRequestMessage.ReasonForRebootValue.ToString()] = response.ReasonForRebootValue;
                    baseModel.MessageHeader.Message[ECdmRequestMessage.TimeElapsed.ToString()] = response.TimeElapsed;
                    baseModel.MessageHeader.Message[ECdmMigrationDetails.UserSettings.ToString()] = response.UserSettings;
                    baseModel.MessageHeader.Message[ECdmRequestMessage.CommonFolder.ToString()] = response.CommonFolder;
                    baseModel.MessageHeader.Message[ECdmRequestMessage.MigrationOccuredDate.ToString()] = response.MigrationOccuredDate;
                    baseModel.MessageHeader.Message[ECdmRequestMessage.MigrationOccuredTime.ToString()] = response.MigrationOccuredTime;
                    baseModel.MessageHeader.Message[ECdmMigrationDetails.DriveSpaceDetails.ToString()] = response.DriveSpaceInfo;
                    // This line uses Add, not the indexer. With a standard dictionary, an existing
                    // MigrationReport key would throw, and the catch would send the error model in
                    // place of the report.
                    baseModel.MessageHeader.Message.Add(ECdmRequestMessage.MigrationReport.ToString(), response.MigrationReport);
                }
                MessageRouter.SendMessageToExternalClient(baseModel);
            }
            catch (Exception e)
            {
                Logger.Error("Error occurred while sending Migration Report Response to UI : " + e.Message);
                // The error model replaces the partly filled report, so the UI gets a generic data
                // migration error rather than incomplete report fields.
                BaseModel baseModel = UiPluginHelper.HandleDataMigrationExceptionFormUI();
                MessageRouter.SendMessageToExternalClient(baseModel);
            }
        }
    }
}
