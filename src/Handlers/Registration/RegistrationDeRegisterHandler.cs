/*
 * Deregisters the system. It gets an access token from the account plugin and asks the
 * registration manager to deregister with it. On success it clears the stored registration details
 * and sets both the card and the takeover notification for type id "22" to remind later. Invoke
 * builds the reply by blocking, and only for requests that need an acknowledgement. The reply's
 * Status equals the deregistration result, and any exception becomes an error acknowledgement.
 */
namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.Registration
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Torritix.DordeTor.Client.AgentContracts;
    using Torritix.DordeTor.Client.DomainModel;
    using Torritix.DordeTor.Client.Logger;
    using Torritix.DordeTor.Client.MessageRouter;
    using Torritix.DordeTor.Client.MessageRouter.Handler;
    using Torritix.DordeTor.Client.ServiceRegistry;

    /// <summary>
    /// RegistrationDeRegisterHandler is used to De-Register system registration
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class RegistrationDeRegisterHandler : BaseHandler
    {
        /// <summary>
        /// Create an instance of logger
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(RegistrationDeRegisterHandler));
        /// <summary>
        /// Only the resolver is kept; the account, registration and notification plugins are
        /// resolved on each request.
        /// </summary>
        private readonly IPluginResolver PluginResolver = null;

        /// <summary>
        /// Initializes a new instance of the RegistrationDeRegisterHandler class.
        /// </summary>
        public RegistrationDeRegisterHandler(IPluginResolver pluginResolver, IMessageRouterManager messageRouterManager)
            : base(messageRouterManager)
        {
            this.PluginResolver = pluginResolver;
        }

        /// <summary>
        /// Overrid the invoke functionality to process message of init type
        /// </summary>
        /// <param name="message">Basemodel of type BaseModel</param>
        public override void Invoke(BaseModel message)
        {
            try
            {
                // Without an acknowledgement request, nothing is deregistered and no reply is
                // sent.
                if (message.MetaData.AckRequired)
                {
                    // Blocks until deregistration and any cleanup have finished, so the response
                    // reflects the final outcome.
                    BaseModel response = DoDeRegisterAsync(message).ConfigureAwait(false).GetAwaiter().GetResult();
                    this.Logger.Debug($"Sending response to Controller for registration");
                    this.MessageRouter.SendMessageToExternalClient(response);
                }
            }
            catch (Exception ex)
            {
                // An exception from any step, including cleanup after a successful deregistration,
                // ends here and produces an error acknowledgement instead of the normal response.
                this.Logger.Error($"Error occurred while processing registerationDeRegister message:{ex.Message}");
                this.SendAckMessageOnErrorToExternalClient(message);
            }
        }

        /// <summary>
        /// creates the response to be sent for registration action to controller
        /// </summary>
        private async Task<BaseModel> DoDeRegisterAsync(BaseModel request)
        {
            BaseModel response = CreateBasicResponse(request);
            IMyAccount myAccountPlugin = this.PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IMyAccount)) as IMyAccount;
            IRegistrationManager registrationPlugin = this.PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IRegistrationManager)) as IRegistrationManager;
            // The token comes from the account plugin, not from the request, so the request's
            // message body is not read.
            string accessToken = await myAccountPlugin.GetAccessTokenAsync();
            bool isDeregistered = await registrationPlugin.DeRegisterAsync(accessToken, true);
            // Cleanup runs only after a successful deregistration. A false result leaves stored
            // details and notifications unchanged and the reply goes back with Status false.
            if (isDeregistered)
            {
                // Local registration details are reset before any notification is touched, so if a
                // notification update throws, the reset has already happened.
                await registrationPlugin.ResetRegistrationDetailsAsync();
                INotificationManager notificationManagerPlugin = this.PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(INotificationManager)) as INotificationManager;
                // The card is updated first, then the in-built takeover notification, both for the
                // same type id.
                await notificationManagerPlugin.UpdateCardStatusUsingNotificationTypeIdAsync("22", EActionTaken.Remind_later);
                await notificationManagerPlugin.UpdateInBuiltTakeoverNotificationActionAsync("22", EActionTaken.Remind_later);
            }
            response.MessageHeader.Status = isDeregistered;

            return response;
        }

        /// <summary>
        /// create default response
        /// </summary>
        private static BaseModel CreateBasicResponse(BaseModel request)
        {
            // Unlike the other replies here, this one copies the request's sequence number and
            // does not set AckRequired.
            BaseModel response = new BaseModel()
            {
                MetaData = new MetaData()
                {
                    Source = EClientSource.UI,
                    Target = request.MetaData.Source,
                    Version = request.MetaData.Version,
                    MessageType = EMessageType.Response,
                    SequenceNumber = request.MetaData.SequenceNumber
                },
                MessageHeader = new MessageHeader()
                {
                    MessageID = UIPluginCommandTable.DeRegisterStatusHandler.MessageID,
                    Command = UIPluginCommandTable.DeRegisterStatusHandler.Command,
                    Status = true,
                    Message = new Dictionary<string, object>()
                }
            };
            return response;
        }
    }
}
