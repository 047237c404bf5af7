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
    public class MigrationInfoUISetUpdatedDriveMappingApi : BaseHandler
    {
        /// <summary>
        /// Logger Reference
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(MigrationInfoUISetUpdatedDriveMappingApi));

        /// <summary>
        /// Parameterized constructor to connect objects of a class with message router.
        /// </summary>/// <param name="messageRouterManager">Message router manager reference</param>
        public MigrationInfoUISetUpdatedDriveMappingApi(IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {
        }

        /// <summary>
        /// Method to handle the set drive mapping and set taget drive response.
        /// </summary>
        /// <param name="message">UI Response message.</param>
        public override void Invoke(MessageResponse message)
        {
            // This message carries only the command identifiers, since the incoming payload is
            // never read.
            try
            {
                BaseModel response = null;
                response = UiPluginHelper.FormBaseModelReponseToUI(new CommandMapping()
                {
                    MessageID = UIAgentCommandMapping.MigrationSetDriveMappingUpdate.MessageID,
                    Command = UIAgentCommandMapping.MigrationSetDriveMappingUpdate.Command
                });
                // The message type is set to ApplicationMessage, overriding whatever
                // FormBaseModelReponseToUI set by default.
                response.MetaData.MessageType = EMessageType.ApplicationMessage;
                MessageRouter.SendMessageToExternalClient(response);
                // The success log comes after the send, so it is written only when the send did
                // not throw.
                Logger.Info("Sucessfully sent MigrationInfo setDrive message to UI");
            }
            catch (Exception exception)
            {
                // Any failure is reported to the UI through the generic data migration error
                // response.
                Logger.Error("Failed to send Migrationinfo set drive mapping response to UI " + exception.Message);
                BaseModel createExceptionResponseForCDM = UiPluginHelper.HandleDataMigrationExceptionFormUI();
                MessageRouter.SendMessageToExternalClient(createExceptionResponseForCDM);
            }
        }
    }
}
