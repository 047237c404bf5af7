/*
 * Turns a migration-info result from the message router into one UI message. Invoke picks between
 * two command mappings depending on whether the response carries data. Without data it sends a
 * progress update, and with data it sends the migration details. Any exception while building or
 * sending is logged and answered with the shared data-migration exception response.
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
    /// Class that entertains UI request for MigrationInfo feature details.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class MigrationInfoDetailsApi : BaseHandler
    {
        /// <summary>
        /// Logger Reference
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(MigrationInfoDetailsApi));

        /// <summary>
        /// Parameterized constructor to connect objects of a class with message router.
        /// </summary>/// <param name="messageRouterManager">Message router manager reference</param>
        public MigrationInfoDetailsApi(IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {
        }

        /// <summary>
        /// Method to handle the migration info details response.
        /// </summary>
        /// <param name="message">Response message.</param>
        public override void Invoke(MessageResponse message)
        {
            try
            {
                CommandMapping migrationInfoCommand = new CommandMapping();
                BaseModel response = null;

                // A null ResponseData is treated as an in-progress notification: the status
                // handler's mapping is used and only progress values go out. For example, Progress
                // 40 becomes CurrValue 40 against a fixed MaxValue of 100.
                if (message.ResponseData == null)
                {
                    migrationInfoCommand.MessageID = UIAgentCommandMapping.MigrationInfoUIStatusHandler.MessageID;
                    migrationInfoCommand.Command = UIAgentCommandMapping.MigrationInfoUIStatusHandler.Command;
                    response = UiPluginHelper.FormBaseModelReponseToUI(migrationInfoCommand);
                    response.MessageHeader.Progress.Add("CurrValue", message.Progress);
                    response.MessageHeader.Progress.Add("MaxValue", 100);
                }
                else
                {
                    migrationInfoCommand.MessageID = UIAgentCommandMapping.MigrationInfoUIDetailsHandler.MessageID;
                    migrationInfoCommand.Command = UIAgentCommandMapping.MigrationInfoUIDetailsHandler.Command;

                    response = UiPluginHelper.FormBaseModelReponseToUI(migrationInfoCommand);
                    // The as-cast gives null when ResponseData is some other type. The first Add
                    // below then throws, which lands in the catch, and the exception response is
                    // sent instead of the details.
                    MigrationInfoDetailsData migrationInfo = message.ResponseData as MigrationInfoDetailsData;
                    // LoggedInUserInfo is keyed from ECdmRequestMessage while the other four keys
                    // come from ECdmMigrationDetails. Each key is the enum member's name, so
                    // renaming a member changes the key the UI receives.
                    response.MessageHeader.Message.Add(ECdmMigrationDetails.UserSettings.ToString(), migrationInfo.UserSettings);
                    response.MessageHeader.Message.Add(ECdmMigrationDetails.UserAccounts.ToString(), migrationInfo.UserAccounts);
                    response.MessageHeader.Message.Add(ECdmRequestMessage.LoggedInUserInfo.ToString(), migrationInfo.LoggedInUserInfo);
                    response.MessageHeader.Message.Add(ECdmMigrationDetails.DriveMappings.ToString(), migrationInfo.DriveMappings);
                    response.MessageHeader.Message.Add(ECdmMigrationDetails.DriveSpaceInfo.ToString(), migrationInfo.DriveSpaceInfo);
                }

                Logger.Info("Sucessfully send MigrationInfo status message to UI");
                MessageRouter.SendMessageToExternalClient(response);
            }
            catch (Exception exception)
            {
                // Only the exception message is logged, not the stack trace. The UI gets the
                // generic data-migration exception model rather than partial details.
                Logger.Error("Failed to send Migrationinfo Details response to UI " + exception.Message);
                BaseModel createExceptionResponseForCDM = UiPluginHelper.HandleDataMigrationExceptionFormUI();
                MessageRouter.SendMessageToExternalClient(createExceptionResponseForCDM);
            }
        }
    }
}
