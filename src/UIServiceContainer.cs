/*
 * Builds the UI core plugin's dependency injection container once and returns the same provider on
 * every later request. Two JSON configuration roots are loaded lazily and registered first.
 * Helpers, processors and a long run of message handlers follow, all as singletons in one static
 * service collection. The consumer or commercial UI core processor is chosen at build time by
 * asking a plugin resolver for the agent's central data store. The message router is then
 * initialized on that collection, and only afterwards is the provider built and cached under a
 * lock, so nothing added to the collection later reaches it.
 */
using Torritix.DordeTor.Client.AutoUpdateUtilities;
using Torritix.DordeTor.Client.DiagsHelper;
using Torritix.DordeTor.Client.DriverProcessor;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.Plugin.UICore.CDM.API;
using Torritix.DordeTor.Client.Plugin.UICore.CDM.Apis;
using Torritix.DordeTor.Client.Plugin.UICore.DataStore;
using Torritix.DordeTor.Client.Plugin.UICore.Drivers;
using Torritix.DordeTor.Client.Plugin.UICore.Drivers.Api;
using Torritix.DordeTor.Client.Plugin.UICore.Drivers.Handlers;
using Torritix.DordeTor.Client.Plugin.UICore.FeatureMappings;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers.TakeOver;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers.Terminate;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers.Warranty;
using Torritix.DordeTor.Client.Plugin.UICore.HardwareDiagnostics;
using Torritix.DordeTor.Client.Plugin.UICore.History;
using Torritix.DordeTor.Client.Plugin.UICore.Interface;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers.MicroSurvey;
using Torritix.DordeTor.Client.Plugin.UICore.OsRecovery;
using Torritix.DordeTor.Client.Plugin.UICore.Processor;
using Torritix.DordeTor.Client.Plugin.UICore.Security;
using Torritix.DordeTor.Client.Plugin.UICore.SoftwareDiagnostics;
using Torritix.DordeTor.Client.Plugin.UICore.SoftwareDiagnostics.Api;
using Torritix.DordeTor.Client.Plugin.UICore.SoftwareDiagnostics.Handler;
using Torritix.DordeTor.Client.Plugin.UICore.WebServer;
using Torritix.DordeTor.Client.RestFramework;
using Torritix.DordeTor.Client.SecurityHelper;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.SystemInformation.RDP;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.Utilities.Contracts;
using Torritix.DordeTor.Client.Utilities.KeyCodeConverters;
using Torritix.DordeTor.Client.WebSocketServer;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;
using DomainModels = Torritix.DordeTor.Client.DomainModel;
using Agent = Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers.DataMigration;
using Torritix.DordeTor.Client.Plugin.UIAgent.Handlers;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers.Notification;
using Torritix.DordeTor.Client.UIAgent.Handlers;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers.GetSupport;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers.Registration;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers.Iot;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers.RunAll;
using Torritix.DordeTor.Client.Plugin.UICore.OsRecovery.Handlers;
using Torritix.DordeTor.Client.Plugin.UICore.Apis.CDM;

