/*
 * Handles a UI request to upload collected logs. Invoke runs the base handling and sends an ack if
 * one is asked for. It then reads the Action entry: text containing "default" uploads the manual
 * collection, and text containing "custom" uploads the single path given in Path. The upload
 * result sets the response status and, on failure, its error details. The response is always sent
 * with the command UploadLogStatus, and exceptions lead to an error ack built from the request.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.Settings
{
    #region Settings
    [SupportedOSPlatform("windows")]
    public class UploadUploadLogsHandler : BaseHandler
    {
        private readonly ILogger Logger = LogManager.GetLogger(typeof(UploadUploadLogsHandler));
        private readonly IMessageRouterManager _messageRouter;
        private readonly IPluginResolver _pluginResolver;


        public UploadUploadLogsHandler(IPluginResolver pluginResolver,
            IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {
            // Copies the router that the base constructor set up from messageRouterManager.
            _messageRouter = base.MessageRouter;
            _pluginResolver = pluginResolver;
        }

        public override void Invoke(BaseModel message)
        {
            // Called outside the try, so an exception here is not turned into an error ack.
            base.Invoke(message);
            try
            {
                if (message.MetaData.AckRequired)
                {
                    this.SendAckMessageToExternalClient(message);
                    Logger.Info($"Ack message send for MessageID-{message.MessageHeader.MessageID} and Command-{message.MessageHeader.Command} to client: {message.MetaData.Source}");
                }

                var response = GetDefaultResponse(message);
                response.MessageHeader.Message = new Dictionary<string, object>();
                // Starts as an empty list. It is replaced by a single ErrorDetails object only
                // when an upload reports failure.
                response.MessageHeader.ErrorDetails = new List<object>();

                FusDetails uploadResult = null;
                // A missing or null Action gives an empty string, which runs no upload and leaves
                // uploadResult null.
                var actionValue = message.MessageHeader.Message.ContainsKey(EUpload.Action.ToString()) && message.MessageHeader.Message[EUpload.Action.ToString()] != null ?
                    message.MessageHeader.Message[EUpload.Action.ToString()].ToString() : string.Empty;

                if (!string.IsNullOrEmpty(actionValue))
                {
                    // Matching is a case-insensitive substring test, and "default" is checked
                    // first. "Default" matches, and text containing both words takes this branch.
                    if (actionValue.Contains("default", StringComparison.OrdinalIgnoreCase))
                    {
                        uploadResult = (_pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IFileUpload)) as IFileUpload).UploadCollectionsAsync(EUploadType.Manual).ConfigureAwait(false).GetAwaiter().GetResult();
                    }
                    else if(actionValue.Contains("custom", StringComparison.OrdinalIgnoreCase))
                    {
                        // A missing or null Path still uploads, with a list holding one empty
                        // string.
                        var userSelectedPath = message.MessageHeader.Message.ContainsKey(EUpload.Path.ToString()) && message.MessageHeader.Message[EUpload.Path.ToString()] != null ?
                                    message.MessageHeader.Message[EUpload.Path.ToString()].ToString() : string.Empty;
                        uploadResult = (_pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IFileUpload)) as IFileUpload).UploadUserCollectionAsync(new List<string>() { userSelectedPath }).ConfigureAwait(false).GetAwaiter().GetResult();
                    }
                }


                // When no upload ran, the response keeps an empty message and whatever status
                // GetDefaultResponse set.
                if (uploadResult != null)
                {
                    response.MessageHeader.Message.Add("UploadStatus", uploadResult.Status);
                    response.MessageHeader.Status = uploadResult.Status;
                    if (uploadResult.Status.Equals(false))
                    {
                        response.MessageHeader.ErrorDetails = new ErrorDetails { ErrorNumber = uploadResult.ErrorNumber, Description = uploadResult.Description };
                    }
                }

                // Overwritten so the UI always receives UploadLogStatus. The log line below still
                // shows the request's own command.
                response.MessageHeader.Command = "UploadLogStatus";
                _messageRouter.SendMessageToExternalClient(response);
                Logger.Info($"Response sent for MessageID-{message.MessageHeader.MessageID} and Command-{message.MessageHeader.Command}");
            }
            catch (Exception ex)
            {
                Logger.Error($"File Upload: Exception occurred while processing upload request: {ex.Message}");
                this.SendAckMessageOnErrorToExternalClient(message);
            }
        }
    }
    #endregion
}
