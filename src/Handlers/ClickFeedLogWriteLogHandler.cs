/*
 * Writes a click-feed entry sent by the UI into a data folder under the install's program data
 * directory. Invoke reads the optional Log text and the IsApplicationClose flag from the message
 * payload. It then resolves the central data store to look up install details, builds the folder
 * path from them, and passes everything to the click-feed utility. A successful write sends no
 * reply; only a failure sends an error acknowledgement.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.SystemInformation;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.Utilities.Contracts;
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;


namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers
{
    [SupportedOSPlatform("windows")]
    #region ClickFeedLogWriteLogHandler
    /// <summary>
    /// Handles the logging request from UI and write the logs in file.
    /// </summary>
    public class ClickFeedLogWriteLogHandler : BaseHandler
    {
        private readonly IPluginResolver _pluginResolver;
        private readonly IClickFeedUtility _clickFeedUtility;
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ClickFeedLogWriteLogHandler), null);

        /// <summary>
        /// Initializes a new <see cref="ClickFeedLogWriteLogHandler"/>
        /// </summary>
        /// <param name="messageRouterManager"></param>
        public ClickFeedLogWriteLogHandler(IPluginResolver pluginResolver, IClickFeedUtility clickFeedUtility, IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {
            _pluginResolver = pluginResolver;
            _clickFeedUtility = clickFeedUtility;
        }

        /// <summary>
        /// Invokes the handler
        /// </summary>
        /// <param name="message"></param>
        #region Implementation of IHandler
        public override void Invoke(BaseModel message)
        {
            try
            {
                Logger.Info($"Request received from client: {message.MetaData.Source} for : {message.MessageHeader.MessageID}-{message.MessageHeader.Command}");
                string logText;
                // A missing Log key does not fail the request; the utility is still called, with
                // an empty string.
                var hasLog = message.MessageHeader.Message.TryGetValue("Log", out var logValue);
                logText = hasLog ? logValue.ToString() : string.Empty;
                // When the key is absent the default text False is used. Convert.ToBoolean accepts
                // True or False in any case, so "true" gives true, while text such as "yes" throws
                // a FormatException into the catch.
                string IsApplicationClose = message.MessageHeader.Message.ContainsKey("IsApplicationClose") ? message.MessageHeader.Message["IsApplicationClose"].ToString() : "False";
                // This flag from IsApplicationClose is what becomes the isPageView argument of the
                // write below.
                bool isPageView = Convert.ToBoolean(IsApplicationClose);
                // A null store from the as-cast makes the next line throw into the catch.
                ICentralDataStore centralDataStore = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
                // Blocks on the lookup; a null result makes the ProgramDataDir access on the next
                // line throw before anything is written.
                InstallDetails installDetails = centralDataStore.GetInstallDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                string folderPath = FolderPath.GetFolderPath(EFeaurePath.SADataPath, installDetails.ProgramDataDir);
                _clickFeedUtility.WriteCoreClickFeedData(logText.ToString(), folderPath, isPageView);
            }
            catch (Exception ex)
            {
                // The error is logged before the acknowledgement is sent, the reverse of the order
                // in the ChatBot handler.
                Logger.Error("Exception occurred in while processing Save request " + ex.Message);
                SendAckMessageOnErrorToExternalClient(message);
            }
        }
        #endregion
    }
    #endregion
}
