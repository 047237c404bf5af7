/*
 * Relays the install-applications result to the UI. Invoke builds a response model for the install
 * applications command. When the payload is an InstallApplicationResponseData, it copies that
 * payload's application list and success flag into the message dictionary. It then sends the model
 * through the router. Nothing here catches exceptions, so a failure propagates to whoever called
 * Invoke.
 */
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.DataMigration;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.CDM.Apis
{
    [SupportedOSPlatform("windows")]
    public class InstallApplicationResponseApi : BaseHandler
    {
        public InstallApplicationResponseApi(IMessageRouterManager messageRouter) : base(messageRouter)
        {
        }

        public override void Invoke(MessageResponse message)
        {
            BaseModel baseModel = UiPluginHelper.FormBaseModelReponseToUI(new CommandMapping
            {
                MessageID = UIAgentCommandMapping.InstallApllicationsResponse.MessageID,
                Command = UIAgentCommandMapping.InstallApllicationsResponse.Command
            });

            InstallApplicationResponseData response = (message.ResponseData as InstallApplicationResponseData);

            // The header status is set to false whatever the outcome; the actual result travels in
            // the IsSuccess entry. If the payload is missing or of another type, neither entry is
            // added and only this false status is sent.
            baseModel.MessageHeader.Status = false;
            if (response != null)
            {
                baseModel.MessageHeader.Message[ECdmRequestMessage.ApplicationsList.ToString()] = response.ApplicationsList;

                baseModel.MessageHeader.Message[ECdmRequestMessage.IsSuccess.ToString()] = response.Success;
            }
            MessageRouter.SendMessageToExternalClient(baseModel);
        }
    }
}
