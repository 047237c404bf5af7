/*
 * Forwards the result of the close-applications precheck from the agent to the UI. Invoke builds a
 * response model for the precheck close-applications command and fills its message dictionary from
 * an ExtendedMigrationPrecheckResponse when the payload is one. It then sends the model through
 * the message router. If any step throws, the error is logged and a data migration error model is
 * sent the same way, so the UI still gets a reply.
 */
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using System;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.DataMigration;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.CDM.Apis
{
    [SupportedOSPlatform("windows")]
    public class CloseApplicationResponseApi : BaseHandler
    {
        private readonly ILogger Logger = LogManager.GetLogger(typeof(CloseApplicationResponseApi));
        public CloseApplicationResponseApi(IMessageRouterManager MessageRouter) : base(MessageRouter)
        {
        }

        public override void Invoke(MessageResponse message)
        {
            try
            {
                BaseModel baseModel = UiPluginHelper.FormBaseModelReponseToUI(new CommandMapping
                {
                    MessageID = UIAgentCommandMapping.PreCheckExtendedUICloseApplicationsResponseHandler.MessageID,
                    Command = UIAgentCommandMapping.PreCheckExtendedUICloseApplicationsResponseHandler.Command
                });
                // IsSuccess starts as true, so a reply with no usable payload reports success.
                // When a payload is present, the assignment further down overwrites it with the
                // real value.
                baseModel.MessageHeader.Message[ECdmRequestMessage.IsSuccess.ToString()] = true;

                //DataMigration Response From UIAgent
                ExtendedMigrationPrecheckResponse response = message.ResponseData as ExtendedMigrationPrecheckResponse;                
                // If ResponseData is null or of another type, `as` yields null and the model goes
                // out with only IsSuccess set to true.
                if (response != null)
                {
                   
                    baseModel.MessageHeader.Message[ECdmRequestMessage.ApplicationsList.ToString()] = response.ApplicationsList;
                    baseModel.MessageHeader.Message[ECdmRequestMessage.IsSuccess.ToString()] = response.Success;

                    // The Error entry is added only when the category equals the name of the
                    // Application error status. For any other category there is no Error key, and
                    // the outcome travels only in IsSuccess.
                    if (response.ErrorCategory == ECdmErrorStatus.Application.ToString())
                    {
                        baseModel.MessageHeader.Message[EErrorDetails.Error.ToString()] = response.ErrorCategory;
                    }
                }

                MessageRouter.SendMessageToExternalClient(baseModel);
            }
            catch (Exception Ex)
            {
                Logger.Error("Error occurred while sending close application response to UI : "+Ex.Message);
                // The fallback model replaces the partly built one, so the UI never receives a
                // half-filled precheck response.
                BaseModel baseModel = UiPluginHelper.HandleDataMigrationExceptionFormUI();
                MessageRouter.SendMessageToExternalClient(baseModel);
            }
        }
    }
}
