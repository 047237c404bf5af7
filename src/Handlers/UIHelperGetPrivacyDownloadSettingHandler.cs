/*
 * Reports the stored privacy download setting to the UI. The value is read synchronously from the
 * central data store, which is resolved through the plugin resolver. It is converted to a boolean
 * and sent in the default response under the PrivacyDownloadSetting key. Any failure, including a
 * stored value that cannot be read as a boolean, clears the request's status and sends an error
 * acknowledgement instead.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;
using System.Text.Json;

using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers
{
    [SupportedOSPlatform("windows")]
    public class UIHelperGetPrivacyDownloadSettingHandler : BaseHandler
    {
        private readonly IPluginResolver PluginResolver;

        /// <summary>
        /// Logger interface to use for logging
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(UIHelperGetPrivacyDownloadSettingHandler));

        public UIHelperGetPrivacyDownloadSettingHandler(IPluginResolver pluginResolver, IMessageRouterManager messageRouterManager)
            : base(messageRouterManager)
        {
            PluginResolver = pluginResolver;
        }
        public override void Invoke(DomainModel.BaseModel message)
        {
            try
            {
                Logger.Debug("Processing GetPrivacyDownloadSetting command.");

                //Get the value from db
                var privacyDownloadSetting = (PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore).GetAppSettingsValueAsync(EAppSetting.PrivacyDownloadSetting).ConfigureAwait(false).GetAwaiter().GetResult();

                // The reply starts from the default response for this message and gets a fresh
                // payload dictionary, replacing whatever payload it held.
                BaseModel response = GetDefaultResponse(message);
                response.MessageHeader.Message = new Dictionary<string, object>();
                
                // A missing or empty setting is reported as true.
                if(string.IsNullOrEmpty(privacyDownloadSetting))
                {
                    response.MessageHeader.Message.Add(EWindowExternalApi.PrivacyDownloadSetting.ToString(), true);
                }
                else
                {
                    // Convert.ToBoolean accepts only "true" or "false", in any case and with
                    // surrounding whitespace. Anything else, such as "1", throws FormatException
                    // and ends in the catch.
                    response.MessageHeader.Message.Add(EWindowExternalApi.PrivacyDownloadSetting.ToString(), Convert.ToBoolean(privacyDownloadSetting));
                }

                base.MessageRouter.SendMessageToExternalClient(response);

                Logger.Info("Response sent for MessageID-"
                    + message.MessageHeader.MessageID
                    + " and Command-"
                    + message.MessageHeader.Command);

                Logger.Debug("UIHelperGetPrivacyDownloadSetting: " + JsonSerializer.Serialize(response));
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while processing GetPrivacyDownloadSetting request. Details:" + ex.Message);
                // The incoming message itself is reused as the error reply, so its status is
                // cleared before it is sent.
                message.MessageHeader.Status = false;
                SendAckMessageOnErrorToExternalClient(message);
            }
        }
    }
}
