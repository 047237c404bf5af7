/*
 * Tells the UI that the migration was cancelled. Invoke ignores the payload of the incoming
 * response. It builds a model for the migration cancel command with no extra message entries and
 * sends it through the router. On an exception it logs the error and sends the data migration
 * error model instead.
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
    public class MigrationUICancelApi : BaseHandler
    {
        private readonly ILogger Logger = LogManager.GetLogger(typeof(MigrationUICancelApi));
        public MigrationUICancelApi(IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {
        }

        public override void Invoke(MessageResponse message)
        {
            try
            {
                BaseModel baseModel = null;
                // The model keeps the message type chosen by FormBaseModelReponseToUI; the stop
                // handler marks its model as an event, this one does not.
                baseModel = UiPluginHelper.FormBaseModelReponseToUI(new CommandMapping
                {
                    MessageID = UIAgentCommandMapping.MigrationUICancel.MessageID,
                    Command = UIAgentCommandMapping.MigrationUICancel.Command
                });
                // This is logged before the send, so it also appears when
                // SendMessageToExternalClient then throws.
                Logger.Info("Sucessfully sent Migration Cancel message to UI");
                MessageRouter.SendMessageToExternalClient(baseModel);
            }
            catch (Exception e)
            {
                Logger.Error("Failed to send Migration Cancel response to UI " + e.Message);
                // The error model replaces the cancel notice when building or sending it fails.
                BaseModel baseModel = UiPluginHelper.HandleDataMigrationExceptionFormUI();
                MessageRouter.SendMessageToExternalClient(baseModel);
            }
        }
    }
}