namespace Torritix.DordeTor.Client.Plugin.UICore
{
    /// <summary>
    /// Helps to intialize and maintian dependency containers.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public static class UIServiceContainer
    {
        /// <summary>
        /// Holds the instance of service provider.
        /// </summary>
        private static IServiceProvider _serviceProvider;

        /// <summary>
        /// Holds application configuration root.
        /// </summary>
        private static IConfigurationRoot _configuration;

        /// <summary>
        /// Holds end point configuration root.
        /// </summary>
        private static IConfigurationRoot _endPointConfiguration;

        /// <summary>
        /// Holds the instance of object which used for locking.
        /// </summary>
        private static readonly object _syncObject = new object();

        /// <summary>
        /// Holds the instance of service collection.
        /// </summary>
        private static ServiceCollection _serviceRegistryCollections = new ServiceCollection();

        /// <summary>
        /// Holds plugin resolver instance.
        /// </summary>
        private static IPluginResolver? _pluginResolver;

        /// <summary>
        /// Gets application configurations.
        /// </summary>
        public static IConfigurationRoot ApplicationConfiguration
        {
            // Builds the root from applicationSettings.json on the first read and returns the
            // cached root on every later read. AddJsonFile is called without marking the file
            // optional, so a missing file makes Build throw. The field then stays null and the
            // next read tries again. This check takes no lock of its own; InitializeDependencies
            // reads it while holding _syncObject.
            get
            {
                // Null is the only trigger for loading. Once set, the root is never rebuilt, and
                // AddJsonFile does not reload on file changes by default, so edits made to the
                // file after the first read are not picked up.
                if (_configuration == null)
                {
                    _configuration = new ConfigurationBuilder().AddJsonFile(@"applicationSettings.json").Build();
                }

                return _configuration;
            }
        }

        /// <summary>
        /// Gets end point configurations.
        /// </summary>
        public static IConfigurationRoot EndPointConfiguration
        {
            // Follows the same lazy pattern as ApplicationConfiguration but reads endPoints.json
            // into a separate root. Its keys are never merged with the application settings, and a
            // missing file throws on the first read that needs it.
            get
            {
                if (_endPointConfiguration == null)
                {
                    // Like the application root, this is built without reload on change, so
                    // endpoint values are read from disk once and then served from memory.
                    _endPointConfiguration = new ConfigurationBuilder().AddJsonFile(@"endPoints.json").Build();
                }

                return _endPointConfiguration;
            }
        }

        /// <summary>
        /// Initialize dependencies required.
        /// </summary>
        public static System.IServiceProvider InitializeDependencies
        {
            // Although exposed as a property, the first read does all registration and builds the
            // provider, and each later read returns that cached provider. The whole body runs
            // under _syncObject. Threads that arrive together during the first build wait, then
            // receive the provider stored by the thread that entered first.
            get
            {
                lock (_syncObject)
                {
                    // The check sits inside the lock. A thread that was blocked while another
                    // built the provider finds it set here and skips registration; otherwise every
                    // descriptor would be added to the static collection a second time.
                    if (_serviceProvider != null)
                    {
                        return _serviceProvider;
                    }

                    // Reading the two configuration properties here loads both JSON files before
                    // anything else is registered. If this or any later step throws,
                    // _serviceProvider stays null and the lock is released. The next read then
                    // starts again on the same static collection, which still holds the
                    // descriptors added before the failure. The instance overload infers
                    // IConfigurationRoot as the service type, so this registers the already built
                    // root rather than a type to construct.
                    _serviceRegistryCollections.AddSingleton(ApplicationConfiguration);
                    // This is a second IConfigurationRoot registration. A constructor taking a
                    // single IConfigurationRoot receives the most recently added one, the endpoint
                    // root. A constructor taking IEnumerable<IConfigurationRoot> receives the
                    // application root and then the endpoint root, in that order.
                    _serviceRegistryCollections.AddSingleton(EndPointConfiguration);

                    // The instance held in this field is used only further down, to fetch the
                    // agent's central data store when choosing the UI core processor. The ??=
                    // keeps any instance left by an earlier attempt that threw after this line.
                    _pluginResolver ??= new PluginResolver();
                    // This registers the PluginResolver type, not the field's instance. The
                    // container therefore constructs its own PluginResolver the first time
                    // IPluginResolver is resolved, separate from _pluginResolver.
                    _serviceRegistryCollections.AddSingleton<IPluginResolver, PluginResolver>();

                    // Services registered with AddSingleton are constructed on first resolve. That
                    // one instance is then shared by every consumer, so these infrastructure
                    // objects live as long as the provider.
                    _serviceRegistryCollections.AddSingleton<IWebSocketServerManager, WebSocketServerManager>();
                    _serviceRegistryCollections.AddSingleton<IKeyCodeConverter, KeyCodeConverter>();
                    _serviceRegistryCollections.AddSingleton<IEncryptionDecryption, EncryptionDecryption>();

                    #region Message Router Handlers

                    // Each AddSingleton<IBaseHandler, ...> call adds a separate descriptor.
                    // Resolving IEnumerable<IBaseHandler> yields one instance per descriptor, in
                    // the order they are added in this method, and a type added twice yields two
                    // distinct instances. Resolving a single IBaseHandler returns only the last
                    // one added. For example, SASettingsGetHandler and SASettingsUpdateHandler
                    // below become two consecutive entries of that enumerable.
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, UIHomePageInitExtensionHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, InitUIHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, FeaturePageGetHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, HardwareDeviceDoEnumerationHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, SystemOptimizationCancelScanHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, HardwareDiagsCancelComponentScanHandler>();
                    // The Handlers prefix is looked up from the enclosing namespace first, so it
                    // names the Handlers namespace under this plugin's UICore namespace. The same
                    // lookup applies to the History, OsRecovery, HardwareDiagnostics and
                    // SoftwareDiagnostics prefixes used further down.
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, Handlers.Settings.SASettingsGetHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, Handlers.Settings.SASettingsUpdateHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, UIHomePageGetWarrantyInformationHandler>();

                    // Registration order across different service types does not matter.
                    // Constructor dependencies are resolved from the finished provider, so
                    // handlers added above may depend on these utilities even though the utilities
                    // are added later.
                    _serviceRegistryCollections.AddSingleton<IApplicationUtility, ApplicationUtility>();
                    _serviceRegistryCollections.AddSingleton<ISystemRestore, SystemRestore>();
                    _serviceRegistryCollections.AddSingleton<IProcessUtility, ProcessUtility>();

                    _serviceRegistryCollections.AddSingleton<ITerminateHelper, TerminateHelper>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, TerminateCloseUIHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, TerminateRestartUIHandler>();

                    _serviceRegistryCollections.AddSingleton<IClickFeedUtility, ClickFeedUtility>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, ClickFeedLogWriteLogHandler>();

                    _serviceRegistryCollections.AddSingleton<IBaseHandler, DataAccessSaveHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, HardwareDeviceApi>();
                    // IMessageTracker is added again further down with the same implementation
                    // type. A single-service resolve uses that later descriptor, while an
                    // IEnumerable<IMessageTracker> would hold two separate trackers.
                    _serviceRegistryCollections.AddSingleton<IMessageTracker, MessageTracker>();

                    _serviceRegistryCollections.AddSingleton<IBaseHandler, UIEntitlementGetBannerDetailsHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, UIEntitlementGetOfferStoreDetailsHandler>();

                    _serviceRegistryCollections.AddSingleton<IBaseHandler, MigrationEventUIContinueEventStatusHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, MigrationEntitlementUIRemindMeLaterHandler>();

                    _serviceRegistryCollections.AddSingleton<IBaseHandler, RegistrationDeRegisterHandler>();

                    _serviceRegistryCollections.AddSingleton<IBaseHandler, ClientRequestGetApiResponseHandler>();
                    // ILaunchProcessArguments receives a second descriptor further down with the
                    // same implementation; a single resolve uses the later one.
                    _serviceRegistryCollections.AddSingleton<ILaunchProcessArguments, LaunchProcessArguments>();

                    _serviceRegistryCollections.AddSingleton<IClientRequestHelper, ClientRequestHelper>();

                    _serviceRegistryCollections.AddSingleton<IUIDataAccess, UIDataAccess>();

                    _serviceRegistryCollections.AddSingleton<ITakeOverNotificationProcessor, TakeOverNotificationProcessor>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, TakeOverNotificationPerformHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, TakeOverNotificationSetAllAsRemindMeLaterHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, TakeOverNotificationGetHandler>();

                    _serviceRegistryCollections.AddSingleton<IBaseHandler, History.HistoryGetDetailsHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, Handlers.History.HistoryReStoreHandler>();
                    _serviceRegistryCollections.AddSingleton<IHistoryDetailsHelper, HistoryDetailsHelper>();

                    _serviceRegistryCollections.AddSingleton<IFeatureMappingHelper, FeatureMappingHelper>();
                    _serviceRegistryCollections.AddSingleton<IInitExtensionHelper, InitExtensionHelper>();

                    _serviceRegistryCollections.AddSingleton<IBaseHandler, NotificationsActionHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, NotificationProcessToastHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, TorritixConnectGetPasscodeHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, TorritixConnectLaunchHandler>();

                    _serviceRegistryCollections.AddSingleton<IBaseHandler, ManualCaseSendHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, ManualCaseCreateCaseHandler>();

                    // UI Group CDM Migration
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, PreCheckExtendedUIInstallApllicationsHandler>();

                    _serviceRegistryCollections.AddSingleton<IBaseHandler, SettingsUpdateContactHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, SettingsGetContactHandler>();
                    // RegistrationRegisterHandler is added again further down, so the handler
                    // enumerable contains two separate instances of it.
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, RegistrationRegisterHandler>();

                    _serviceRegistryCollections.AddSingleton<IBaseHandler, HeartBeatCheckHandler>();

                    _serviceRegistryCollections.AddSingleton<IBaseHandler, HardwareDiagsRunComponentHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, HardwareDiagsRunDefaultHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, HardwareDiagsRunFullScanHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, HardwareDiagsRunComponentFromTtkHandler>();

                    _serviceRegistryCollections.AddSingleton<IBaseHandler, HwRemediationFixHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, HwRemediationCreateCaseHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, HwRemediationNeverRemindMeHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, HwRemediationOnProductPurchasedHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, HwRemediationViewDetailsHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, HwRemediationCancelHandler>();


                    _serviceRegistryCollections.AddSingleton<IBaseHandler, HardwareDiagsApi>();
                    // These entries use namespace-qualified names, while handlers of the same
                    // simple names were added unqualified near the top. Whichever classes each
                    // form resolves to, every line adds its own descriptor, so the enumerable
                    // gains one entry per line.
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, Handlers.SystemOptimizationCancelScanHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, HardwareDiagnostics.HardwareDiagsCancelComponentScanHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, Handlers.OFFLINEINITUIHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, SoftwareDiagnostics.Handler.InternetFixConnectionHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, SoftwareDiagnostics.Handler.DIY20TroubleshootNetworkHandler>();

                    _serviceRegistryCollections.AddSingleton<IHardwareDiagsEventProcessor, HardwareDiagsEventProcessor>();

                    _serviceRegistryCollections.AddSingleton<ILaunchProcessArguments, LaunchProcessArguments>();
                    _serviceRegistryCollections.AddSingleton<IHardwareDiagsProcessor, HardwareDiagsProcessor>();

                    _serviceRegistryCollections.AddSingleton<IMessageTracker, MessageTracker>();
                    _serviceRegistryCollections.AddSingleton<IDllImports, DllImports>();

                    _serviceRegistryCollections.AddSingleton<IBaseHandler, MyAccountLoginHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, RegistrationRegisterHandler>();
                    _serviceRegistryCollections.AddSingleton<IServiceWindowLauncher, ServiceWindowLauncher>();
                    _serviceRegistryCollections.AddSingleton<IAutoLaunchProcessor, AutoLaunchProcessor>();
                    _serviceRegistryCollections.AddSingleton<IAutoUpdate, AutoUpdate>();
                    // RegistryUtility, the certificate utilities and the diagnostics helpers each
                    // get one descriptor in this method, so a single resolve of any of them is
                    // unambiguous and shared.
                    _serviceRegistryCollections.AddSingleton<IRegistryUtility, RegistryUtility>();
                    _serviceRegistryCollections.AddSingleton<ICertificateUtility, CertificateUtility>();
                    _serviceRegistryCollections.AddSingleton<ICertificateUtilityExtn, CertificateUtilityExtn>();
                    _serviceRegistryCollections.AddSingleton<IDiagsHelper, DiagsHelper.DiagsHelper>();
                    _serviceRegistryCollections.AddSingleton<IDiagnosticDataTransformer, DiagnosticDataTransformer>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, Handlers.Settings.UploadUploadLogsHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, Handlers.Troubleshoot.SetupMyPCLaunchDialogHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, IotTermsAndConditionHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, ManualUpgradeCheckForUpdateHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, IotRemoteActionApi>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, ManualUpgradeUpdateHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, RegistrationGetStateHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, RegistrationValidateAddressHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, UIHelperGetCountryHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, UIHomePageSogSummaryHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, UIHomePageGetActionCardsHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, ActionCardPerformHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, UIHomePageLaunchMyTorritixAppHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, SoftwareScanCancelScanHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, ChatBotValidateLanguageChangeHandler>();
                    // Whatever AddRestClient adds goes into the same collection before the build,
                    // so it becomes part of the provider like the registrations around it.
                    _serviceRegistryCollections.AddRestClient();
                    _serviceRegistryCollections.AddSingleton<ISecurityTokenHelper, SecurityTokenHelper>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, RunAsAdminPasscodeValidationHandler>();
                    // The data store comes from the resolver held in the field, not from the
                    // container being built. The as cast turns a null result, or an object that
                    // does not implement the agent's ICentralDataStore, into null.
                    Agent.ICentralDataStore? dataStore = _pluginResolver?.GetInternalPlugin(UIPlugin.UIAgent,
                                                 typeof(Agent.ICentralDataStore)) as Agent.ICentralDataStore;

                    // Selects the processor with a short-circuit test. With no data store, the
                    // sub-client type is never queried and the consumer processor is used. With a
                    // store, a Consumer result also picks the consumer processor, and any other
                    // EProjectType value picks the commercial one. The query runs while
                    // _syncObject is held, so other readers of InitializeDependencies wait for it
                    // to finish.
                    if (dataStore == null || dataStore.GetSubClientTypeAsync().GetAsyncResult() == DomainModels.EProjectType.Consumer)
                    {
                        // Consumer is also the fallback when the lookup yields no data store, so a
                        // missing agent plugin leads here rather than to the commercial processor.
                        _serviceRegistryCollections.AddSingleton<IUICoreProcessor, UICoreConsumerProcessor>();
                    }
                    else
                    {
                        // In this method only one IUICoreProcessor descriptor is added per build
                        // attempt, so the choice made here is fixed for the life of the provider.
                        _serviceRegistryCollections.AddSingleton<IUICoreProcessor, UICoreCommercialProcessor>();
                    }
                    // CachedEnumerationApi is added on two consecutive lines, so the handler
                    // enumerable holds two separate instances of it.
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, HardwareDiagnostics.CachedEnumerationApi>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, HardwareDiagnostics.CachedEnumerationApi>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, SoftwareDiagnostics.Handler.CleanFilesStartHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, CleanFilesApi>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, SoftwareDiagnostics.Handler.OptimizeNetworkStartHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, OptimizeNetworkApi>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, SoftwareDiagnostics.Handler.TunePerformanceStartHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, TunePerformanceApi>();
                    // Handlers and the classes named Api are both registered as IBaseHandler, so
                    // the container treats them alike, as entries of the same enumerable.
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, SoftwareScanApi>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, SecurityStartHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, SecurityApi>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, SecurityFixPupHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, SecurityGetPupHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, SoftwareDiagnostics.Handler.DIY1WirelessHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, SoftwareDiagnostics.Handler.DIY1WiredHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, SoftwareDiagnostics.Handler.DIY1UIRecheckHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, SoftwareDiagnostics.Handler.DIY1UITroubleshootHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, DIY1Api>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, SoftwareDiagnostics.Handler.DIY3UITroubleshootHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, DIY3Api>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, SoftwareDiagnostics.Handler.DIY4UITroubleshootHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, DIY4Api>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, SoftwareDiagnostics.Handler.DIY5UITroubleshootHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, DIY5Api>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, SoftwareDiagnostics.Handler.DIY6UITroubleshootHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, DIY6Api>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, SoftwareDiagnostics.Handler.DIY13UITroubleshootHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, DIY13Api>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, SoftwareDiagnostics.Handler.DIY15UITroubleshootHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, DIY15Api>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, DIY20Api>();
                    _serviceRegistryCollections.AddSingleton<ISoftwareDiagsEventProcessor, SoftwareDiagsEventProcessor>();
                    _serviceRegistryCollections.AddSingleton<ISoftwareDiagsInvokeProcessor, SoftwareDiagsInvokeProcessor>();
                    // These two re-register the hardware diagnostics processors first added
                    // earlier in this method with the same implementation types. A single resolve
                    // uses these later descriptors.
                    _serviceRegistryCollections.AddSingleton<IHardwareDiagsProcessor, HardwareDiagsProcessor>();
                    _serviceRegistryCollections.AddSingleton<IHardwareDiagsEventProcessor, HardwareDiagsEventProcessor>();
                    _serviceRegistryCollections.AddSingleton<IDataMigrationEventProcessor, DataMigrationEventProcessor>();

                    // UI Group CDM Migration
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, LaunchCDMUIStartHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, PairingUICDMVerificationCodeRequestHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, PairingUIVerificationCodeResponseHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, MigrationInfoUIFolderTreeDetailsHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, MigrationUICancelHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, MigrationInfoUIInitHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, CompatibilityUICompatibilityStatusDetailsHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, CompatibilityUIContinueCompatibilityHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, CompatibilityUICancelCompatibilityHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, InstallApplicationResponseApi>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, CloseApplicationResponseApi>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, PreCheckUICancelPreCheckHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, PreCheckUICloseApplicationsHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, PreCheckUIContinuePreCheckHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, PreCheckUICloseApplicationsResponseHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, PreCheckUISetFirewallRuleRequestHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, PreCheckUITrustNetworkHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, Handlers.DataMigration.MigrationInfoUISetDriveMappingHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, Handlers.DataMigration.MigrationInfoUIGetEstimatedTimeHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, Handlers.DataMigration.MigrationUIStartHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, Handlers.DataMigration.MigrationUIStopHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, Handlers.DataMigration.MigrationUIViewSummaryHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, PairingConfirmationApi>();
                    // MigrationInfoUIGetEstimatedTimeHandler was already added a few lines above,
                    // so the enumerable holds two separate instances of it.
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, Handlers.DataMigration.MigrationInfoUIGetEstimatedTimeHandler>();
                    // The Handlers.DataMigration prefix names this type by namespace. Whether it
                    // is the same class as the unqualified
                    // PreCheckExtendedUIInstallApllicationsHandler added earlier depends on how
                    // that name resolves among the enclosing and imported namespaces.
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, Handlers.DataMigration.PreCheckExtendedUIInstallApllicationsHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, Handlers.DataMigration.MigrationInfoUIRecalculateSpaceInformationHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, Handlers.DataMigration.MigrationFeedbackSubmitHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, Handlers.DataMigration.MigrationUIViewDashboardHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, Handlers.DataMigration.MigrationUIViewDetailReportHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, Handlers.DataMigration.PreCheckExtendedUICloseApplicationsHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, MigrationInfoDetailsApi>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, MigrationInfoUIFolderTreeDetailsResponseApi>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, MigrationInfoRecalculateSpaceInformationResponseApi>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, MigrationInfoUISetUpdatedDriveMappingApi>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, MigrationReportResponseApi>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, CompatibilityMigrationResponseApi>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, MigrationErrorApi>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, MigrationStatusApi>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, MigrationUICancelApi>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, MigrationUIStopApi>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, MigrationUIDetailedReportResponseApi>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, PreCheckMigrationResponseApi>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, Handlers.DataMigration.MigrationUIExpandDetailReportTreeHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, MigrationEntitlementUIEraseRemindMeLaterHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, MigrationRemindMeLaterApi>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, MigrationEraseNotificationApi>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, UIHelperValidateUrlHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, UIHelperOpenStaticUrlHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, UIHelperOpenMigrationPdfHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, UIHelperGetPrivacyDownloadSettingHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, UIHelperGetUploadFilePathHandler>();

                    //  OSRecovery group
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, OsRecoveryInitializationApi>();
                    // The OS recovery Api and handler entries all join the IBaseHandler
                    // enumerable. The four processors below are singletons under their own
                    // interfaces, shared by any handler that depends on them.
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, OsRecoveryDriverInstallApi>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, OsRecoveryDriverScanApi>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, OsRecoveryTroubleshootApi>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, OsRecoverySpaceCheckApi>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, OsRecoveryInstallApi>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, OsRecoveryApplySnapShotApi>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, OsRecoveryInitializationHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, OsRecoveryTroubleshootingHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, OsRecovery.OsRecoverySpaceCheckHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, OsRecoveryApplySnapShotHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, OsRecovery.OsRecoveryInstallHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, OsRecovery.OsRecoveryRetryHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, OsRecovery.OsRecoveryCancelHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, OsRecoveryUIInitHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, OsRecovery.OsRecoverySaveSettingsApi>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, OsRecoveryBackUpExistsApi>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, OsRecovery.OsRecoveryServiceVersionApi>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, OsRecovery.OsRecoveryRestorePointsApi>();
                    _serviceRegistryCollections.AddSingleton<IOsRecoveryProcessor, OsRecoveryProcessor>();
                    _serviceRegistryCollections.AddSingleton<IOsRecoveryInstallProcessor, OsRecoveryInstallProcessor>();
                    _serviceRegistryCollections.AddSingleton<IOsRecoveryServiceStartProcessor, OsRecovery.OsRecoveryServiceStartProcessor>();
                    _serviceRegistryCollections.AddSingleton<IOsRecoveryEventProcessor, OsRecoveryEventProcessor>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, OsRecovery.Handlers.OsRecoveryGetRestorePointsHandler>();
                    // UIHelperUIMinimizedHandler sits among the OS recovery entries. Its position
                    // only decides where it appears in the enumerable order.
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, UIHelperUIMinimizedHandler>();

                    // Drivers Group
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, DriversDownloadCheckForScanHandler>();
                    // The driver handlers and Api entries join the same enumerable. DriverHelper,
                    // DriverProcessor and DriverEventProcessor each get one descriptor here and
                    // are shared.
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, DriversDownloadDNDDetailsHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, DriversDownloadInstallHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, DriversDownloadStartHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, DriversDownloadReStartHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, DriverInstallApi>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, DriverScanApi>();
                    _serviceRegistryCollections.AddSingleton<IDriverHelper, DriverHelper>();
                    _serviceRegistryCollections.AddSingleton<IDriverProcessor, DriverProcessor.DriverProcessor>();
                    _serviceRegistryCollections.AddSingleton<IDriverEventProcessor, DriverEventProcessor>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, DriversDownloadCancelHandler>();

                    // System Group
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, SystemReStartHandler>();

                    // System Optimization Group
                    _serviceRegistryCollections.AddSingleton<ISystemOptimizeConfigsHelper, SystemOptimizeConfigsHelper>();
                    // SystemOptimizeConfigsHelper and RunAllScanHelper sit beside the handlers
                    // that read configs and run the scan. As singletons, any state they keep lasts
                    // as long as the provider.
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, SystemOptimizationGetConfigsHandler>();

                    // System Optimization RunAll group
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, SystemOptimizationExecuteScanHandler>();
                    _serviceRegistryCollections.AddSingleton<IRunAllScanHelper, RunAllScanHelper>();

                    // Performance
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, BoostPerformanceApi>();

                    // GetSupport
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, SupportGetConfigsHandler>();

                    // WebServer
                    _serviceRegistryCollections.AddSingleton<IWebServerManager, WebServerManager>();

                    // Micro Survey
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, SurveyCheckHandler>();
                    _serviceRegistryCollections.AddSingleton<IBaseHandler, SurveySaveSurveyDetailsHandler>();

                    // TerminateAgents and RdpSessionUtility are plain services rather than
                    // handlers, although they sit inside the handler region. The region has no
                    // effect on registration.
                    _serviceRegistryCollections.AddSingleton<ITerminateAgents, TerminateAgents>();

                    _serviceRegistryCollections.AddSingleton<IRdpSessionUtility, RdpSessionUtility>();

                    #endregion Message Router Handlers
                    // Initiliaze Message Router for the group.
                    MessageRouterContainer.InitializeMessageRouter(_serviceRegistryCollections,
                        new List<DomainModels.EClientSource>() { DomainModels.EClientSource.UIItem, DomainModels.EClientSource.VTech });

                    // BuildServiceProvider takes the collection as it stands, including whatever
                    // InitializeMessageRouter, called just above with the UIItem and VTech client
                    // sources, has added. Singleton implementations are constructed on first
                    // resolve, not here, so a constructor failure in any handler appears only when
                    // that service is first requested.
                    _serviceProvider = _serviceRegistryCollections.BuildServiceProvider();
                    // Storing the provider before returning is what lets the early return at the
                    // top of the lock serve every later read. The collection stays in the static
                    // field but is not touched again once the provider exists.
                    return _serviceProvider;
                }
            }
        }
    }
}
