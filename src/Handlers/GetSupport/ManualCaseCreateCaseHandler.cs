/*
 * Handles a manual case request from the client: Invoke optionally acknowledges it, then
 * GetCreateCaseStatusMessage reads Category and Description from the request, asks the alert
 * management plugin to create the case and builds a status reply carrying the returned SR number.
 * The reply is routed back through the message router. Any exception along the way is logged and
 * answered with an error acknowledgement instead.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.ServiceRegistry;
using Microsoft.Extensions.DependencyInjection;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using System;
using System.Collections.Generic;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.GetSupport
{
    /// <summary>
    /// Provides functionality to manual create case
    /// </summary>
    public class ManualCaseCreateCaseHandler : BaseHandler
    {
        private readonly IPluginResolver _pluginResolver;
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ManualCaseCreateCaseHandler));
        /// <summary>
        /// Constructor for ManualCaseCreateCaseHandler Class.
        /// </summary>
        /// <param name="messageRouterManager">The IMessageRouterManager object, for sending the reponse back.</param>
        /// <param name="pluginResolver">The PluginResolver object.</param>
        public ManualCaseCreateCaseHandler(IMessageRouterManager messageRouterManager, IPluginResolver pluginResolver) : base(messageRouterManager)
        {
            _pluginResolver = pluginResolver;
        }
        /// <summary>
        /// Invokes the ManualCaseCreateCaseHandler process when a manual case creation request is sent from the client.
        /// </summary>
        /// <param name="message">The base model message object.</param>
        public override void Invoke(BaseModel message)
        {
            try
            {
                // The acknowledgement goes out before the case is created, so a client that asked
                // for one gets it even when creation later fails; that failure is then reported
                // separately by the catch block.
                if (message.MetaData.AckRequired)
                {
                    SendAckMessageToExternalClient(message);
                }
                MessageRouter.SendMessageToExternalClient(GetCreateCaseStatusMessage(message));
                Logger.Info(string.Format("Response sent for MessageID-{0} and Command-{1}", message.MessageHeader.MessageID, message.MessageHeader.Command));
            }
            catch (Exception exception)
            {
                Logger.Error("An Unexpected error occured while creating manual case : " + exception.Message);
                SendAckMessageOnErrorToExternalClient(message);
            }
        }
        /// <summary>
        /// format message that need to send back to client
        /// </summary>
        /// <param name="request">manual case creation request</param>
        /// <returns>The response message for the client.</returns>
        private BaseModel GetCreateCaseStatusMessage(BaseModel request)
        {
            // The reply is tagged with the status command mapping rather than the request's own
            // command, while the request's message ID and command are passed along so the client
            // can match the reply to its request.
            CommandMapping commandMapping = new()
            {
                MessageID = UIAgentCommandMapping.ManualCaseCreateCaseStatusHandler.MessageID,
                Command = UIAgentCommandMapping.ManualCaseCreateCaseStatusHandler.Command
            };
            BaseModel manualCaseCreationResponse = UiPluginHelper.FormBaseModelReponseToUI(commandMapping, request.MessageHeader.MessageID, request.MessageHeader.Command);
            // A missing Category or Description key leaves the value null instead of failing; for
            // example, a request with only Category "Network" creates the case with a null
            // description.
            string category = request.MessageHeader.Message.TryGetValue("Category", out object categoryValue) ? categoryValue.ToString() : null;
            string description = request.MessageHeader.Message.TryGetValue("Description", out object descriptionValue) ? descriptionValue.ToString() : null;
            IAlertManagement alertManagement = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IAlertManagement)) as IAlertManagement;
            // Blocks the handler thread until the case is created; ConfigureAwait(false) keeps the
            // continuation off any captured synchronization context while it waits.
            var srNumber = alertManagement.ManualCaseCreationAsync(category, description).ConfigureAwait(false).GetAwaiter().GetResult();
            manualCaseCreationResponse.MessageHeader.Message.Add("SRNumber", srNumber);
            // The issue title is built from the category, so category "Network" gives
            // "Title_Network" and a null category gives just "Title_".
            manualCaseCreationResponse.MessageHeader.Message.Add("Issue", "Title_" + category);
            manualCaseCreationResponse.MessageHeader.Message.Add("Description", "SummaryDescription");
            Logger.Info(string.Format("Forming message for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
            return manualCaseCreationResponse;
        }
    }
}
