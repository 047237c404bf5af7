/*
 * Passes a UI request for a migration's detailed report on to the CDM data-migration service
 * rather than answering it here. Invoke acknowledges if required and reads the optional migration
 * id. It builds fixed category lists, registers a fresh job id under the detail-report message id
 * and starts ViewDetailReportAsync with that id in the request details. No report reply is built
 * in this file. The UI is sent something here only when a synchronous exception produces the
 * generic exception response.
 */
using MigrationReportSummary = Torritix.DordeTor.Client.DomainModel.MigrationReportSummary;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.DataMigration
{
    [SupportedOSPlatform("windows")]
    public class MigrationUIViewDetailReportHandler : BaseHandler
    {
        /// <summary>
        /// Represents the ILogger interface object
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(MigrationUIViewDetailReportHandler));
        private readonly IPluginResolver PluginResolver;

        /// <summary>
        /// Initializes the instance of MigrationUIViewDetailReportHandler class
        /// </summary>
        /// <param name="messageRouter">Represents the MessageRouterManager instance</param>    
        public MigrationUIViewDetailReportHandler(IMessageRouterManager messageRouter,IPluginResolver pluginResolver) : base(messageRouter)
        {
            this.PluginResolver = pluginResolver;
        }

        public override void Invoke(BaseModel message)
        {
            try
            {
                if (message.MetaData.AckRequired)
                {
                    this.SendAckMessageToExternalClient(message);
                    this.Logger.Info($"Acknowledge send for Message: {message.MessageHeader.MessageID} and Command: {message.MessageHeader.Command}");
                }
                // A missing migrationId entry leaves the id empty, and the empty id is passed on
                // to the service unchanged.
                string migrationID = string.Empty;
                if (message.MessageHeader.Message.ContainsKey(ECdmRequestMessage.migrationId.ToString()))
                {
                    migrationID = message.MessageHeader.Message[ECdmRequestMessage.migrationId.ToString()].ToString();
                }
                // The report is requested for two detail categories, user settings and common
                // folder. The folder tree asks for the UserSettings, Common and Skipped
                // categories, with an empty root directory list.
                List<string> cdmDetailsCategory = new List<string> { ECdmMigrationDetails.userSettings.ToString(), ECdmMigrationDetails.commonFolder.ToString()};
                var reportFolderTreeDetails = new MigrationReportSummary.ReportFolderTreeDetailsToCdm
                {
                    RootDirectory = new List<string>(),
                    Category = new List<string> { FolderTreeCategory.UserSettings.ToString(), FolderTreeCategory.Common.ToString(), FolderTreeCategory.Skipped.ToString() }
                };

                // Each request gets a new GUID. It is recorded with HandlerUtilities before the
                // service call and sent as the RequestId, marked as coming from the UI.
                var jobId = Guid.NewGuid().ToString();
                HandlerUtilities.AddJobDetails(jobId, EApiMessageId.MigrationViewDetailReport);
                var requestDetails = new RequestDetails 
                { 
                    RequestId = jobId,
                    ScanSource = EScanSource.UI
                };


                // If the resolved plugin is not an IDataMigration, as yields null and the call
                // below throws NullReferenceException into the catch.
                var cdmService = this.PluginResolver.GetExternalPlugin(UIPlugin.UIAgent, typeof(IDataMigration), EServiceType.CDM) as IDataMigration;

                // The returned task is not awaited. Only exceptions thrown synchronously by this
                // call reach the catch; faults raised later inside the task do not.
                cdmService.ViewDetailReportAsync(requestDetails, migrationID, cdmDetailsCategory, reportFolderTreeDetails);

            }
            catch (Exception ex)
            {
                this.Logger.Error("Error occurred while executing Migration ViewDetailReport request :" + ex.Message);
                var response = UiPluginHelper.HandleDataMigrationExceptionFormUI();
                this.MessageRouter.SendMessageToExternalClient(response);
            }
        }
    }
}
