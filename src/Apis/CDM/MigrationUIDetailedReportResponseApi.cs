/*
 * Sends the detailed migration report to the UI. Invoke always builds the detailed-report mapping
 * and copies the report, migration id, summary data, user accounts, user settings and folder tree
 * from the payload. It then logs and sends the result. Unlike the sibling handlers, it does not
 * test ResponseData for null first. A missing or mismatched payload therefore surfaces as an
 * exception, and the catch sends the shared data-migration exception response.
 */
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.DataMigration;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.Apis.CDM
{
    /// <summary> 
    /// Class that entertains UI request for Generate Detailed Report details.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class MigrationUIDetailedReportResponseApi : BaseHandler
    {
        /// <summary>
        /// Logger Reference
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(MigrationUIDetailedReportResponseApi));

        /// <summary>
        /// Parameterized constructor to connect objects of a class with message router.
        /// </summary>/// <param name="messageRouterManager">Message router manager reference</param>
        public MigrationUIDetailedReportResponseApi(IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {
        }

        /// <summary>
        /// Method to handle the Detailed Report response.
        /// </summary>
        /// <param name="message">UI Response message.</param> 
        public override void Invoke(MessageResponse message)
        {
            try
            {
                BaseModel response = null;

                response = UiPluginHelper.FormBaseModelReponseToUI(new CommandMapping()
                {
                    MessageID = UIAgentCommandMapping.MigrationDetailedReport.MessageID,
                    Command = UIAgentCommandMapping.MigrationDetailedReport.Command
                });

                // If ResponseData is null or not a MigrationDetailedReportResponseData,
                // detailedData is null. The first Add below then throws NullReferenceException,
                // ending in the catch.
                MigrationDetailedReportResponseData detailedData = message.ResponseData as MigrationDetailedReportResponseData;
                response.MessageHeader.Message.Add(ECdmRequestMessage.MigrationDetailedReport.ToString(), detailedData.MigrationReport);
                response.MessageHeader.Message.Add(ECdmRequestMessage.migrationId.ToString(), detailedData.MigrationId);
                // The explicit cast requires SumamryData to hold a Dictionary<string, object> at
                // run time; a null value passes through. Any other type throws
                // InvalidCastException, and the whole report is replaced by the exception
                // response.
                response.MessageHeader.Message.Add(ECdmRequestMessage.SummaryData.ToString(), (Dictionary<string, object>)detailedData.SumamryData);
                response.MessageHeader.Message.Add(ECdmMigrationDetails.UserAccounts.ToString(), detailedData.UserAccounts);
                response.MessageHeader.Message.Add(ECdmMigrationDetails.UserSettings.ToString(), detailedData.UserSettings);
                // The folder tree is keyed by the name of ECdmMigrationDetails.FolderTreeDetails,
                // so the UI reads it under that member's name.
                response.MessageHeader.Message.Add(ECdmMigrationDetails.FolderTreeDetails.ToString(), detailedData.FolderTreeDetailsCoreToUI);

                Logger.Info("Successfully sent DetailedReportResponse to UI");
                MessageRouter.SendMessageToExternalClient(response);
            }
            catch (Exception ex)
            {
                // Any failure, including a bad payload or a wrong summary type, yields one generic
                // exception response instead of a partial report.
                Logger.Error("Error occured while executing MigrationUIDetailedReportResponseApi" + ex.Message);
                BaseModel createExceptionResponseForCDM = UiPluginHelper.HandleDataMigrationExceptionFormUI();
                MessageRouter.SendMessageToExternalClient(createExceptionResponseForCDM);
            }
        }
    }
}
