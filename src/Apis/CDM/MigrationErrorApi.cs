/*
 * Relays a migration error report from the message router to the UI as a migration-event message.
 * Invoke reads ErrorDetailsData from the response and copies its status into the header. It fills
 * the Message collection with the outcome, failure code, description, recoverability, source PC
 * model and display code, adding network names and types only for agent-sourced errors. The
 * response is then sent through the router. Any exception is logged and answered with the generic
 * data-migration exception response.
 */
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using System;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.Apis.CDM
{
    [SupportedOSPlatform("windows")]
    public class MigrationErrorApi : BaseHandler
    {
        private readonly ILogger Logger = LogManager.GetLogger(typeof(MigrationErrorApi));

        public MigrationErrorApi(IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {

        }

        public override void Invoke(MessageResponse message)
        {
            
            try
            {
                BaseModel modelNew = null;
                // With no response data, nothing is sent at all.
                if (message.ResponseData != null)
                {
                    modelNew = UiPluginHelper.FormBaseModelReponseToUI(new CommandMapping() { MessageID = UIAgentCommandMapping.MigrationEventUIHandler.MessageID, Command = UIAgentCommandMapping.MigrationEventUIHandler.Command }, null, null);
                    ErrorDetailsData errorDetails = message.ResponseData as ErrorDetailsData;
                    // Status is taken straight from the error details rather than fixed to false,
                    // so the same path also carries reports whose Status is true.
                    modelNew.MessageHeader.Status = errorDetails.Status;
                    // WiFi and LAN name/type fields are added only when ErrorCategorySource is
                    // Agent. For any other source, those four keys are absent from the message.
                    if (errorDetails.ErrorCategorySource == ErrorCategorySource.Agent)
                    {
                        modelNew.MessageHeader.Message.Add(ECdmRequestMessage.wifiName.ToString(), errorDetails.WifiName);
                        modelNew.MessageHeader.Message.Add(ECdmRequestMessage.wifiType.ToString(), errorDetails.WifiType);
                        modelNew.MessageHeader.Message.Add(ECdmRequestMessage.lanName.ToString(), errorDetails.LanName);
                        modelNew.MessageHeader.Message.Add(ECdmRequestMessage.lanType.ToString(), errorDetails.LanType);
                    }
                    // The generic key/value pair carries IsSuccess under key and FailureCode under
                    // value.
                    modelNew.MessageHeader.Message.Add(ECdmRequestMessage.key.ToString(), errorDetails.IsSuccess);
                    modelNew.MessageHeader.Message.Add(ECdmRequestMessage.value.ToString(), errorDetails.FailureCode);
                    // The errcategory key is left out when the category is null. The fields that
                    // follow are added whether or not their values are null.
                    if (errorDetails.ErrorCategory != null)
                    {
                        modelNew.MessageHeader.Message.Add(EErrorDetails.errcategory.ToString(), errorDetails.ErrorCategory);
                    }
                    modelNew.MessageHeader.Message.Add(ECdmRequestMessage.description.ToString(), errorDetails.Description);
                    modelNew.MessageHeader.Message.Add(ECdmRequestMessage.recoverable.ToString(), errorDetails.Recoverable);
                    modelNew.MessageHeader.Message.Add(ECdmRequestMessage.sourcePCModel.ToString(), errorDetails.SourcePCModel);
                    modelNew.MessageHeader.Message.Add(ECdmRequestMessage.displayErrorCode.ToString(), errorDetails.DisplayErrorCode);
                    this.Logger.Info("Sucessfully send MigrationInfo status message to UI");
                    this.MessageRouter.SendMessageToExternalClient(modelNew);
                }

            }
            catch (Exception ex)
            {
                // The exception replaces the partly filled modelNew, which is never sent.
                this.Logger.Error("Failed to send Migration error response to UI " + ex.Message);
                var response = UiPluginHelper.HandleDataMigrationExceptionFormUI();
                this.MessageRouter.SendMessageToExternalClient(response);
            }
        }
    }
}
