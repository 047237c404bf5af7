/*
 * Tells the UI that the migration has stopped. Invoke ignores the payload of the incoming response
 * and builds a model for the migration stop command. It marks the model as an event and sends it
 * through the router. If anything throws, it logs the message and sends the data migration error
 * model instead.
 */
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using System;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.CDM.Apis
{
    [SupportedOSPlatform("windows")]
    public class MigrationUIStopApi : BaseHandler
    {
        private readonly ILogger Logger = LogManager.GetLogger(typeof(MigrationUIStopApi));

        public MigrationUIStopApi(IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {

        }

        public override void Invoke(MessageResponse message)
        {
            try
            {
                BaseModel baseModel = null;
                baseModel = UiPluginHelper.FormBaseModelReponseToUI(new CommandMapping
                {
                    MessageID = UIAgentCommandMapping.MigrationUIStop.MessageID,
                    Command = UIAgentCommandMapping.MigrationUIStop.Command,
                });
                // The event type is set here explicitly, overriding whatever
                // FormBaseModelReponseToUI assigned; the cancel handler leaves that default in
                // place.
                baseModel.MetaData.MessageType = EMessageType.Event;
                // Logged before the send, so this line also appears when the send that follows
                // fails.
                Logger.Info("Sucessfully sent Migration Stop message to UI");
                MessageRouter.SendMessageToExternalClient(baseModel);
            }
            catch (Exception e)
            {
                Logger.Error("Failed to send Migration Stop response to UI " + e.Message);
                // The error model goes out in place of the stop event when building or sending it
                // throws.
                BaseModel baseModel = UiPluginHelper.HandleDataMigrationExceptionFormUI();
                MessageRouter.SendMessageToExternalClient(baseModel);
            }
        }
    }
}
