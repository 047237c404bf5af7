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

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.DataMigration
{
    /// <summary>
    /// This handler is used to Send Expand Report Tree request to UI agent.
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class MigrationUIExpandDetailReportTreeHandler : BaseHandler
    {
        #region Private
        /// <summary>
        /// Instance of ILogger
        /// </summary>       
        private readonly ILogger Logger = LogManager.GetLogger(typeof(MigrationUIExpandDetailReportTreeHandler));
        /// <summary>
        /// Plugin Resolver 
        /// </summary>
        private readonly IPluginResolver PluginResolver;
        #endregion

        #region Constructor
        /// <summary>
        /// This constructor used to initializes MigrationUIExpandDetailReportTreeHandler class instance
        /// </summary>
        /// <param name="messageRouter">an object of IMessageRouterManager to access all the message router utilities</param>
        /// <param name="pluginResolver">an object of the IPluginResolver to handle all plugin registration and interractions</param>
        public MigrationUIExpandDetailReportTreeHandler(IMessageRouterManager messageRouter, IPluginResolver pluginResolver) : base(messageRouter)
        {
            PluginResolver = pluginResolver;
        }
        #endregion

        #region Public

        /// <summary>
        /// Invoke method is used to send the ExpandDetailReportTree request to UIAgent and ClientShell
        /// </summary>
        /// <param name="message">Message Contains ExpandDetailReportTree details, which needs to be passed to UI</param>
        public override void Invoke(BaseModel message)
        {
            try
            {
                // The acknowledgement goes out first, so it is sent even if reading the tree
                // details fails afterwards.
                if (message.MetaData.AckRequired)
                {
                    SendAckMessageToExternalClient(message);
                    Logger.Info($"Acknowledge send for Message: {message.MessageHeader.MessageID} and Command: {message.MessageHeader.Command}");
                }

                string requestId = Guid.NewGuid().ToString();

                HandlerUtilities.AddJobDetails(requestId, EApiMessageId.CDM_MIGRATION_EXPAND_DETAIL_REPORT_TREE);

                RequestDetails requestDetails = new RequestDetails { RequestId = requestId, ScanSource = EScanSource.LocalUI };
                // Category is optional: when the key is absent an empty string is sent rather than
                // throwing.
                string category = string.Empty;
                if (message.MessageHeader.Message.ContainsKey(ECdmRequestMessage.category.ToString()))
                {
                    category = message.MessageHeader.Message[ECdmRequestMessage.category.ToString()].ToString();
                }

                // The destination drive list is always sent empty from this handler.
                List<string> destinationDrives=new List<string>();
               // RootDirectory and Category are required keys read with the indexer; if either is
               // missing, an exception goes to the catch. Each list always holds exactly one
               // entry.
               ReportFolderTreeDetailsToCdm uiData = new ReportFolderTreeDetailsToCdm()
                {
                    RootDirectory = new List<string>
                     {
                         message.MessageHeader.Message[ReportFolderTreeDetails.RootDirectory.ToString()].ToString()
                     },
                    Category = new List<string>
                     {
                         message.MessageHeader.Message[ReportFolderTreeDetails.Category.ToString()].ToString()
                     },
                };

                var iDataMigration = (PluginResolver.GetExternalPlugin(UIPlugin.UIAgent, typeof(IDataMigration), EServiceType.Client)) as IDataMigration;
                // The task is discarded, so only synchronous failures reach the error path below.
                _ = iDataMigration.ExpandDetailReportTreeAsync(requestDetails, category,destinationDrives, uiData);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while executing ExpandReportTreeHandler :" + ex.Message);

                DomainModel.BaseModel error = UiPluginHelper.HandleDataMigrationExceptionFormUI();
                MessageRouter.SendMessageToExternalClient(error);
            }
        }
        #endregion
    }
}
