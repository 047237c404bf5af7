/*
 * Hosts the UI agent as a plugin. On start it builds a dependency container and resolves the
 * router, web, socket and diagnostic services from it. Then, on a pool thread, it starts the web
 * server, subscribes to warranty, scheduler and IoT response events, and replays pending scheduler
 * jobs as internal commands. The agent and the container sit in static properties, so every
 * instance reads whatever the last constructor and the last OnStartPlugin set, while other plugins
 * are looked up through PluginResolver on each use rather than cached. Most IUIPlugin methods wrap
 * their work in Task.Run, log and swallow exceptions, and several start further tasks they do not
 * wait for, so a completed returned task does not mean the work is done. Members that use
 * MessageRouter, PluginResolver or DependencyContainer need OnStartPlugin to have run first.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.AutoUpdateUtilities.Contracts;
using Torritix.DordeTor.Client.DiagsHelper;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.Logger.Impl;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.Plugin.UICore.CDM;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers.Notification;
using Torritix.DordeTor.Client.Plugin.UICore.HardwareDiagnostics;
using Torritix.DordeTor.Client.Plugin.UICore.OsRecovery;
using Torritix.DordeTor.Client.Plugin.UICore.WebServer;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.Utilities.Contracts;
using Torritix.DordeTor.Client.WebSocketServer;
using DCF.Interfaces;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;


namespace Torritix.DordeTor.Client.Plugin.UICore
{
    /// <summary>
    /// Plugin implementation for the UI agent.
    /// </summary>
    [SupportedOSPlatform("windows")]
    [Plugin(PluginId,
      PluginName,
      Version = PluginVersion)]
    [Descriptor(Description = PluginDesc)]
    [Publisher(Name = PublisherCompany, Website = PublisherWebsite, Support = PublisherSupport)]
    [PublishedUnelevatedInterface(typeof(IUIPlugin))]
    [PluginRequires(Id = "{7c9e6679-7425-40de-944b-e07fc1f90ae7}", Version = "1.0")]
    [PluginRequires(Id = "{90fc112c-d4d6-48f7-8388-17bd13e16a38}", Version = "1.0")]
    [PluginRequires(Id = "{fbe3f4b8-4ca0-45ee-bfc4-042defafa9cc}", Version = "1.0")]
    [PluginRequires(Id = "{120ac668-64cc-4ff5-9531-ce66a31aaed4}", Version = "1.0")]
    [PluginRequires(Id = "{2cf927b4-66b1-43e0-b519-ef47cd77ab05}", Version = "1.0")]
    [PluginRequires(Id = "{E7BB762A-6D6E-49BD-BBB8-14A8151288E9}", Version = "1.0")]
    public class UIPlugin : IUIPlugin
    {
        /// <summary>
        /// Logger utility instance.
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(UIPlugin));

        /// <summary>
        /// PluginName - "UIAgent Plugin".
        /// </summary>
        private const string PluginName = "UIAgent Plugin";

        /// <summary>
        /// PluginVersion - "1.0".
        /// </summary>
        private const string PluginVersion = "1.0";

        /// <summary>
        /// PluginId - "{73bc2b08-24b1-4c6b-b4fc-2fe2d110ae84}"
        /// </summary>
        private const string PluginId = "{73bc2b08-24b1-4c6b-b4fc-2fe2d110ae84}";

        /// <summary>
        /// PluginDesc - "UIAgent Plugin for DordeTor.".
        /// </summary>
        private const string PluginDesc = "UIAgent Plugin for DordeTor.";

        /// <summary>
        /// PublisherCompany - "Torritix Inc."
        /// </summary>
        private const string PublisherCompany = "Torritix Inc.";

        /// <summary>
        /// PublisherWebsite - "https://torritix.com"
        /// </summary>
        private const string PublisherWebsite = "https://torritix.com";

        /// <summary>
        /// PublisherSupport - "DordeTor Client"
        /// </summary>
        private const string PublisherSupport = "DordeTor Client";

        /// <summary>
        /// UIAgent instance
        /// </summary>
        public static IAgent UIAgent { get; set; }

        /// <summary>
        /// IsServerRunning instance
        /// </summary>
        public static bool IsServerRunning { get; set; } = false;

        /// <summary>
        /// _webServerManager instance
        /// </summary>
        private IWebServerManager _webServerManager;

        /// <summary>
        /// Becomes true once the server thread has been started and is never reset to false. It
        /// records that the thread was launched, not that the server is listening.
        /// </summary>
        private bool _webServerStarted = false;

        /// <summary>
        /// Dependency container instance
        /// </summary>
        public static IServiceProvider DependencyContainer { get; set; }

        /// <summary>
        /// Filled from the container in OnStartPlugin, like the service properties below it. Each
        /// stays null until then, and every handler and IUIPlugin method that routes messages or
        /// resolves plugins depends on them.
        /// </summary>
        public IMessageRouterManager MessageRouter { get; set; }

        public IWebSocketServerManager WSSServer { get; set; }

        public IPluginResolver PluginResolver { get; set; }

        public IHardwareDiagsProcessor HardwareDiagsProcessor { get; set; }

        public IInitExtensionHelper InitExtensionHelper { get; set; }
        public IUICoreProcessor UICoreProcessor { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UIPlugin" /> class.
        /// </summary>
        /// <param name="agent"></param>
        public UIPlugin(IAgent agent)
        {
            // UIAgent is static, so constructing another instance replaces the agent seen by every
            // instance and by pool tasks already running.
            UIAgent = agent;
        }

        #region IPlugin Implementation

        public AgentPluginInfo GetAgentPluginInfo()
        {
            // Builds the descriptor from the same constants the class attributes use.
            // PluginApiVersion reuses PluginVersion, and new Guid parses the braced PluginId
            // string.
            return new AgentPluginInfo()
                       {
                           PluginName = PluginName,
                           PluginGuid = new Guid(PluginId),
                           PluginVersion = PluginVersion,
                           PluginDescription = PluginDesc,
                           PluginApiVersion = PluginVersion,
                           PluginEnabled = true
                       };
        }

        /// <summary>
        /// Invoked when the Plugin has been loaded.
        /// </summary>
        public void OnStartPlugin()
        {
            string serviceName = UIAgent.ServiceName;
            Logger.Info(serviceName + " UI Plugin Started.");            
            // The container must exist before the lookups below. GetService returns null for a
            // service that is not registered, and that null only surfaces when the member is first
            // used.
            DependencyContainer = UIServiceContainer.InitializeDependencies;           
            MessageRouter = DependencyContainer.GetService<IMessageRouterManager>();
            PluginResolver = DependencyContainer.GetService<IPluginResolver>();
            HardwareDiagsProcessor = DependencyContainer.GetService<IHardwareDiagsProcessor>();
            InitExtensionHelper = DependencyContainer.GetService<IInitExtensionHelper>();
            UICoreProcessor = DependencyContainer.GetService<IUICoreProcessor>();
           _webServerManager = DependencyContainer.GetService<IWebServerManager>();
            WSSServer = DependencyContainer.GetService<IWebSocketServerManager>();
            // The start flow runs on a pool thread and is not awaited. OnStartPlugin therefore
            // returns, and logs completion, before the web server is up or any event is
            // registered, and an exception thrown inside the flow stays in this unobserved task.
            Task.Run(() =>
            {
                // initiate web server first
                StartUIPlugin();
            });

            Logger.Debug("Completed OnStart UI Plugin event.");
        }

        /// <summary>
        /// Perform start flow
        /// This method is used to initialize the UI Server, Register Warranty entitlement events, and re-register for scheduler events.
        /// </summary>
        private void StartUIPlugin()
        {
            // The web server thread is started before the event subscriptions.
            // ReregisterSchedulerEvents has no try/catch, so an exception there ends this flow and
            // IotResponseEvent is never reached.
            StartWebServer();
            RegisterWarrantyChangedEvent();
            ReregisterSchedulerEvents();
            IotResponseEvent();
        }

        /// <summary>
        /// Start Web Server
        /// </summary>
        public bool StartWebServer()
        {
         
            try
            {
                
                Logger.Info("Trying to start WebServer UI");
                // StartServer runs on its own background thread, which does not keep the process
                // alive at shutdown. An exception inside StartServer happens on that thread and is
                // not caught by the catch below.
                var thread = new Thread(new ThreadStart(() =>
                {
                    this._webServerManager.StartServer();
                }))
                {
                    IsBackground = true
                };
                thread.Start();
                
                Logger.Info("Initialized the UI Server.");
                // Set right after Start returns, so true means the thread was launched rather than
                // that StartServer succeeded. Once set, later calls also return true even if their
                // own start fails.
                _webServerStarted = true;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured while starting web server " + ex.Message);
            }
            return _webServerStarted;
        }

        /// <summary>
        /// This is used to do reregistration of events for scheduler upon service restart
        /// </summary>
        private void ReregisterSchedulerEvents()
        {
            // The as cast yields null if the resolved plugin is not an IScheduler, and the first
            // check below then throws. Each of the four checks blocks on its async result and acts
            // on its own, so up to three internal commands and one event registration can follow.
            var iScheduler = PluginResolver.GetInternalPlugin(UIAgent, typeof(IScheduler)) as IScheduler;
            // A pending MigrationEventNotification job is replayed by sending the
            // MigrationRemindMeLater command, using the enum member's name string as the message
            // id.
            if (iScheduler.IsScheduledCriteriaAvailableAsync(EScheulerJobEventName.MigrationEventNotification.ToString()).ConfigureAwait(false).GetAwaiter().GetResult())
            {
                var dcfCommand = new BaseCommand()
                {
                    MessageId = nameof(EScheulerJobEventName.MigrationRemindMeLater)
                };
                MessageRouter.ProcessInternalRequest(dcfCommand);
            }

            // A pending EraseEventNotification job leads to the MigrationEraseNotification
            // command, not to a command with the same name as the job.
            if (iScheduler.IsScheduledCriteriaAvailableAsync(EScheulerJobEventName.EraseEventNotification.ToString()).ConfigureAwait(false).GetAwaiter().GetResult())
            {
                var dcfCommand = new BaseCommand()
                {
                    MessageId = nameof(EScheulerJobEventName.MigrationEraseNotification)
                };
                MessageRouter.ProcessInternalRequest(dcfCommand);
            }

            // Here the checked job name and the replayed command id are the same member,
            // CachedEnumeration.
            if (iScheduler.IsScheduledCriteriaAvailableAsync(nameof(EScheulerJobEventName.CachedEnumeration)).ConfigureAwait(false).GetAwaiter().GetResult())
            {
                var dcfCommand = new BaseCommand()
                {
                    MessageId = nameof(EScheulerJobEventName.CachedEnumeration)
                };
                MessageRouter.ProcessInternalRequest(dcfCommand);
            }

            // This job is not replayed as a command. Instead RemoveIotRequestID is subscribed, so
            // when HandleForIotRequestIdClean is raised the stored IoT request id is deleted.
            if (iScheduler.IsScheduledCriteriaAvailableAsync(nameof(EScheulerJobEventName.HandleForIotRequestIdClean)).ConfigureAwait(false).GetAwaiter().GetResult())
            {
                UIAgent.RegisterForEvent(nameof(EScheulerJobEventName.HandleForIotRequestIdClean), RemoveIotRequestID);
            }
        }
        /// <summary>
        /// Deletes the IotRequestId app setting that IotResponseEvent saves. It blocks on the
        /// delete and logs any failure rather than rethrowing it, since it runs as an event
        /// handler.
        /// </summary>
        private void RemoveIotRequestID(object sender, EventManagerArgs e)
        {
            try
            {
                var centalDataStore = PluginResolver.GetInternalPlugin(UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
                centalDataStore.DeleteDeploymentDetailsAsync(EAppSetting.IotRequestId).ConfigureAwait(false).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred while removing iot request id" + ex.Message);
            }
        }
        /// <summary>
        /// This method is used to register Warranty Changed Event
        /// </summary>
        private void RegisterWarrantyChangedEvent()
        {
            Logger.Debug("Registering for Warranty Changed Event");
            try
            {
                // WarrantyChangedEvent is called with the event's EventManagerArgs. Only the
                // registration is guarded here; failures inside the handler are caught there.
                UIAgent.RegisterForEvent(nameof(ECentralDataStoreEvents.WarrantyEntitlementsChanged), WarrantyChangedEvent);                
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while executing RegisterWarrantyChangedEvent : " + ex.Message);
            }
            
        }

        /// <summary>
        /// This method is used to handler for warranty changed event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WarrantyChangedEvent(object sender, EventManagerArgs e)
        {
            Logger.Debug("Triggering Warranty Changed Event");
            try
            {
                // The as cast gives null for a Tag of any other type. The property read on the
                // next line then throws, and the catch below logs it.
                WarrantyChangeDetails exclusiveEntitlementDetails = e.Tag as WarrantyChangeDetails;

                if (exclusiveEntitlementDetails.IsExclusiveEntitlementChanged)
                {
                    List<WarrantyDetails> newWarrantyList = exclusiveEntitlementDetails?.NewWarrantyList;
                    // Banners are pushed only when there is at least one new warranty and the
                    // central data store reports the UI as connected; otherwise the change is
                    // dropped.
                    if (newWarrantyList != null && newWarrantyList.Count > 0 && IsUIConnected())
                    {
                        ProcessCDMWarrantyChangeAction(newWarrantyList);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while executing WarrantyChangedEvent : " + ex.Message);
            }
        }

        /// <summary>
        /// Process warranty changed event in UIPlugin
        /// </summary>
        /// <param name="newWarrantyList"></param>
        private void ProcessCDMWarrantyChangeAction(List<WarrantyDetails> newWarrantyList)
        {
            // One CDMEntitlement is made per warranty whose ServiceLevelCode equals the CDM member
            // name, ignoring case. For example, two such entries give two loop passes and two
            // banner messages. A null ServiceLevelCode throws and is caught in
            // WarrantyChangedEvent.
            var cdmEntitlement = newWarrantyList.Where(newWarranty =>
                    newWarranty.ServiceLevelCode.Equals(nameof(EExclusiveEntitlementType.CDM), StringComparison.InvariantCultureIgnoreCase))
                .Select(newWarranty => new CDMEntitlement()).ToList();

            foreach (var entitlement in cdmEntitlement)
            {
                // The store, warranty and policy plugins are resolved again on each pass, and the
                // entitlement value itself is not read in the loop body.
                var centralDataStore = PluginResolver.GetInternalPlugin(UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
                var warranty = PluginResolver.GetInternalPlugin(UIAgent, typeof(IWarranty)) as IWarranty;
                var iPolicy = PluginResolver.GetInternalPlugin(UIAgent, typeof(IPolicyManager)) as IPolicyManager;

                // Form the Banner Details event to send to UI so UI can update the scans accordingly
                if (iPolicy.GetFeatureStateAsync(EFeatureName.DisplayBannersInUI).ConfigureAwait(false).GetAwaiter().GetResult())
                {
                    // BannerDetailsResponse fills the response model before it is sent, so these
                    // three steps must stay in this order.
                    var bannerDetails = UiPluginHelper.FormBaseModelReponseToUI(UIPluginCommandTable.BannerDetailsResponse);
                    UIEntitlementUtilityHelper.BannerDetailsResponse(bannerDetails, centralDataStore, UICoreProcessor, warranty, iPolicy, true);
                    Logger.Debug("Sending Banner details response to Controller");
                    MessageRouter.SendMessageToExternalClient(bannerDetails);  // to notify banners and support in CDM mode
                }
            }
        }

        /// <summary>
        /// Is UI Connected
        /// </summary>
        /// <returns></returns>
        private bool IsUIConnected()
        {
            // Blocks the calling thread on the async connection check. An unresolved store gives
            // null and a NullReferenceException, which WarrantyChangedEvent catches.
            var centralDataStore = PluginResolver.GetInternalPlugin(UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            return centralDataStore.IsUIConnectedAsync().ConfigureAwait(false).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Subscribes IOT_ResponseEvent to the IoT plugin. If a notification was clicked within the
        /// last two hours, it also opens an IOTAction job under a new request id and stores that id
        /// as IotRequestId, which RemoveIotRequestID later deletes.
        /// </summary>
        public void IotResponseEvent()
        {
            try
            {
                var iotPlugin = PluginResolver.GetInternalPlugin(UIAgent, typeof(IIotPlugin)) as IIotPlugin;
                var iCentralDataStore = PluginResolver.GetInternalPlugin(UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
                string timeStampString = iCentralDataStore.GetAppSettingsValueAsync(EAppSetting.IotNotificationClickTimeStamp).ConfigureAwait(false).GetAwaiter().GetResult();// Came from IOT Notification Toast Notificiation
                // An empty or missing setting maps to DateTime.MinValue, meaning no recent click.
                // A non-numeric value makes Convert.ToInt64 throw, and because that happens before
                // the subscription lines, the handler is then not subscribed at all.
                var timeStamp = string.IsNullOrEmpty(timeStampString) ? DateTime.MinValue :
                    Convert.ToInt64(timeStampString).ConvertToSystemDateTimeFromUnixTimeStamp();
                // Removing before adding keeps exactly one subscription of this handler when the
                // method runs more than once, since removing a handler that is not attached does
                // nothing.
                iotPlugin.ResponseEvent -= IOT_ResponseEvent;
                iotPlugin.ResponseEvent += IOT_ResponseEvent;
                // For a click at 10:00, a check at 11:30 passes because 12:00 is not earlier than
                // now. A check at 12:30 fails, and no job or request id is created.
                if (timeStamp != DateTime.MinValue && timeStamp.AddHours(2) >= DateTime.Now)
                {
                    var requestId = Guid.NewGuid().ToString();
                    Logger.Info("Request id is " + requestId);
                    // The job is recorded in HandlerUtilities, whose in-progress job details
                    // IOT_ResponseEvent passes to the router along with each response.
                    HandlerUtilities.AddJobDetails($"{requestId}", EApiMessageId.IOTAction);
                    iCentralDataStore.SaveAppSettingValueAsync(EAppSetting.IotRequestId, requestId);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred in iot response event" + ex.Message);
            }
        }
        public void IOT_ResponseEvent(object sender, MessageResponse messageResponse)
        {
            try
            {
                // Responses that are null or carry no RequestDetails are ignored. The rest go to
                // the router together with the current in-progress job details.
                if (messageResponse != null)
                {
                    if (messageResponse.RequestDetails != null)
                    {
                        MessageRouter.ProcessInternalResponse(messageResponse, HandlerUtilities.GetJobDetailsInProgress());
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception occurred in while listening Start request for UI {ex.Message} ");
            }
        }
        #endregion IPlugin Implementation
        /// <summary>
        /// Invoked when the Plugin has been stopped.
        /// </summary>
        public void OnStopPlugin()
        {
            // Stopping runs on a pool thread and is not awaited, so OnStopPlugin returns before
            // either server has stopped. The null checks cover a stop that arrives before
            // OnStartPlugin resolved the servers, and the socket server is stopped before the web
            // server.
            Task.Run(() =>
            {
                if (WSSServer is not null)
                {
                    WSSServer.StopServer();
                }
                if (this._webServerManager != null)
                {
                    this._webServerManager.StopServer();
                }
                Logger.Info("Stopping " + UIAgent.ServiceName + " started");
            });
        }

        #region IUIPlugin Implementation

        /// <inheritdoc/>
        public event EventHandler<bool> OnPrivacySettingsChanged;

        /// <inheritdoc/>
        public event EventHandler<IList<ScheduleScan>> OnScheduleScanSettingsChanged;

        /// <inheritdoc/>
        public event EventHandler<Proxy> OnProxySettingsChanged;

        /// <inheritdoc/>
        public Task RaisePrivacySettingsChangedEventAsync(bool currentSetting)
        {
            // Handlers run on a pool thread, not the caller's. The null-conditional Invoke makes
            // raising with no subscribers a no-op, and an exception from a handler faults the
            // returned task.
            return Task.Run(() =>
            {
                this.OnPrivacySettingsChanged?.Invoke(this, currentSetting);
            });
        }

        /// <inheritdoc/>
        public Task RaiseProxySettingsChangedEventAsync(Proxy currentSetting)
        {
            // Raised the same way as the privacy event, passing the proxy object through
            // unchanged.
            return Task.Run(() =>
            {
                this.OnProxySettingsChanged?.Invoke(this, currentSetting);
            });
        }

        /// <inheritdoc/>
        public Task RaiseScheduleScanSettingsChangedEventAsync(IList<ScheduleScan> currentSetting)
        {
            // Raised the same way, with the caller's list passed to handlers as the same
            // reference.
            return Task.Run(() =>
            {
                this.OnScheduleScanSettingsChanged?.Invoke(this, currentSetting);
            });
        }

        /// <inheritdoc/>
        public Task<EServiceType> GetServiceTypeAsync()
        {
            // Always completes with EServiceType.UI.
            return Task.Run(() =>
            {
                return EServiceType.UI;
            });
        }

        /// <inheritdoc/>
        public Task<string> GetLaunchArgumentsAsync(ClientRequest requestMessage)
        {
            try
            {
                UILaunchArgs uILaunchArgs;
                string diagMode;
                // UiPluginHelper builds the launch args from an empty string, true and null. The
                // result is serialized once for the logged length and again for the returned
                // string.
                uILaunchArgs = UiPluginHelper.GetUILaunchArgs(string.Empty, true, null, out diagMode);
                
                Logger.Debug($"GetLaunchArguments response length : {JsonSerializer.Serialize(uILaunchArgs).Length}");
                return Task.FromResult(JsonSerializer.Serialize(uILaunchArgs));
            }
            catch (Exception ex)
            {
                Logger.Error("Error while getting launchArgs : " + ex.Message + " - StackTrace " + ex.StackTrace);
            }

            // Reached only when building or serializing throws. The caller then gets this fixed
            // text instead of JSON, so the returned string is not always JSON.
            return Task.FromResult("Error: invalid Request");
        }

        /// <inheritdoc/>
        public Task NotifyAsync(BaseCommand eventMessage)
        {
            // Both NotifyAsync overloads only log and do not read the message.
            return Task.Run(() =>
            {
                Logger.Debug("NotifyAsync method executed");
            });
        }

        /// <inheritdoc/>
        public Task NotifyAsync(MessageResponse eventMessage)
        {
            return Task.Run(() =>
            {
                Logger.Debug("NotifyAsync method executed");
            });
        }

        /// <inheritdoc/>
        public Task RunHardwareDiagnosticsAsync(string script,string requestId)
        {
            // The returned task completes once the arguments are set and processing is queued, not
            // when ProcessTTKRequest finishes. Exceptions from processing go to the inner task,
            // which is not awaited.
            return Task.Run(() =>
            {
                Logger.Debug("RunHardwareDiagnostics called from UIPlgin");
             // setting Technician Toolkit Arguments to utility
                HardwareDiagsUtility.TechnicianToolkitArgs =new TechnicianToolkitArgs()
                {
                    Script = script,
                    RequestId=requestId 
                };
		// TechnicianToolkitArgs is assigned before this task is started, so it is in place when
		// ProcessTTKRequest begins. Being static, it is overwritten by the next call.
		System.Threading.Tasks.Task.Run(()=>
                {
                   HardwareDiagsProcessor.ProcessTTKRequest();
                });
            });
        }

        /// <inheritdoc/>
        public Task SendMessageToUIAsync(string operation, object data)
        {
            return Task.Run(() =>
            {
                try
                {
                    // Only the exact, case-sensitive operation "UIActive" does anything; any other
                    // operation completes without effect. A null data throws on ToString, and the
                    // error is logged.
                    if (operation == "UIActive")
                    {
                        var processor = DependencyContainer.GetService<ITakeOverNotificationProcessor>();
                        processor.ProcessRequiredActionForWAC(data.ToString(), false);
                        Logger.Debug("SendMessageToUI called from UIPlgin");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error($" Exception Occured during SendMessageToUI: {ex.Message}");
                }
            });
        }

        /// <inheritdoc/>
        public Task InitiateUIPluginServiceStartFlowAsync(bool isFirstServiceStart)
        {
            // The outer task only resolves the two processors and queues two tasks. It completes
            // before OS recovery or the migration UI launch has run, and those two run in no set
            // order relative to each other.
            return Task.Run(() =>
            {
                IOsRecoveryServiceStartProcessor osRecoveryProcessor = DependencyContainer.GetService<IOsRecoveryServiceStartProcessor>();
                Task.Run(() =>
                {
                    osRecoveryProcessor.ProcessOsRecovery(isFirstServiceStart);
                });

                IAutoLaunchProcessor autoLaunchFlow = DependencyContainer.GetService<IAutoLaunchProcessor>();
                Task.Run(() =>
                {
                    autoLaunchFlow.LaunchMigrationUI(isFirstServiceStart);
                });
            });
        }

        /// <inheritdoc/>
        public Task SaveAndUploadMicroSurveyDetailsAsync(string clickFeedClickStr, string sessionId, string rating, string feedBack)
        {
            return Task.Run(() =>
            {
                try
                {
                    // The sessionId argument is replaced by ApplicationConstants.SessionId, so the
                    // value passed in never reaches the survey file.
                    sessionId = ApplicationConstants.SessionId;
                    var centralDataStore = PluginResolver.GetInternalPlugin(UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
                    // The flag is reset to false first and set to true only when a rating is
                    // given, so a call with an empty rating leaves it false.
                    centralDataStore.SaveAppSettingValueAsync(EAppSetting.IsMicroSurveyDetailsAvailable, "false").ConfigureAwait(false).GetAwaiter().GetResult();

                    if (!string.IsNullOrEmpty(rating))
                    {
                        centralDataStore.SaveAppSettingValueAsync(EAppSetting.IsMicroSurveyDetailsAvailable, "true").ConfigureAwait(false).GetAwaiter().GetResult();
                        WriteMicroSurveyDetailstoJson(rating, feedBack, sessionId);
                    }
                    if (!string.IsNullOrEmpty(clickFeedClickStr))
                    {
                        // The JSON must be an array of ClickFeedLogs. Invalid JSON throws, and the
                        // literal null gives a null list that throws on the next line. Both are
                        // caught below, which also skips the upload.
                        var clickFeedLogs = JsonSerializer.Deserialize<List<ClickFeedLogs>>(clickFeedClickStr);

                        // Entries without a session id get the current one; entries that already
                        // have a session id keep it.
                        foreach (var clickFeed in clickFeedLogs.Where(clickFeed => string.IsNullOrEmpty(clickFeed.sessionid)))
                        {
                            clickFeed.sessionid = ApplicationConstants.SessionId;
                        }

                        var device = centralDataStore.GetDeviceDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                        var warranty = centralDataStore.GetWarrantyAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                        var installDetails = centralDataStore.GetInstallDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                        DependencyContainer.GetService<IClickFeedUtility>().GenerateClickFeedData(clickFeedLogs, device, warranty, installDetails, true);
                    }

                    // The upload starts whether or not a rating or click feed was supplied.
                    var iFileUpload = PluginResolver.GetInternalPlugin(UIAgent, typeof(IFileUpload)) as IFileUpload;
                    iFileUpload.UploadClickFeedAsync(EUploadType.MicroSurvey);
                }
                catch (Exception ex)
                {
                    Logger.Error("An exception occurred during SaveAndUploadMicroSurveyDetails: " + ex.Message);
                }
            });
        }
        /// <summary>
        /// Writes one survey JSON file per call under ProgramDataDir, logs, Survey, named Survey_
        /// followed by the service tag and the local time with six fractional-second digits. Calls
        /// made in different microseconds therefore get different names.
        /// </summary>
        private void WriteMicroSurveyDetailstoJson(string rating, string feedback, string sessionId)
        {
            try
            {
                Logger.Debug("Writting details to JSON");
                var centralDataStore = PluginResolver.GetInternalPlugin(UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
                var device = centralDataStore.GetDeviceDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                MicroSurveyDetails microSurvey = new MicroSurveyDetails
                {
                    Version = PluginVersion,
                    SessionId = sessionId,
                    ServiceTag = device.ServiceTag,
                    Rating = rating,
                    Feedback = feedback,
                    Date_UTC = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
                    SurveyType = "SAActivity",
                    SurveySource = "MicroSurvey"
                };

                // The keys are the enum member names, so renaming an EMicroSurveyDataJson member
                // changes the written field name. Date_UTC is in UTC, while the file name below
                // uses local time.
                var data = new Dictionary<string, string>
                    {
                        { EMicroSurveyDataJson.Version.ToString(), microSurvey.Version },
                        { EMicroSurveyDataJson.SessionId.ToString(), microSurvey.SessionId },
                        { EMicroSurveyDataJson.ServiceTag.ToString(), microSurvey.ServiceTag },
                        { EMicroSurveyDataJson.Rating.ToString(), microSurvey.Rating },
                        { EMicroSurveyDataJson.Feedback.ToString(), microSurvey.Feedback },
                        { EMicroSurveyDataJson.Date_UTC.ToString(), microSurvey.Date_UTC },
                        { EMicroSurveyDataJson.SurveyType.ToString(), microSurvey.SurveyType },
                        { EMicroSurveyDataJson.SurveySource.ToString(), microSurvey.SurveySource }
                    };

                var fileName = $"Survey_{microSurvey.ServiceTag}_{DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-ffffff", CultureInfo.InvariantCulture)}.json";
                var installDetails = centralDataStore.GetInstallDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                var appPath = installDetails.ProgramDataDir;
                var logsFolderPath = Path.Combine(appPath, "logs", "Survey");
                // CreateDirectory also creates missing parent folders such as logs; the Exists
                // check only skips a call that would have no effect.
                if (!Directory.Exists(logsFolderPath))
                {
                    Directory.CreateDirectory(logsFolderPath);
                }

                
                JsonFileWriter.WriteJsonFileData(Path.Combine(logsFolderPath, fileName), data);
            }
            catch (Exception ex)
            {
               Logger.Error("Exception occurred in the method WriteMicroSurveyDetailstoJson: " + ex.Message);
            }
        }


        /// <inheritdoc/>
        public Task<HistorySummary> Get90DayHistorySummaryAsync()
        {
            // Delegates to InitExtensionHelper on a pool thread. There is no catch here, so an
            // exception faults the returned task.
            return Task.Run(() =>
            {
                //Start 90 Days summary for history page
               return InitExtensionHelper.Get90DaysHistorySummary();

            });
        }

        /// <inheritdoc/>
        public Task RestartUIAsync()
        {
            return Task.Run(() =>
            {
                try
                {
                    // Adding either key a second time would throw.
                    var baseCommand = this.GetBaseModel("Terminate", "RestartUI");
                    baseCommand.MessageHeader.Message.Add("Mode", "Normal");
                    baseCommand.MessageHeader.Message.Add("SessionId", ApplicationConstants.SessionId);
                    // Sent as an external request with MessageId Terminate and command RestartUI
                    // from the GetBaseModel call above, plus Normal mode and the current session
                    // id.
                    MessageRouter.ProcessExternalRequest(baseCommand);
                }
                catch (Exception ex)
                {
                    Logger.Error("An exception occured during Restart the UI: " + ex.Message);
                }
            });
        }        

        /// <summary>
        /// Used to close the SAUI
        /// </summary>
        public Task CloseUIAsync()
        {
            return Task.Run(() =>
            {
                try
                {
                    // The UI is closed by sending it the ForceCloseUIHandler message through the
                    // router, rather than by a request built like the one in RestartUIAsync.
                    var apiReponse = UiPluginHelper.FormBaseModelReponseToUI(UIAgentCommandMapping.ForceCloseUIHandler);
                    MessageRouter.SendMessageToExternalClient(apiReponse);
                }
                catch (Exception ex)
                {
                    Logger.Error("An exception occured during Closing the UI: " + ex.Message);
                }
            });
        }

        /// <summary>
        /// Builds an acknowledged request from the UI service to the UI interoperability service.
        /// SequenceNumber is fixed at 1, the session signature comes from the router, and Message
        /// and Progress are new empty dictionaries for the caller to fill.
        /// </summary>
        private BaseModel GetBaseModel(string MessageId, string command)
        {
            var baseCommand = new BaseModel();
            baseCommand.MetaData = new MetaData()
            {
                AckRequired = true,
                MessageType = EMessageType.Request,
                Target = EClientSource.UIInteroperabilityService,
                Source = EClientSource.UIService,
                SessionSignature = MessageRouter.GetClientSession(EClientSource.UIService),
                SequenceNumber = 1,
                Version = "1.0.0"
            };
            baseCommand.MessageHeader = new MessageHeader()
            {
                Command = command,
                MessageID = MessageId,
                Status = true,
                Message = new Dictionary<string, object>(),
                Progress = new Dictionary<string, object>()
            };
            return baseCommand;

        }

        /// <inheritdoc/>
        public async Task InitiateOsRecoverySetupStatusAsync()
        {
            try
            {
                IOsRecoveryServiceStartProcessor osRecoveryProcessor = DependencyContainer.GetService<IOsRecoveryServiceStartProcessor>();
                // Unlike InitiateUIPluginServiceStartFlowAsync, this task is awaited. An exception
                // from InitiateOsRecoverySetupStatus, or from a null processor, therefore reaches
                // the catch and is logged, and the returned task completes only after the status
                // step has run.
                await Task.Run(() =>
                {
                    osRecoveryProcessor.InitiateOsRecoverySetupStatus();
                });
            }
            catch(Exception ex)
            {
                Logger.Error($"Exception occured at InitiateOsRecoverySetupStatusAsync method with message : {ex.Message}");
            }
        }

        /// <inheritdoc/>
        public Task<bool> InitiateIotRemoteActionFlowAsync()
        {
            // Task.Run unwraps the Task<bool> the lambda returns, so callers get a plain bool. It
            // is true when no page name is set or the launch call returned, and false only when an
            // exception was caught.
            return Task.Run(() =>
            {
                bool isProcessSuccessful = true;
                try
                {
                    var iiotplugin = PluginResolver.GetInternalPlugin(UIAgent, typeof(IIotPlugin)) as IIotPlugin;
                    var pageName = iiotplugin.GetPageNameOnNotificationClickAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                    if (!string.IsNullOrWhiteSpace(pageName))
                    {
                        Logger.Info($"Initiating Iot Remote action flow with pagename : {pageName}");
                        // The page name from the notification click becomes the launch action,
                        // with the HeadlessFull mode and no notification. CheckAndLaunchUI is
                        // given StartIotAction as the scan source.
                        var commandLineArgs = new CommandLineArgs();
                        commandLineArgs.Action = pageName;
                        commandLineArgs.Mode = LaunchMode.HeadlessFull.ToString();
                        commandLineArgs.Notification = false;

                        var serviceWindowLauncher = DependencyContainer.GetService<IServiceWindowLauncher>();
                        var iCentralDataStore = PluginResolver.GetInternalPlugin(UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
                        UiPluginHelper.CheckAndLaunchUI(commandLineArgs, MessageRouter, serviceWindowLauncher, iCentralDataStore, EScanSource.StartIotAction);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error($"Exception occured at InitiateIotRemoteActionFlowAsync method with message : {ex.Message}");
                    isProcessSuccessful = false;
                }
                return Task.FromResult(isProcessSuccessful); ;
            });
        }
    }
    #endregion
}
