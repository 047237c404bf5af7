/*
 * Turns a compatibility-migration result from the message router into a status message for the UI
 * client. Invoke builds a response stamped with the compatibility status command and copies error
 * fields from the response data into the header's Message collection according to the error
 * category. It then forwards the response through the router. If anything throws along the way,
 * the exception is logged and the generic data-migration exception response is sent instead, so
 * the UI still gets a reply.
 */
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using System;
using System.Runtime.Versioning;
using System.Text.Json;

namespace Torritix.DordeTor.Client.Plugin.UICore.Apis.CDM
{
    [SupportedOSPlatform("windows")]
    public class CompatibilityMigrationResponseApi : BaseHandler
    {
        private readonly ILogger Logger = LogManager.GetLogger(typeof(CompatibilityMigrationResponseApi));

        public CompatibilityMigrationResponseApi(IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {

        }

        /// <summary>
        /// Builds the reply only when the message carries response data. When ResponseData is null,
        /// nothing is sent to the UI: neither a status message nor an exception response.
        /// </summary>
        public override void Invoke(MessageResponse message)
        {
            try
            {
                CommandMapping commandMapping = new CommandMapping();
                BaseModel statusResponse = null;
                if (message.ResponseData != null)
                {
                    commandMapping.MessageID = UIAgentCommandMapping.CompatibilityUIStatusDetails.MessageID;
                    commandMapping.Command = UIAgentCommandMapping.CompatibilityUIStatusDetails.Command;
                    statusResponse = UiPluginHelper.FormBaseModelReponseToUI(commandMapping, null, null);
                    // The data is cast with as, so it is expected to be
                    // CompatibilityMigrationResponseData. The category checks below read its
                    // fields directly.
                    DomainModel.DataMigration.CompatibilityMigrationResponseData dataMigrationEvent = message.ResponseData as DomainModel.DataMigration.CompatibilityMigrationResponseData;

                    // The category is compared with string.Equals, which is ordinal and
                    // case-sensitive. "Locale" adds the error type, category and display code and
                    // marks Status false. A category matching neither branch still sends the base
                    // response, with no error fields added.
                    if(dataMigrationEvent.ErrorCategory!=null && dataMigrationEvent.ErrorCategory.Equals("Locale"))
                    {
                        statusResponse.MessageHeader.Message.Add(ECdmReqMsg.key.ToString(), dataMigrationEvent.ErrorType);
                        statusResponse.MessageHeader.Message.Add(EErrorDetails.errcategory.ToString(), dataMigrationEvent.ErrorCategory);
                        statusResponse.MessageHeader.Message.Add(ECdmRequestMessage.displayErrorCode.ToString(), dataMigrationEvent.DisplayErrorCode);
                        statusResponse.MessageHeader.Status = false;
                    }

                    // "Profile" adds the same three fields as the Locale branch plus the old and
                    // new PC profile values. It leaves Status as FormBaseModelReponseToUI set it.
                    if (dataMigrationEvent.ErrorCategory != null && dataMigrationEvent.ErrorCategory.Equals("Profile"))
                    {
                        statusResponse.MessageHeader.Message.Add(ECdmReqMsg.key.ToString(), dataMigrationEvent.ErrorType);
                        statusResponse.MessageHeader.Message.Add(EErrorDetails.errcategory.ToString(), dataMigrationEvent.ErrorCategory);
                        statusResponse.MessageHeader.Message.Add(ECdmRequestMessage.displayErrorCode.ToString(), dataMigrationEvent.DisplayErrorCode);
                        statusResponse.MessageHeader.Message.Add(ECdmReqMsg.oldPCProfile.ToString(), dataMigrationEvent.OldPCProfile);
                        statusResponse.MessageHeader.Message.Add(ECdmReqMsg.newPCProfile.ToString(), dataMigrationEvent.NewPCProfile);
                    }

                    this.Logger.Info("Sucessfully sent Compatibility Migration message to UI");
                    // Runs after both category checks, so one message goes out per call whatever
                    // the category was.
                    this.MessageRouter.SendMessageToExternalClient(statusResponse);
                }
            }
            catch (Exception ex)
            {
                // Only the exception message text is logged. The UI receives the shared
                // data-migration error response, not the partially built statusResponse.
                this.Logger.Error("Failed to send Compatibility Migration response to UI " + ex.Message);
                var response = UiPluginHelper.HandleDataMigrationExceptionFormUI();
                this.MessageRouter.SendMessageToExternalClient(response);
            }
        }
    }
}
