/*
 * Answers the client's request for the remote connect passcode by gathering three values: the
 * lowercased Privacy app setting, the passcode fetched from the registration manager with the
 * user's access token, and whether an open case flag is set. The response starts from the default
 * response for the request, gets a fresh message dictionary and a true status, and is then sent
 * back. Any exception is logged and answered with an error acknowledgement and no passcode reply.
 */
using System;
using System.Collections.Generic;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.ServiceRegistry;
using Microsoft.Extensions.DependencyInjection;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.GetSupport
{
    /// <summary>
    /// Provides functionality to handle request from UI to get the TorritixConnect passcode
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class TorritixConnectGetPasscodeHandler : BaseHandler
    {
        private readonly IPluginResolver PluginResolver;
        private readonly ILogger Logger = LogManager.GetLogger(typeof(TorritixConnectGetPasscodeHandler));

        /// <summary>
        /// Create object for <see cref="TorritixConnectGetPasscodeHandler"/>
        /// </summary>
        ///  <param name="pluginResolver">Instance of ServiceRegistry</param>
        ///  <param name="messageRouterManager">MessageRouter</param>
        public TorritixConnectGetPasscodeHandler(IPluginResolver pluginResolver,IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {
            PluginResolver = pluginResolver;
        }

        /// <summary>
        /// Invokes when the command received for the get TorritixConnect passcode 
        /// </summary>
        /// <param name="message">Request message</param>
        public override void Invoke(BaseModel message)
        {
            try
            {
                // Get default response message for the command
                BaseModel getPasscodeResponse = GetDefaultResponse(message);
                // Replacing the dictionary drops anything the default response carried, so the
                // reply holds exactly the Passcode, PcDrEula and IsOpenCase keys added below.
                getPasscodeResponse.MessageHeader.Message = new Dictionary<string,object>();
                getPasscodeResponse.MessageHeader.Status = true;

                // Get object of central data store
                ICentralDataStore dataStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
                IMyAccount myAccount = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IMyAccount)) as IMyAccount;
                IRegistrationManager regMgr = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IRegistrationManager)) as IRegistrationManager;

                // Get PcDr EULA value
                string isEulaAccpeted = dataStore.GetAppSettingsValueAsync(EAppSetting.Privacy).ConfigureAwait(false).GetAwaiter().GetResult().ToString().ToLower();
                // The access token is fetched first because the passcode lookup on the next line
                // needs it; both calls block until their tasks finish.
                string accessToken = myAccount.GetAccessTokenAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                TorritixConnectDetails connectDetails=regMgr.GetTorritixConnectPasscodeAsync(accessToken).ConfigureAwait(false).GetAwaiter().GetResult();
                // IsOpenCase is false both when no connection details came back and when the
                // status is unset, so only an explicit true status reports an open case; with no
                // details the Passcode entry below is null as well.
                bool isOpenCase = (connectDetails!=null && connectDetails.TorritixConnectStatus.HasValue) ? connectDetails.TorritixConnectStatus.Value : false;
                // Set the passcode to response model
                getPasscodeResponse.MessageHeader.Message.Add("Passcode",connectDetails?.Passcode);
                Logger.Info("IsEulaAccpeted: " + isEulaAccpeted.ToString());
                // PcDrEula is sent as a lowercased string, so a stored "True" reaches the client
                // as "true" rather than as a boolean.
                getPasscodeResponse.MessageHeader.Message.Add("PcDrEula", isEulaAccpeted);
                getPasscodeResponse.MessageHeader.Message.Add("IsOpenCase", isOpenCase);
                // Send the message 
                MessageRouter.SendMessageToExternalClient(getPasscodeResponse);
            }
            catch (Exception ex)
            {
                // Passing the exception itself rather than its Message logs its full text,
                // including the stack trace.
                Logger.Error("Exception occurred in while processing InitExtension request: " + ex + " ");
                SendAckMessageOnErrorToExternalClient(message);
            }
        }
    }
}
