/*
 * Handles the home page init-extension request and then runs a one-time background check for a
 * product update. Invoke first resets the processor's sent flag and event. It reads the request's
 * Action to decide whether the reply is a redirect to the Home page, builds the reply through the
 * init-extension helper, sends it, and only then signals the event and sets the flag. The update
 * check runs on a thread-pool task and needs admin rights, an accepted upgrade preference and a UI
 * that is not busy. It sends a CheckForUpdate message to the UI only when a newer version is
 * found.
 */
namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Versioning;
    using System.Threading.Tasks;
    using Torritix.DordeTor.Client.AgentContracts;
    using Torritix.DordeTor.Client.AutoUpdateUtilities;
    using Torritix.DordeTor.Client.DomainModel;
    using Torritix.DordeTor.Client.Logger;
    using Torritix.DordeTor.Client.MessageRouter;
    using Torritix.DordeTor.Client.MessageRouter.Handler;
    using Torritix.DordeTor.Client.ServiceRegistry;
    using Torritix.DordeTor.Client.Utilities;
    using Torritix.DordeTor.Client.Utilities.Contracts;

    /// <summary>
    /// Handles the init extension message from client
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class UIHomePageInitExtensionHandler : BaseHandler
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(UIHomePageInitExtensionHandler));
        private readonly IPluginResolver _pluginResolver;
        private readonly IInitExtensionHelper InitExtensionHelper;
        private readonly IUICoreProcessor UICoreProcessor;
        private readonly IMessageRouterManager messageRouter;
        private readonly IAutoUpdate _autoUpdate;
        private readonly IRegistryUtility _registryUtility;
        private readonly IServiceWindowLauncher _serviceWindowLauncher;

        #region Public Constructor

        /// <summary>
        /// Invoked by the plug-in framework
        /// </summary>
        /// <param name="pluginResolver"></param>
        /// <param name="messageRouterManager"></param>
        /// <param name="initExtensionHelper"></param>
        /// <param name="uICoreProcessor"></param>
        /// <param name="autoUpdate"></param>
        /// <param name="registryUtility"></param>
        /// <param name="serviceWindowLauncher"></param>
        public UIHomePageInitExtensionHandler(IPluginResolver pluginResolver, IMessageRouterManager messageRouterManager, IInitExtensionHelper initExtensionHelper, IUICoreProcessor uICoreProcessor, IAutoUpdate autoUpdate, IRegistryUtility registryUtility, IServiceWindowLauncher serviceWindowLauncher)
        : base(messageRouterManager)
        {
            _pluginResolver = pluginResolver;
            InitExtensionHelper = initExtensionHelper;
            UICoreProcessor = uICoreProcessor;
            this.messageRouter = messageRouterManager;
            _autoUpdate = autoUpdate;
            this._registryUtility = registryUtility;
            this._serviceWindowLauncher = serviceWindowLauncher;
        }

        /// <summary>
        /// The plugin is resolved again on every read rather than cached, and it is null if the
        /// resolver's result is not an ISharedPlugin.
        /// </summary>
        public ISharedPlugin SharedPlugin
        {
            get { return _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ISharedPlugin)) as ISharedPlugin; }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Processes InitExtension Request from client
        /// </summary>
        /// <param name="message">InitExtension message</param>
        public override void Invoke(BaseModel message)
        {
            try
            {
                // The flag and a fresh unsignaled event are set before the reply is built, so
                // anything checking them during this call sees the reply as not yet sent.
                UICoreProcessor.IsInitUiExtnSent = false;
                UICoreProcessor.InitUiExtnAutoReset = new AutoResetEvent(false);
                bool isSelfHealAction = HardwareStatusForCriticalAndWarningAlert(message);
                BaseModel initExtensionMessageToBeSent = ConstructInitExtensionMessage(message, isSelfHealAction);

                MessageRouter.SendMessageToExternalClient(initExtensionMessageToBeSent);
                Logger.Info(string.Format("Response sent for MessageID-{0} and Command-{1}", message.MessageHeader.MessageID, message.MessageHeader.Command));

                // Set runs only after the send succeeded. If building or sending throws, the event
                // stays unsignaled and the flag stays false while the catch sends an error ack.
                UICoreProcessor.InitUiExtnAutoReset?.Set();
                UICoreProcessor.IsInitUiExtnSent = true;

                // The update check is started without awaiting, so its several blocking calls
                // never delay the init reply. Exceptions inside its try block are only logged.
                _ = Task.Run(CheckForAutoUpdate);
                Logger.Debug("Init extension message sent");
            }
            catch (Exception exception)
            {
                Logger.Error($"Exception occurred in while processing InitExtension request: {exception} ");
                SendAckMessageOnErrorToExternalClient(message);
            }
        }

        /// <summary>
        /// Invokes when SA console starts
        /// </summary>
        public void CheckForAutoUpdate()
        {
            var centralDataStore = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            
            // Users without admin rights skip the whole check, including the install-details and
            // preference lookups below.
            if (!this._serviceWindowLauncher.CheckAdminPrivilegesForCurrentUser())
            {
                Logger.Info("User don't have admin rights so not proceeding with manual upgrade check.");
                return;
            }
             
            // This blocks on the async call, with ConfigureAwait(false) keeping the continuation
            // off any captured context. The project type is passed on as a string to the update
            // check.
            var projectType = centralDataStore.GetInstallDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult().ProjectType;

            // Check whether the user allows auto upgrade
            var isAutoUpgradeAllowed = SharedPlugin.IsAutoUpgradeAllowedAsync().GetAsyncResult();

            if(!isAutoUpgradeAllowed)
            {
                Logger.Info("User has not accepted the install update preference so not proceeding with manual upgrade check.");
                return;
            }

            try
            {
                // The message is a request from the internal plugin to the UI with no ack
                // required. MessageID and Command are fixed strings that identify it.
                BaseModel checkForUpdateMessage = new BaseModel
                {
                    MetaData = new MetaData
                    {
                        Source = EClientSource.InternalPlugin,
                        Target = EClientSource.UI,
                        MessageType = EMessageType.REQUEST,
                        AckRequired = false
                    },
                    MessageHeader = new MessageHeader
                    {
                        MessageID = "ManualUpgrade",
                        Command = "CheckForUpdate",
                        Status = true
                    }
                };
                
                checkForUpdateMessage.MessageHeader.Message = new Dictionary<string, object>();

                var proxy = centralDataStore.GetProxyAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                // Check if UI got busy after invoking CheckForAuto().
                // If busy it will not make the CheckForUpdate since it will get CheckForUpdate as message .
                if (centralDataStore.IsUIBusyAsync().ConfigureAwait(false).GetAwaiter().GetResult())
                {
                    Logger.Info("since UI is busy not doing manual upgrade check");
                    return;
                }

                // The dictionary always gets both keys, but the message is sent only when an
                // update was found; otherwise it is dropped.
                bool isUpdateAvailable = IsUpdateAvailable(proxy, centralDataStore, out var availableVersion , projectType.ToString());
                checkForUpdateMessage.MessageHeader.Message.Add("IsUpdateAvailable", isUpdateAvailable);
                checkForUpdateMessage.MessageHeader.Message.Add("AvailableVersion", availableVersion);
                if (isUpdateAvailable)
                {
                    // This uses the router field passed to the constructor rather than the base
                    // class's MessageRouter property.
                    messageRouter.SendMessageToExternalClient(checkForUpdateMessage);
                }
                Logger.Info($"Response sent for MessageID = {checkForUpdateMessage.MessageHeader.MessageID}, and Command = {checkForUpdateMessage.MessageHeader.Command}");
            }
            catch (Exception exception)
            {
                Logger.Error("Exception occured while processing autoUpdateCheck" + exception.Message);
            }
        }

        #endregion

        #region HelperMethods
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        private bool IsUpdateAvailable(Proxy currentproxyDetails, ICentralDataStore centralDataStore, out string availableVersion , string projectType)
        {
            availableVersion = "";
            // UIConstants.IsAutoUpdateCheckDone is shared static state. The first call sets it
            // before checking, so later calls return false at once even if the first check found
            // nothing or threw.
            if (UIConstants.IsAutoUpdateCheckDone)
            {
                return false;
            }
            UIConstants.IsAutoUpdateCheckDone = true;
            string version = centralDataStore.GetInstallDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult().Version.ToString();
            //Increment release version no by 1.
            if (centralDataStore.GetAppSettingsValueAsync(EAppSetting.OverrideAutoUpdateReleaseVersion).ConfigureAwait(false).GetAwaiter().GetResult().ToString() == "true" && !string.IsNullOrEmpty(version))
            {
                string[] versionParts = version.Split('.');
                versionParts[3] = Convert.ToString(Convert.ToInt32(versionParts[3]) + 1);
                version = string.Join(".", versionParts);
            }
            // The check receives the installed (possibly raised) version, the project type, the
            // version stored in the registry under UIConstants.Version, and the proxy converted to
            // a WebProxy.
            var result = _autoUpdate.CheckForAutoUpdate(version, projectType , _registryUtility.GetPropertyValue(UIConstants.Version, null), ProxyUtility.ConvertProxyToWebProxy(currentproxyDetails));
            if (result && AutoUpdateConstants.ProductToBeInstalled != null)
            {
                // The available version is read from the shared
                // AutoUpdateConstants.ProductToBeInstalled left by the update check and formatted
                // as major.minor.build.revision.
                availableVersion = $"{AutoUpdateConstants.ProductToBeInstalled.Version.MajorVersion}.{AutoUpdateConstants.ProductToBeInstalled.Version.MinorVersion}.{AutoUpdateConstants.ProductToBeInstalled.Version.BuildNumber}.{AutoUpdateConstants.ProductToBeInstalled.Version.Revision}";
            }
            return result;
        }

        private BaseModel UpdateResponse(BaseModel request, bool isAction)
        {
            // The reply starts from the base handler's default response. The empty dictionary
            // created next is kept only in the redirect branch.
            BaseModel initExtnResponse = GetDefaultResponse(request);
            initExtnResponse.MessageHeader.Message = new Dictionary<string, object>();

            // The helper builds the actual init-extension payload, and only its message dictionary
            // is used below.
            BaseModel initExtnResponseData = this.InitExtensionHelper.ConstructInitExtensionMessage(MessageRouter, null, false, request);

            // For a Skip or NotNow action the reply becomes a Redirect command whose Page is Home
            // and whose Data holds the payload dictionary nested inside. Otherwise the payload
            // dictionary itself becomes the reply body, with a Page key set to null.
            if (isAction)
            {
                initExtnResponse.MessageHeader.Command = UIConstants.Redirect;
                initExtnResponse.MessageHeader.Message.Add(ERedirectToPage.Page.ToString(), EUIPage.Home.ToString());
                initExtnResponse.MessageHeader.Message.Add(ERedirectToPage.Data.ToString(), initExtnResponseData.MessageHeader.Message);
            }
            else
            {
                initExtnResponse.MessageHeader.Message = initExtnResponseData.MessageHeader.Message;
                initExtnResponse.MessageHeader.Message.Add(ERedirectToPage.Page.ToString(), null);
            }

            return initExtnResponse;
        }

        #region Init-Extensiom helper Methods

        /// <summary>
        /// Returns true only when the request's Action matches Skip or NotNow, ignoring case. A
        /// missing dictionary, missing key, null or empty value, or any other text gives false.
        /// </summary>
        private bool HardwareStatusForCriticalAndWarningAlert(BaseModel request)
        {
            bool isSelfHealAction = false;
            if (request.MessageHeader.Message == null)
            {
                return isSelfHealAction;
            }

            string? action = request.MessageHeader.Message.TryGetValue(UIConstants.Action, out var actionValue) && actionValue != null ? actionValue.ToString() : string.Empty;

            if (string.IsNullOrEmpty(action))
            {
                return isSelfHealAction;
            }

            else if (action.Equals(UIConstants.Skip, StringComparison.InvariantCultureIgnoreCase))
            {
                isSelfHealAction = true;
                var centralDataStore = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
                // For Skip, the user's skip flag in alerts is stored as false in the central data
                // store before the reply is built.
                centralDataStore.UpdateUserSkipInAlertsAsync(false).ConfigureAwait(false).GetAwaiter().GetResult();
            }
            else if (action.Equals(UIConstants.NotNow, StringComparison.InvariantCultureIgnoreCase))
            {
                isSelfHealAction = true;
            }

            return isSelfHealAction;
        }

        private BaseModel ConstructInitExtensionMessage(BaseModel request, bool isAction)
        {
            return UpdateResponse(request, isAction);
        }

        #endregion Init-Extensiom helper Methods

        #endregion HelperMethods
    }
}
