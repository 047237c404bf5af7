/*
 * Static helper for the UI plugin. It builds response messages for the UI, decides whether a new
 * operation may start by reading and writing app state in the central data store, and launches or
 * redirects the UI. It also prepares launch arguments and the local WebSocket server, checks
 * temporary admin passcodes, and passes scheduler, event-unsubscribe and log-upload requests to
 * plugins. Plugins are resolved on each call through IPluginResolver or
 * UIPlugin.DependencyContainer, and async plugin calls are blocked on, so every method runs
 * synchronously for its caller. Static properties such as the RunAll flags, CurrentBrowserName,
 * WSSServer, IsServerRunning and IsAppIconClicked hold state that persists across calls and is
 * shared with callers.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DiagsHelper;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers.DataMigration;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers.RunAll;
using Torritix.DordeTor.Client.Plugin.UICore.HardwareDiagnostics;
using Torritix.DordeTor.Client.Plugin.UICore.OsRecovery;
using Torritix.DordeTor.Client.Plugin.UICore.SoftwareDiagnostics;
using Torritix.DordeTor.Client.SecurityHelper;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.Utilities.Contracts;
using Torritix.DordeTor.Client.WebSocketServer;
using Torritix.Services.DordeTor.OneTimePasswordGenerator;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Versioning;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;

namespace Torritix.DordeTor.Client.Plugin.UICore;

/// <summary>
/// Contains methods that are called by the message controller
/// </summary>
[SupportedOSPlatform("windows")]
public static class UiPluginHelper
{
    
    /// <summary>
    /// Logger instance
    /// </summary>
    private static readonly ILogger Logger = LogManager.GetLogger(typeof(UiPluginHelper));

    /// <summary>
    /// Set RunAll.
    /// </summary>
    public static bool IsRunAllTriggered { get; set; }

    /// <summary>
    /// Flag to set current browser name
    /// </summary>
    public static string CurrentBrowserName { get; set; }

    /// <summary>
    /// WSS Server Instance.
    /// </summary>
    public static IWebSocketServerManager WSSServer { get; set; }

    /// <summary>
    /// Flag to know if the WebSocket Server for SA UI is running
    /// </summary>
    public static bool IsServerRunning { get; set; } = false;
    
    /// <summary>
    /// RunAll Cancel Flag
    /// </summary>
    public static bool IsRunAllCancelled { get; set; }

    /// <summary>
    /// To keep track of the retry count of osrescovery application installation while launching it after splash screen.
    /// </summary>
    public static int OsRecoveryInstallRetryCount { get; set; } = 0;

    /// <summary>
    /// Delegate for runall step completed
    /// </summary>
    public delegate void OnRunAllStepCompleted(bool isContinue, EOperationType operationType);

    /// <summary>
    /// Event handler for RunAll step completed
    /// </summary>
    public static event OnRunAllStepCompleted RunAllStepCompleted;

    /// <summary>
    /// Raised with a null sender and empty args by RaiseOnGetLaunchArgumentEvent, which
    /// GetUILaunchArgs schedules on a pool thread at the end of a successful pass.
    /// </summary>
    public static event EventHandler GetLaunchArgEvent;

    /// <summary>
    /// Gets commandline launch action
    /// </summary>
    public static string LaunchPageName { get; set; } = string.Empty;

    /// <summary>
    /// Flag to know if invoked from uwpmanager
    /// </summary>
    public static bool IsAppIconClicked { get; set; }

    /// <summary>
    /// Initializes an instance of <see cref="BaseModel"/>
    /// </summary>
    /// <param name="commandMapping"></param>
    /// <returns></returns>
    internal static BaseModel FormBaseModelReponseToUI(CommandMapping commandMapping, string messageID = null, string command = null)
    {

        // Every response goes from the REST API source to the UI as a non-acknowledged response
        // with Status true. When commandMapping is null, the messageID and command arguments fill
        // the header instead.
        BaseModel baseModel = new BaseModel()
        {
            MetaData = new MetaData()
            {
                AckRequired = false,
                MessageType = EMessageType.Reponse,
                Target = EClientSource.UI,
                Source = EClientSource.SARestAPI,
                Version = "1.0.0"
            },
            MessageHeader = new MessageHeader()
            {
                MessageID = commandMapping == null ? messageID : commandMapping.MessageID,
                Command = commandMapping == null ? command : commandMapping.Command,
                Status = true,
                Progress = new Dictionary<string, object>(),
                Message = new Dictionary<string, object>()
            }
        };

        // Progress and Message start as empty dictionaries so callers can Add entries directly.
        // Adding the same key twice to Message throws.
        return baseModel;
    }

    /// <summary>
    /// method to handle and send response to UI
    /// </summary>
    /// <param name="messageRouterManager"></param>
    /// <param name="initExtensionHelper"></param>
    /// <param name="pluginResolver"></param>
    /// <param name="operationType"></param>
    /// <param name="scanSource"></param>
    /// <param name="setHWRunAll"></param>
    internal static void SendFinalMessageToUI(IMessageRouterManager messageRouterManager, IInitExtensionHelper initExtensionHelper, IPluginResolver pluginResolver, EOperationType operationType, EScanSource scanSource = EScanSource.DordeTor, bool setHWRunAll = false)
    {
        // Exceptions anywhere in the final-message flow are only logged, so the UI may receive
        // nothing if a step fails.
        try
        {
            // Resetting the current job from the state of cds
            ICentralDataStore centralDataStore = pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            
            // The state entry for this operation type and scan source is removed first, so a later
            // IsSystemStateFree check no longer sees it as running. A missing data store skips
            // this step.
            centralDataStore?.RemoveCurrentAppStateAsync(operationType, scanSource).GetAsyncResult(false);
            
            // The page to show is derived from the stored scan information before that information
            // is cleared on the next line. Reversing the two steps would always derive the status
            // from null.
            AlertFlowStatus alertFlowStatus = HardwareDiagsUtility.GetFlowStatusFromOptimizationResult(UIConstants.DiagnosticScanInformation);
            // Clearing it keeps one scan's result from being reused by the next call.
            UIConstants.DiagnosticScanInformation = null;

            Logger.Debug($"AlertFlowStatus {alertFlowStatus.IsTitleBringsToNormal} - {alertFlowStatus.TitleCode} - Page: {alertFlowStatus.Page}");
            // The driver download pages count only after a hardware scan. For example, a
            // SoftwareScan whose status points to DriverDownload still yields showPage false.
            bool showPage = (operationType == EOperationType.HardwareScan) && (alertFlowStatus.Page == EPage.DriverDownload || alertFlowStatus.Page == EPage.DriverDownloadScan);

            // During RunAll with nothing to show, control goes back to the RunAll sequence through
            // the event and no UI message is sent.
            if (IsRunAllTriggered && !showPage)
            {
                // Invoke the event to complete the RunAll step and proceed
                RunAllStepCompleted?.Invoke(true, operationType);
                return;
            }

            // During RunAll with a driver page to show, the event is raised with false and
            // execution continues, so the redirection below is still sent.
            if (IsRunAllTriggered && showPage)
            {
                // Invoke the event with false since the driver console would be shown
                RunAllStepCompleted?.Invoke(false, operationType);
            }

            // Send config message to ui
            IRunAllScanHelper runAllScanHelper = UIPlugin.DependencyContainer.GetService<IRunAllScanHelper>();
            // A non-empty current scan list means the final message is built by the configs helper
            // instead of the redirection below.
            if(runAllScanHelper.GetCurrentScanList().Count != 0)
            {
                ISystemOptimizeConfigsHelper systemOptimizeConfigsHelper = UIPlugin.DependencyContainer.GetService<ISystemOptimizeConfigsHelper>();
                systemOptimizeConfigsHelper.SendFinalMessageToUI(messageRouterManager,scanSource);

            }
            else
            {
                // When RunAll was cancelled, a cancel-complete message is sent before the
                // redirection so the UI receives both in that order.
                if (IsRunAllCancelled)
                {
                    BaseModel cancelCompleteMessage = FormBaseModelReponseToUI(UIAgentCommandMapping.SoftwareScanCancelCompleteHandler);
                    messageRouterManager.SendMessageToExternalClient(cancelCompleteMessage);
                }
                BaseModel redirectionMessage = FormBaseModelReponseToUI(UIPluginCommandTable.HardwareRedirectionHandler);
                // Page carries the target page from the alert flow status, and Data carries the
                // init extension message body, or null if none was built.
                redirectionMessage.MessageHeader.Message.Add(ERedirectToPage.Page.ToString(), alertFlowStatus.Page);

                // setHWRunAll is passed through so the init extension message can reflect a
                // hardware RunAll.
                BaseModel initExtensionMessageResponse = initExtensionHelper.ConstructInitExtensionMessage(messageRouterManager, alertFlowStatus, setHWRunAll);
                redirectionMessage.MessageHeader.Message.Add(ERedirectToPage.Data.ToString(), initExtensionMessageResponse?.MessageHeader.Message);
                messageRouterManager.SendMessageToExternalClient(redirectionMessage);
                Logger.Info("InitExtension Sent");
            }
        }
        catch (Exception ex)
        {
            // Only the message is logged at error level. The stack trace goes to debug.
            Logger.Error("Error occurred while processing the Final response - " + ex.Message);
            Logger.Debug("Error occurred while processing the Final response - " + ex.StackTrace);
        }
    }

    /// <summary>
    /// Method to compute the scheduler configuration for a migration reminder
    /// </summary>
    /// <param name="remindMelaterTime"></param>
    public static SchedulerConfiguration ProcessMigrationNotification(DateTime remindMelaterTime)
    {
        // The cutoff and the 20:00 target are parsed as hours and minutes of the day and compared
        // against the time-of-day part only.
        TimeSpan remindMelaterStopTime = TimeSpan.Parse("17:00");
        SchedulerConfiguration schedulerConfiguration;
        // Up to 17:00 inclusive, the reminder is scheduled for 20:00 the same day. For example,
        // 14:30 gives ceil(330) = 330 minutes, and 14:30:30 gives ceil(329.5) = 330.
        if (remindMelaterTime.TimeOfDay <= remindMelaterStopTime)
        {
            schedulerConfiguration = new SchedulerConfiguration()
            {
                PrimaryTriggerCondition = PrimaryTriggerCondition.TimeInterval,
                TimeIntervalInMinutes = Math.Abs((int)Math.Ceiling((TimeSpan.Parse("20:00") - remindMelaterTime.TimeOfDay).TotalMinutes)),
            };
        }
        else
        {
            // After 17:00, the interval runs to midnight and then 720 more minutes, landing at
            // 12:00 the next day. For example, 18:00 gives 720 + (1440 - 1080) = 1080 minutes.
            schedulerConfiguration = new SchedulerConfiguration()
            {
                PrimaryTriggerCondition = PrimaryTriggerCondition.TimeInterval,
                TimeIntervalInMinutes = 720 + Math.Abs((int)Math.Ceiling((1440 - remindMelaterTime.TimeOfDay.TotalMinutes)))
            };
        }
        // Both branches use a time-interval trigger; only the minute count differs.
        return schedulerConfiguration;
    }


    /// <summary>
    /// Checks and launches UI based on cds state
    /// </summary>
    /// <param name="args"></param>
    /// <param name="serviceWindowLauncher"></param>
    /// <param name="centralDataStore"></param>
    /// <param name="source"></param>
    internal static void CheckAndLaunchUI(CommandLineArgs args, IMessageRouterManager messageRouterManager, IServiceWindowLauncher serviceWindowLauncher, ICentralDataStore centralDataStore, EScanSource source = EScanSource.DordeTor)
    {
        // Launch UI if not connected
        if (!centralDataStore.IsUIConnectedAsync().GetAsyncResult(false))
        {
            // LaunchPageName records the requested action only when a fresh UI launch is needed.
            LaunchPageName = args.Action;
            FormArgumentsAndLaunchUI(args, serviceWindowLauncher);
        }
        // In case ui is connected and busy, redirect it to uibusypage
        else if (centralDataStore.IsUIBusyAsync().GetAsyncResult(false))
        {
            // A connected but busy UI is sent to the busy page instead of the requested one.
            RedirectToUIPage(EPage.UIBusy.ToString(), messageRouterManager);
            // send error message back to IoT in case of IoT source
            if (source == EScanSource.IOT)
            {
                (UIPlugin.DependencyContainer.GetService<IPluginResolver>().GetInternalPlugin(UIPlugin.UIAgent, typeof(IIotPlugin)) as IIotPlugin)?.SendErrorMessageBackToIot();
            }
        }
        else
        {
            // A connected, idle UI is told to switch to the requested action, tagged with the
            // source that asked.
            RedirectToUIPage(args.Action.ToString(), messageRouterManager, source.ToString());
        }
    }

    /// <summary>
    /// Pushes the notification through the notification manager only when no UI is connected. The
    /// call is not awaited.
    /// </summary>
    internal static void CheckAndPushNotification(INotificationManager notificationManager, ICentralDataStore centralDataStore, ENotificationName notificationName)
    {
        if (!centralDataStore.IsUIConnectedAsync().GetAsyncResult(false)) // Do not send to UI, if UI is alive
        {
            notificationManager.ProcessNotificationAsync(notificationName);
        }
    }

    /// <summary>
    /// Redirect UI to the specified page
    /// </summary>
    /// <param name="page">Page name</param>
    /// <param name="messageRouterManager">Instance of <see cref="IMessageRouterManager"/></param>
    internal static void RedirectToUIPage(string page, IMessageRouterManager messageRouterManager, string source = "UI")
    {
        // Builds an instance-redirect message whose Action and Source entries tell the connected
        // UI which page to open and who requested it. The default source is "UI".
        BaseModel instanceRedirect = FormBaseModelReponseToUI(UIPluginCommandTable.InstanceRedirect);
        instanceRedirect.MessageHeader.Message.Add("Action", page);
        instanceRedirect.MessageHeader.Message.Add("Source", source.ToString());
        messageRouterManager.SendMessageToExternalClient(instanceRedirect);
    }
    /// <summary>
    /// Builds a failed migration-event response with a fixed generic error. The message id 2100 is
    /// stored as a number, and the error code is the same value as a string.
    /// </summary>
    public static BaseModel HandleDataMigrationExceptionFormUI()
    {
        BaseModel response = FormBaseModelReponseToUI(new CommandMapping() { MessageID = UIAgentCommandMapping.MigrationEventUIHandler.MessageID, Command = UIAgentCommandMapping.MigrationEventUIHandler.Command });
        string errorcode = Convert.ToString(2100);
        // Status is set to false so the UI treats the response as an error.
        response.MessageHeader.Status = false;
        response.MessageHeader.Message.Add(ECdmRequestMessage.MessageId.ToString(), 2100);
        response.MessageHeader.Message.Add(ECdmRequestMessage.FriendlyMessage.ToString(), "Generic Error");
        // Recoverable false marks the error as not retryable from the UI.
        response.MessageHeader.Message.Add(ECdmRequestMessage.Recoverable.ToString(), false);
        response.MessageHeader.Message.Add(ECdmRequestMessage.ErrorCode.ToString(), errorcode);
        response.MessageHeader.Message.Add(EErrorDetails.ErrorCategory.ToString(), ECdmErrorCategory.General);
        return response;

    }
    /// <summary>
    /// Reads the optional ScanSource entry from a message header's Message dictionary. The entry's
    /// value is matched by its string form against EScanSource names.
    /// </summary>
    public static EScanSource GetScansource(BaseModel model)
    {
        var source = EScanSource.DordeTor;

        // A missing or unparsable ScanSource leaves DordeTor as the result, because a failed
        // Enum.TryParse writes default(EScanSource) into source.
        if (model.MessageHeader.Message != null && model.MessageHeader.Message.TryGetValue("ScanSource", out object scanSourceValue))
        {
            // The bool result is ignored. Parsing uses Enum.TryParse's default case-sensitive
            // matching, and a numeric string is also accepted.
            Enum.TryParse(scanSourceValue.ToString(), out source);
        }

        return source;
    }

    /// <summary>
    /// Method to check if system state is free and save the new state to state bucket
    /// </summary>
    /// <param name="pluginResolver">Instance of <see cref="IPluginResolver"/></param>
    /// <param name="eOperationType">OperationType</param>
    /// <returns></returns>
    public static bool IsSystemStateFree(IPluginResolver pluginResolver, EOperationType eOperationType)
    {
        Logger.Info("IsSystemStateFree Method called");
        // The result starts as free. It turns false only when a blocking entry is found below.
        bool isSystemFree = true; // true means free status

        // If the data store cannot be resolved, both queries below yield null, the system is
        // reported free, and nothing is saved.
        ICentralDataStore centralDataStore = pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;

        try
        {
            bool? isServiceBusy = centralDataStore?.IsServiceBusyAsync().GetAsyncResult(false); // Check if system is busy
            // Returns every active state entry. Several operations may be recorded at once.
            List<StateInfo> stateInfo = centralDataStore?.GetCurrentAppStateAsync().GetAsyncResult(false); // GetState (is system free)

            // If the system is busy, no need to check other conditions
            if (isServiceBusy == true && stateInfo != null)
            {
                Logger.Info("Hit - Service is busy && StateInfo is not null");
                foreach (StateInfo item in stateInfo)
                {
                    Logger.Info($"StateInfo: context: {item.Context} -OperationType: {item.OperationType} - current Owner : {item.CurrentOwner}- servicebusy: {item.IsServiceBusy}");
                }
                // Because && binds tighter than ||, an entry blocks if it is a user-context
                // operation other than DriverDownload, or a system-context DriverInstall. A user
                // DriverDownload or a system HardwareScan does not block here.
                if (stateInfo.Any(item =>
                    item.Context == ELaunchContext.User && item.OperationType != EOperationType.DriverDownload ||
                    item.Context == ELaunchContext.System && item.OperationType == EOperationType.DriverInstall
                ))
                {
                    Logger.Info("Hit - For Context type USER or Driver Install is in progress & Launch context is system");
                    isSystemFree = false; // system is busy; cannot trigger new operation
                }
                else if (stateInfo.Any(item => item.Context == ELaunchContext.System))
                {
                    Logger.Info("StateInfo Context is SystemContext, Hence calling HandleSystemContextFlows method");
                    HandleSystemContextFlows(pluginResolver, eOperationType, stateInfo);
                }
            }

            // Save the new state if the system is free & event preference is not default
            if (isSystemFree && eOperationType != EOperationType.None)
            {
                Logger.Info("Saving the current app state" + isSystemFree + "returned true");
                // The save is not awaited, so the entry may not yet exist when this method
                // returns.
                centralDataStore?.SaveCurrentAppStateAsync(new StateInfo
                {
                    Context = ELaunchContext.User,
                    CurrentOwner = EScanSource.DordeTor,
                    IsServiceBusy = true,
                    IsUIBusy = true,
                    OperationType = eOperationType,
                });
            }
            return isSystemFree;
        }
        catch (Exception ex)
        {
            Logger.Error("Error occurred while fetching/setting System State: " + ex.Message);
            // On any exception the system is reported free and no state is saved, so a data store
            // failure does not block the UI.
            return true;
        }
    }

    /// <summary>
    /// Forms arguments and launches the UI
    /// </summary>
    /// <param name="args"></param>
    /// <param name="serviceWindowLauncher"></param>
    private static void FormArgumentsAndLaunchUI(CommandLineArgs args, IServiceWindowLauncher serviceWindowLauncher)
    {
        // Parts are first joined with '/' except before Sessionid, which gets a leading space.
        StringBuilder uwpArgsBuilder = new StringBuilder();

        uwpArgsBuilder.Append("Action=" + args.Action);
        uwpArgsBuilder.Append("/Mode=" + args.Mode);
        
        // Language is added only when present. Mode and Notification are always added, even when
        // empty.
        if (!string.IsNullOrEmpty(args.Language))
        {
            uwpArgsBuilder.Append("/Language=" + args.Language);
        }
        
        uwpArgsBuilder.Append("/Notification=" + args.Notification.ToString());
        // Replace changes the builder in place and turns every space, including any inside
        // argument values, into '/', because the URI launch protocol separates arguments with '/'.
        uwpArgsBuilder.Append(" /Sessionid=" + args.SessionId);

        // As we are using URI protocol to launch UI, Arguments must be seperated with '/'.
        StringBuilder uwpArgs = uwpArgsBuilder.Replace(' ', '/');

        // Task.Run() used to avoid the blocker in the current flow.
        Task.Run(() =>
        {
            // Launching the UWP app with the argument
            serviceWindowLauncher.LaunchUWP("TorritixInc.TorritixDordeTorforPCs_htrsf667h5kn2", "App", "?launch/" + uwpArgs?.ToString());
        });
    }

    /// <summary>
    /// Method to handle system context wrt services 
    /// </summary>
    /// <param name="pluginResolver">Instance of <see cref="IPluginResolver"/></param>
    /// <param name="eOperationType">Instance of <see cref="EOperationType"/></param>
    /// <param name="stateInfos">Instance of <see cref="List{T}"/></param>
    private static void HandleSystemContextFlows(IPluginResolver pluginResolver,
        EOperationType eOperationType, List<StateInfo> stateInfos)
    {
        // A running system-context hardware scan is cancelled unless the new operation is itself a
        // hardware scan.
        if (eOperationType != EOperationType.HardwareScan && stateInfos.Any(item => item.OperationType == EOperationType.HardwareScan))
        {
            Logger.Info("Calling Cancel Job for Hardware Scan");
            IHardwareDiagnostics hardwareDiagnostics = pluginResolver.GetExternalPlugin(UIPlugin.UIAgent, typeof(IHardwareDiagnostics), EServiceType.ConsumerServices) as IHardwareDiagnostics;
            // The request id comes from the recorded hardware config scan job. The cancel call is
            // made without waiting for its result.
            hardwareDiagnostics?.CancelJobAsync(new RequestDetails()
            {
                RequestId = HandlerUtilities.GetRequestIdFromJobDetails(EApiMessageId.HardwareConfigScan),
                LaunchContext = ELaunchContext.System,
                ScanSource = EScanSource.IoTExtension
            });
        }
        // The same rule applies to a system software scan, cancelled through the diagnostics
        // plugin with the Scan request id.
        if (eOperationType != EOperationType.SoftwareScan && stateInfos.Any(item => item.OperationType == EOperationType.SoftwareScan))
        {
            Logger.Info("Calling Cancel Job for SoftwareScan Scan");
            ISreDiagnostics sreDiagnostics = pluginResolver.GetExternalPlugin(UIPlugin.UIAgent, typeof(ISreDiagnostics), EServiceType.ConsumerServices) as ISreDiagnostics;
            sreDiagnostics?.CancelScanAsync(new SoftwareScanRequest()
            {
                RequestDetails = new RequestDetails()
                {
                    RequestId = HandlerUtilities.GetRequestIdFromJobDetails(EApiMessageId.Scan),
                    LaunchContext = ELaunchContext.System,
                    ScanSource = EScanSource.IoTExtension
                },
                ScanID = EApiMessageId.Scan.ToString(),
                Chatbot = false
            });
        }
        // A scheduled driver install is cancelled through the driver manager, identified by the
        // in-progress driver job id and the current session id.
        if (eOperationType != EOperationType.DriverInstallSchedule && stateInfos.Any(item => item.OperationType == EOperationType.DriverInstallSchedule))
        {
            Logger.Info("Calling Cancel Job for Driver Schedule Scan");
            IDriverManager driverManager = pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IDriverManager)) as IDriverManager;
            driverManager?.CancelAsync(new RequestDetails()
            {
                RequestId = HandlerUtilities.GetMessageIdFromJobDetailsInProgress("Driver").ToString(),
                LaunchContext = ELaunchContext.System,
                ScanSource = EScanSource.IoTExtension
            }, Utilities.ApplicationConstants.SessionId);
        }
    }

    /// <summary>
    /// Method to unsubscribe hardware agent events
    /// </summary>
    /// <param name="pluginResolver"></param>
    public static void UnsubscribeHardwareAgentEvent(IPluginResolver pluginResolver)
    {
        // Detaches the event processor's progress handler from the hardware agent.
        IHardwareDiagsEventProcessor hardwareDiagsEventProcessor = UIPlugin.DependencyContainer.GetService<IHardwareDiagsEventProcessor>();
        // The type pattern skips the detach when the plugin cannot be resolved.
        if ((pluginResolver.GetExternalPlugin(UIPlugin.UIAgent, typeof(IHardwareDiagnostics), EServiceType.ConsumerServices) is IHardwareDiagnostics hardwareAgent))
        {
            hardwareAgent.OnProgressChanged -= hardwareDiagsEventProcessor.OnProgressChangeEvent;
        }
    }

    /// <summary>
    /// Method to unsubscribe hardware agent enumeration events
    /// </summary>
    /// <param name="pluginResolver"></param>
    public static void UnsubscribeHardwareAgentEnumerationEvent(IPluginResolver pluginResolver)
    {
        IHardwareDiagsEventProcessor hardwareDiagsEventProcessor = UIPlugin.DependencyContainer.GetService<IHardwareDiagsEventProcessor>();
        // Same lookup as UnsubscribeHardwareAgentEvent, but it detaches the enumeration progress
        // handler from the same OnProgressChanged event.
        if ((pluginResolver.GetExternalPlugin(UIPlugin.UIAgent, typeof(IHardwareDiagnostics), EServiceType.ConsumerServices) is IHardwareDiagnostics hardwareAgent))
        {
            hardwareAgent.OnProgressChanged -= hardwareDiagsEventProcessor.OnEnumerationProgressChangeEvent;
        }
    }

    /// <summary>
    /// Method to unsubscribe software agent events
    /// </summary>
    /// <param name="pluginResolver"></param>
    public static void UnsubscribeSoftwareAgentEvent(IPluginResolver pluginResolver)
    {
        // Unlike the hardware variants, the plugin is cast with 'as' and used directly, so an
        // unresolved plugin raises a NullReferenceException to the caller.
        ISoftwareDiagsEventProcessor softwareDiagsEventProcessor = UIPlugin.DependencyContainer.GetService<ISoftwareDiagsEventProcessor>();
        (pluginResolver.GetExternalPlugin(UIPlugin.UIAgent, typeof(ISreDiagnostics), EServiceType.ConsumerServices) as ISreDiagnostics).ProgressEvent -= softwareDiagsEventProcessor.OnProgressChangeEvent;
    }

    /// <summary>
    /// Method to unsubscribe data migration events
    /// </summary>
    /// <param name="pluginResolver"></param>
    public static void UnsubscribeDataMigrationEvent(IPluginResolver pluginResolver)
    {
        // Detaches the data-migration response handler. An unresolved plugin throws, as in
        // UnsubscribeSoftwareAgentEvent.
        IDataMigrationEventProcessor dataMigrationEventProcessor = UIPlugin.DependencyContainer.GetService<IDataMigrationEventProcessor>();
        (pluginResolver.GetExternalPlugin(UIPlugin.UIAgent, typeof(IDataMigration), EServiceType.ConsumerServices) as IDataMigration).ResponseEvent -= dataMigrationEventProcessor.DataMigration_ResponseEvent;
    }

    /// <summary>
    /// Method to unsubscribe osrecovery events
    /// </summary>
    /// <param name="pluginResolver"></param>
    public static void UnsubscribeOsRecoveryEvent(IPluginResolver pluginResolver)
    {
        // Detaches the OS recovery response handler. An unresolved plugin throws, as in
        // UnsubscribeSoftwareAgentEvent.
        IOsRecoveryEventProcessor osRecoveryEventProcessor = UIPlugin.DependencyContainer.GetService<IOsRecoveryEventProcessor>();
        (pluginResolver.GetExternalPlugin(UIPlugin.UIAgent, typeof(IOsRecovery), EServiceType.ConsumerServices) as IOsRecovery).OnResponseReceived -= osRecoveryEventProcessor.OnResponseReceived;
    }

    /// <summary>
    /// Method to terminate osrecovery process
    /// </summary>
    /// <param name="pluginResolver"></param>
    public static void TerminateOsRecovery(IPluginResolver pluginResolver)
    {
        ITerminateAgents terminateAgents = UIPlugin.DependencyContainer.GetService<ITerminateAgents>();
        // Sub-agents are unloaded only when no UI is connected. While a UI is attached, nothing is
        // terminated.
        if (!(pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore).IsUIConnectedAsync().GetAsyncResult(false))
        {
            // Unloads consumer-service plugins for the user launch context, passed as the enum's
            // integer value.
            terminateAgents.UnLoadPluginsAndTerminateSubAgents(UIPlugin.UIAgent, EServiceType.ConsumerServices, (int)ELaunchContext.User, null);
        }
    }

    /// <summary>
    /// Method to Subscribe disk size change
    /// </summary>
    /// <param name="secondaryTriggerCondition"></param>
    /// <param name="methodToSubscribe"></param>
    /// <param name="eventName"></param>
    /// <param name="diskSpace"></param>
    public static void SubscribeToDiskSizeChange(SecondaryTriggerCondition secondaryTriggerCondition, EventManagerHandler methodToSubscribe, EScheulerJobEventName eventName, int diskSpace, IPluginResolver pluginResolver)
    {
        // Registers, or updates, a system-event job under the event name so that it triggers on
        // the given secondary condition with the given disk space value.
        SchedulerConfiguration schedulerConfiguration = new SchedulerConfiguration()
        {
            PrimaryTriggerCondition = PrimaryTriggerCondition.SystemEvent,
            SecondaryTriggerConditions = new List<SecondaryTriggerCondition>()
            {
                secondaryTriggerCondition
            },
            DiskSpace = diskSpace
        };
        (pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IScheduler)) as IScheduler).RegisterOrUpdateAsync(schedulerConfiguration, eventName.ToString(), Decimal.Zero);
    }

    /// <summary>
    /// Method to Unsubscribe/Subscribe scheduler events
    /// </summary>
    /// <param name="primaryTriggerCondition"></param>
    /// <param name="methodToSubscribe"></param>
    /// <param name="eventName"></param>
    /// <param name="TimeIntervalInMinutes"></param>
    public static void SubscribeToSchedulerEvent(PrimaryTriggerCondition primaryTriggerCondition, EventManagerHandler methodToSubscribe, EScheulerJobEventName eventName, int TimeIntervalInMinutes, IPluginResolver pluginResolver)
    {
        // Registers or updates a job under the event name with the given trigger and interval, for
        // example a TimeInterval trigger from ProcessMigrationNotification. The registration is
        // not awaited.
        SchedulerConfiguration schedulerConfiguration = new SchedulerConfiguration()
        {
            PrimaryTriggerCondition = primaryTriggerCondition,
            TimeIntervalInMinutes = TimeIntervalInMinutes
        };
        (pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IScheduler)) as IScheduler).RegisterOrUpdateAsync(schedulerConfiguration, eventName.ToString(), Decimal.Zero);
    }

    /// <summary>
    /// Get debug Log files
    /// </summary>
    /// <param name="logType"></param>
    /// <returns></returns>
    public static DebugLogsRequest GetDebugLogInfo(EDebugLogType logType)
    {
        // Returns a request for the given log type with an empty file list.
        Logger.Debug($"Creating object of type {logType}");
        DebugLogsRequest debugLogsRequest = new DebugLogsRequest
        {
            DebugLogType = logType,
            LogFilePath = new List<string>(),
        };
        return debugLogsRequest;
    }

    /// <summary>
    /// Upload logs to back end on failure
    /// </summary>
    /// <param name="pluginResolver">instance of <see cref="IPluginResolver"/></param>
    /// <param name="debugLogType">Type of logs to be collected</param>
    public static void UploadLogsOnFailure(IPluginResolver pluginResolver, EDebugLogType debugLogType = EDebugLogType.Agent)
    {
        // Failures while collecting or uploading logs are logged only and never reach the caller.
        Logger.Info("Uploading debug logs in failure case");

        try
        {
            IFileUpload fileUpload = pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IFileUpload)) as IFileUpload;
            List<DebugLogsRequest> debugLogsRequestsList = new List<DebugLogsRequest>();

            // By default upload the crash and UI logs
            List<EDebugLogType> debugLogTypeList = new List<EDebugLogType>() { EDebugLogType.RestServiceUIModule, EDebugLogType.UI };

            // With Agent, the default, the list becomes RestServiceUIModule, UI, Agent and
            // RestService. With RestService or MossService, only that type is added. Any other
            // value adds nothing.
            switch (debugLogType)
            {
                // Rest Service/UI logs or Agent Logs to be uploaded
                case EDebugLogType.RestService: debugLogTypeList.Add(EDebugLogType.RestService); break;
                case EDebugLogType.Agent: 
                    debugLogTypeList.Add(EDebugLogType.Agent);
                    debugLogTypeList.Add(EDebugLogType.RestService);
                    break;
                case EDebugLogType.MossService: debugLogTypeList.Add(EDebugLogType.MossService); break;
            }

            // Collect the log information
            foreach (EDebugLogType debugLog in debugLogTypeList)
            {
                // Each request is built by CommonUtility.GetDebugLogInfo, not by this class's
                // GetDebugLogInfo.
                debugLogsRequestsList.Add(CommonUtility.GetDebugLogInfo(debugLog));
            }

            // Trigger upload
            fileUpload.UploadDebugLogsAsync(debugLogsRequestsList);
        }
        catch (Exception ex)
        {
            Logger.Error($"Error uploading the logs to Back end: {ex.Message}");
        }
    }

    /// <summary>
    /// Generates Run As Admin click feed data
    /// </summary>
    /// <param name="pluginResolver">Plugin Resolver.</param>    
    /// <param name="pageName">Temp admin session requested page from Temp admin passcode page</param>
    public static void GenerateRunAsAdminClickFeedData(IPluginResolver pluginResolver, TempAdminAccessPasscodePage pageName, string validationStatusCode, BaseModel message)
    {
        try
        {
            Logger.Info(">> GenerateRunAsAdminClickFeedData");
            // No click feed is written unless the RunAsAdmin feature is enabled for the user
            // context. A missing policy manager throws and is caught below.
            if (!(pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IPolicyManager)) as IPolicyManager).GetFeatureStateAsync(EFeatureName.RunAsAdmin, ELaunchContext.User).GetAsyncResult(false))
            {
                return;
            }

            // Without a message dictionary there is no session id to attach, so nothing is
            // recorded.
            if (message?.MessageHeader?.Message == null)
            {
                return;
            }

            // A missing SessionId gives an empty string. A present key with a null value gives
            // null.
            string sessionId = message.MessageHeader.Message.TryGetValue("SessionId", out object sessionIdObj) ? sessionIdObj?.ToString() : string.Empty;

            // One entry is recorded per call. details1 holds the validation status code, such as
            // CODE200 or CODE201 from IsTempAdminSessionValid.
            var clickFeedLogs = new List<ClickFeedLogs>
            {
                new ClickFeedLogs
                {
                    page = pageName.ToString(),
                    pageSection = "VALIDATE_RUNASADMIN_TEMP_PASSCODE",
                    details1 = validationStatusCode,
                    details2 = "NA",
                    sessionid = sessionId
                }
            };

            var centralDataStore = pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            // Device, warranty and install details are read from the data store and passed with
            // the entry to the click feed utility.
            DeviceDetails deviceDetails = centralDataStore.GetDeviceDetailsAsync().GetAsyncResult(false);
            WarrantyDetails warrantyDetails = centralDataStore.GetWarrantyAsync().GetAsyncResult(false);
            InstallDetails installDetails = centralDataStore.GetInstallDetailsAsync().GetAsyncResult(false);
            IClickFeedUtility clickFeedUtility = UIPlugin.DependencyContainer.GetService<IClickFeedUtility>();
            clickFeedUtility.GenerateClickFeedData(clickFeedLogs, deviceDetails, warrantyDetails, installDetails, true);
            Logger.Debug("<< GenerateRunAsAdminClickFeedData");
        }
        catch (Exception ex)
        {
            Logger.Error("Exception while generating RunAsAdmin clickfeed file: " + ex.Message);
        }
    }

    /// <summary>
    /// Gets UI launch arguments
    /// </summary>
    /// <param name="processId"></param>
    [ExcludeFromCodeCoverage]
    public static UILaunchArgs GetUILaunchArgs(string processId, bool isValidRequest, Dictionary<string, string> requestParameters, out string errorType)
    {
        // errorType stays empty unless GetLaunchArguments returns one of the two error strings
        // checked below.
        errorType = "";
        Logger.Info("Method Called");
        // The process id is set before the try, so even a failed run returns an object carrying
        // it.
        UILaunchArgs launchArgs = new UILaunchArgs() { ProcessId = processId };
        try
        {
            // CDS Plugin 
            IPluginResolver pluginResolver = UIPlugin.DependencyContainer.GetService<IPluginResolver>();

            ICentralDataStore centralDataStore = pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
        
            // Any failure while reading these values jumps to the catch and returns launchArgs
            // partly filled.
            launchArgs.Version = centralDataStore.GetInstallDetailsAsync().GetAsyncResult(false).Version;
            launchArgs.Language = centralDataStore.GetAppSettingsValueAsync(EAppSetting.Language).GetAsyncResult(false);
            string privacyConsent = centralDataStore.GetAppSettingsValueAsync(EAppSetting.PrivacyConsentAccepted).GetAsyncResult(false);
            // The stored setting is a string and is converted to a bool.
            launchArgs.PrivacySetting = privacyConsent.GetBoolValueFromString();
            DeviceDetails deviceDetails = centralDataStore.GetDeviceDetailsAsync().GetAsyncResult(false);
            Logger.Info("CDS data loaded");
            launchArgs.Platform = deviceDetails.Platform;
            launchArgs.OSLocale = deviceDetails.OSLocale;
            launchArgs.IsUIConnected = centralDataStore.IsUIConnectedAsync().GetAsyncResult(false);
            Logger.Info($"is UI Connected  {launchArgs.IsUIConnected}");

            // Notification Plugin
            INotificationManager notificationManager = pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(INotificationManager)) as INotificationManager;
            Logger.Info("loaded Notification plugin");
            // A stored event id means the launch came from a notification. It is cleared after use
            // so later launches are not credited to the same notification.
            launchArgs.NotificationQueueId = notificationManager.GetAppSettingsValueAsync(EAppSetting.EventId).GetAsyncResult(false);
            if (!string.IsNullOrEmpty(launchArgs.NotificationQueueId))
            {
                launchArgs.LaunchSource = "WAC";
                notificationManager.SaveAppSettingValueAsync(EAppSetting.EventId, string.Empty).GetAsyncResult(false);
            }
            else if (IsAppIconClicked)
            {
                launchArgs.LaunchSource = "AppIcon";
                IsAppIconClicked = false;
            }

            // The configuration value is read as a string and converted to a bool. A missing key
            // gives false.
            bool isBrowserSupported = Convert.ToBoolean(UIServiceContainer.ApplicationConfiguration["IsUIBrowserSupported"]);
            string connectedBrowser = string.Empty;

            //Check if launch came in with browser details
            if (isBrowserSupported && requestParameters != null && requestParameters.TryGetValue("BrowserName", out var browserName))
                connectedBrowser = browserName;

            // The non-short-circuit & gives the same result as && for these bools. Full launch
            // arguments are built only for a valid request while no UI is connected.
            if (!launchArgs.IsUIConnected & isValidRequest)
            {
                // CurrentBrowserName is saved so that a later duplicate launch can report which
                // browser holds the session.
                launchArgs.ConnectedBrowser = CurrentBrowserName = connectedBrowser;
                // The request carries a single ClientSource argument set to UI, which satisfies
                // the argument-count check in GetLaunchArguments.
                string launchArgumentsResponse = GetLaunchArguments(new ClientRequest()
                {
                    RequestArguments = new List<Arguments>()
                    {
                        new Arguments()
                        {
                            Key = "ClientSource",
                            Value = EClientSource.UI.ToString()
                        }
                    }
                }, isBrowserSupported);

                Logger.Info($"Response from GetLaunchArguments, length {launchArgumentsResponse?.Length}");
                // On an error string, the method returns early: no session id is created and the
                // launch-arg event is not raised.
                if (launchArgumentsResponse == "Error: API Call Error" || launchArgumentsResponse == "Error: invalid Request")
                {
                    Logger.Error($"Error occured in loading the get launch args with error as  {launchArgumentsResponse}");
                    errorType = launchArgumentsResponse;
                    return launchArgs;
                }

                // The response is JSON from LaunchAguments.GetLaunchArguments, and its values are
                // copied into launchArgs.
                LaunchArgs deserializedLaunchArgs = JsonSerializer.Deserialize<LaunchArgs>(launchArgumentsResponse);
                launchArgs.SetLaunchArgs(deserializedLaunchArgs);

                // Version is reassigned after SetLaunchArgs, so the install-details version is
                // what the caller receives regardless of what that call set.
                launchArgs.Version = centralDataStore.GetInstallDetailsAsync().GetAsyncResult(false).Version;
                launchArgs.SessionId = Utilities.CreateGuid.GenerateSessionId(Utilities.CreateGuid.SessionIdKey.PluginSession);

                // The new session id is also stored globally, where HandleSystemContextFlows reads
                // it when cancelling driver jobs.
                Utilities.ApplicationConstants.SessionId = launchArgs.SessionId;
                var projectType = centralDataStore.GetSubClientTypeAsync().GetAsyncResult(false);
                // Only the SAUIOverDCS project type reads the AutoUpdateUI preference. Every other
                // type always enables UI auto update.
                if (projectType == EProjectType.SAUIOverDCS)
                {
                    launchArgs.IsUIAutoUpdateEnabled = Convert.ToString(centralDataStore.GetPreferenceValueAsync(EPreference.AutoUpdateUI).GetAsyncResult(false)).ToBoolean();
                }
                else
                {
                    launchArgs.IsUIAutoUpdateEnabled = true;
                }
            }
            //Handle the casee for multiple instance.
            else if (isBrowserSupported & isValidRequest)
            {
                launchArgs.ConnectedBrowser = CurrentBrowserName;
                Logger.Info("Send message that UI already connected.");
                var messageRouterManager = UIPlugin.DependencyContainer.GetService<IMessageRouterManager>();
                RedirectToUIPage(EPage.UIAlreadyConnected.ToString(), messageRouterManager);
            }
            // Subscribers are notified on a pool thread after either branch, but not when an
            // exception or the early error return cuts the method short.
            Task.Run(() => RaiseOnGetLaunchArgumentEvent());
        }
        catch (Exception e)
        {
            Logger.Error($"Error occured in loading the get launch args with error as  {e.Message}");
            Logger.Error(e.StackTrace);
        }
        return launchArgs;
    }

    public static void RaiseOnGetLaunchArgumentEvent()
    {
        Logger.Debug($"Raising event GetLaunchArg");
        GetLaunchArgEvent?.Invoke(null, EventArgs.Empty);
    }

    /// <summary>
    /// Method to start WebSocket server
    /// </summary>
    public static void StartWebSocketServer()
    {
        //Get an instance of WSS server
        WSSServer = UIPlugin.DependencyContainer.GetService<IWebSocketServerManager>();
    }

    /// <summary>
    /// Method to get UI Session.
    /// </summary>
    /// <returns></returns>
    public static string GetUISession()
    {
        // Returns the current session that the message router holds for the UI client.
        IMessageRouterManager messageRouterManager = UIPlugin.DependencyContainer.GetService<IMessageRouterManager>();
        return messageRouterManager.GetClientSession(EClientSource.UI);
    }

    /// <summary>
    /// Method to Refresh UI Session Signature
    /// </summary>
    public static void RefreshSessionSignature()
    {
        IMessageRouterManager messageRouterManager = UIPlugin.DependencyContainer.GetService<IMessageRouterManager>();
        // Passes the UI client's connected state as true to the message router, with the last
        // argument set to true. This is how the UI session signature is refreshed.
        messageRouterManager.UpdateClientConnectionState(true, EClientSource.UI,true);
    }

    /// <summary>
    /// gets the launch arguments
    /// </summary>
    /// <param name="requestMessage"></param>
    /// <param name="isBrowser"></param>
    /// <returns></returns>
    public static string GetLaunchArguments(ClientRequest requestMessage, bool isBrowser = false)
    {
        try
        {
            // The router, resolver and certificate utility are resolved before any checks. A
            // failure in any later step falls through to the error string.
            IMessageRouterManager messageRouterManager = UIPlugin.DependencyContainer.GetService<IMessageRouterManager>();
            IPluginResolver pluginResolver = UIPlugin.DependencyContainer.GetService<IPluginResolver>();
            var certificateUtility = UIPlugin.DependencyContainer.GetService<ICertificateUtilityExtn>();

            // A null request also fails this check, because the null-conditional makes the
            // comparison false. Both cases return "Error: invalid Request".
            if (requestMessage?.RequestArguments.Count > 0)
            {
                if (ApplicationConstants.LoggedInUserInfo != null)
                {
                    // For a user not yet known to be admin, elevation is checked again. If it is
                    // re-checked, the cached feature-state data is cleared so feature states can
                    // be read afresh.
                    if (!ApplicationConstants.LoggedInUserInfo.IsAdminUser)
                    {
                        var serviceWindowLauncher = UIPlugin.DependencyContainer.GetService<IServiceWindowLauncher>();
                        ApplicationConstants.LoggedInUserInfo.IsAdminUser = serviceWindowLauncher.CheckDordeTorAppWireElevated();

                        (pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IPolicyManager)) as IPolicyManager).ClearFeatureStateDataSetAsync().GetAsyncResult(false);
                    }
                }

                var clientSource = LaunchAguments.GetClientSource(requestMessage);
                // The session for the requesting client is read before the server starts. It is
                // sent back as a string in the launch arguments.
                var session = messageRouterManager.GetClientSession(clientSource);

                // The browser path starts a server with no certificate and returns an empty
                // thumbprint, skipping the certificate steps below.
                if (isBrowser)
                {
                    // WSSServer is replaced from the container on every browser request, and
                    // StartServer is called each time regardless of IsServerRunning.
                    StartWebSocketServer();
                    Logger.Info($"Self signed Certificate created successfully. Starting the Server.");
                    IsServerRunning = WSSServer.StartServer(null, EClientSource.UI);
                    Logger.Info($"GetLaunchArgumentsAsync - IsServerRunning : {IsServerRunning}");
                    // Removing the handler before adding it keeps a single subscription when the
                    // same server instance is reused.
                    WSSServer.OnWebSocketDisconnected -= WSSServer_OnWebSocketDisconnected;
                    WSSServer.OnWebSocketDisconnected += WSSServer_OnWebSocketDisconnected;
                    
                    // The launch arguments carry the client source, the server port, an empty
                    // thumbprint and the session.
                    return LaunchAguments.GetLaunchArguments(clientSource, WSSServer.WSSPort.ToString(), "", session.ToString());
                }

                // ProgramDataDir from the install details locates the certificate folder.
                InstallDetails installDetails = (pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore).GetInstallDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                var certPath = FolderPath.GetFolderPath(EFeaurePath.Certificate, installDetails.ProgramDataDir);

                Logger.Info($"GetLaunchArgumentsAsync - IsServerRunning : {IsServerRunning}");

                // A certificate is created and the server started only when no server is running
                // yet. Otherwise the existing WSSServer and its port are reused.
                if (!IsServerRunning)
                {
                    X509Certificate2 serverCertificate = certificateUtility.CreateSelfSignCertificate(certPath);
                    // If certificate creation returns null, the server is not started. WSSServer
                    // then keeps any earlier value, which may be null and would throw on the port
                    // read below.
                    if (serverCertificate != null)
                    {
                        //Start local WSS Server
                        StartWebSocketServer();
                        Logger.Info($"Self signed Certificate created successfully. Starting the Server.");
                        IsServerRunning = WSSServer.StartServer(serverCertificate, EClientSource.UI);
                        Logger.Info($"GetLaunchArgumentsAsync - IsServerRunning : {IsServerRunning}");
                       
                        WSSServer.OnWebSocketDisconnected -= WSSServer_OnWebSocketDisconnected;
                        WSSServer.OnWebSocketDisconnected += WSSServer_OnWebSocketDisconnected;
                    }
                }
                // The first .pfx file in the certificate folder supplies the thumbprint. With none
                // found, the path is empty, the certificate load throws, and the caller gets the
                // error string.
                string[] pfxFile = System.IO.Directory.GetFiles(certPath, "*.pfx");
                var certPfxPath = pfxFile != null && pfxFile.Length > 0 ? pfxFile[0] : string.Empty;
                Logger.Info($"GetLaunchArgumentsAsync - CertificatePath : {certPfxPath}");

                // The launch arguments carry the client source, the server port, the certificate
                // thumbprint and the session.
                return LaunchAguments.GetLaunchArguments(clientSource, WSSServer.WSSPort.ToString(), new X509Certificate2(certPfxPath).Thumbprint, session.ToString());
            }
            Logger.Info($"GetLaunchArgumentsAsync - ClientRequest/arguments not provided");
        }
        catch (Exception ex)
        {
            Logger.Error($"Error while getting launchArgs {ex.Message}");
        }

        // Reached when no arguments were supplied or any step threw. GetUILaunchArgs checks for
        // this exact string.
        return "Error: invalid Request";
    }

    /// <summary>
    /// Logs the connected WebSocket client source
    /// </summary>
    public static void WSSServer_OnWebSocketConnected(object sender, EClientSource e)
    {
        // Only logs which client source connected. No state is changed.
        Logger.Info($"WebSocket Connected and Client Source {e}");
    }

    /// <summary>
    /// Determines if the ui connected 
    /// </summary>
    /// <returns>true/false</returns>
    public static bool IsUIConnected()
    {
        if (UIPlugin.DependencyContainer.GetService<IPluginResolver>().GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) is ICentralDataStore centralDataStore)
        {
            // The setting is stored as a string. A missing or non-boolean value gives false, the
            // same as an unresolved data store.
            if (bool.TryParse(centralDataStore.GetAppSettingsValueAsync(EAppSetting.IsUIComponentConnected).GetAsyncResult(false), out bool flag))
            {
                return flag;
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// Gets the UI language setting
    /// </summary>
    /// <returns></returns>
    public static string GetLanguage()
    {
        // The stored language is returned as is, even if empty. en-US is used only when the data
        // store cannot be resolved.
        if (UIPlugin.DependencyContainer.GetService<IPluginResolver>().GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) is ICentralDataStore centralDataStore)
        {
            return centralDataStore.GetAppSettingsValueAsync(EAppSetting.Language).GetAsyncResult(false);
        }
        return "en-US";
    }

    /// <summary>
    /// Handles a disconnect by clearing the stored UI-connected flag, which IsUIConnected reads.
    /// Other client sources are ignored.
    /// </summary>
    public static void WSSServer_OnWebSocketDisconnected(object sender, EClientSource e)
    {
        try
        {
            Logger.Debug("Inside UIPlugin");
            if (e == EClientSource.UI)
            {
                if (UIPlugin.DependencyContainer.GetService<IPluginResolver>().GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) is ICentralDataStore centralDataStore)
                {
                    // The flag is stored as the string "false" to match how IsUIConnected parses
                    // it.
                    centralDataStore.SaveAppSettingValueAsync(EAppSetting.IsUIComponentConnected, "false").GetAsyncResult(false);
                }
            }
        }
        catch (Exception ex)
        {
            // A failure only logs, so the stored flag may still read true after a disconnect.
            Logger.Error($"Error while updating app setting{ex.Message}");
        }
    }

    /// <summary>
    /// Check whether ValidateRunAsAdmin is enabled and isAdmin or valid passcode.
    /// </summary>
    /// <param name="pluginResolver">Plugin Resolver.</param>
    /// <param name="message">BaseModel message.</param>
    /// <returns>True or false.</returns>
    public static bool IsTempAdminSessionValid(IPluginResolver pluginResolver, BaseModel message, TempAdminAccessPasscodePage tempAdminAccessPasscodePage)
    {
        Logger.Info(">> IsTempAdminSessionValid");
        bool IsValidTempAdmin = false;

        try
        {
            var serviceWindowLauncher = UIPlugin.DependencyContainer.GetService<IServiceWindowLauncher>();
            // An admin user passes without a passcode, and no click feed entry is written for that
            // case.
            var isLoggedOnUserAdmin = serviceWindowLauncher.CheckAdminPrivilegesForCurrentUser();
            if (isLoggedOnUserAdmin)
            {
                Logger.Info("Logged on user is Admin, no need to validate passcode.");
                return true;
            }

#pragma warning disable CS8073
            // Without a PassCode entry the result is false, and nothing is recorded.
            if (message?.MessageHeader?.Message == null || !message.MessageHeader.Message.ContainsKey("PassCode"))
            {
                return IsValidTempAdmin;
            }
#pragma warning restore CS8073

            // A null PassCode value throws on ToString below, and the catch leaves the result
            // false.
            var passcodeObj = message?.MessageHeader?.Message["PassCode"];
            if (string.IsNullOrWhiteSpace(passcodeObj.ToString()))
            {
                Logger.Error("Temp Admin session passcode is missing in the message header.");
                return IsValidTempAdmin;
            }
            // The validation result is returned, and CODE200 or CODE201 is recorded for the page
            // that asked.
            IsValidTempAdmin = IsValidPassCode(pluginResolver, passcodeObj);
            GenerateRunAsAdminClickFeedData(pluginResolver, tempAdminAccessPasscodePage, IsValidTempAdmin ? "CODE200" : "CODE201", message);
        }
        catch (Exception ex)
        {
            // Any exception leaves the last assigned result, which is false unless validation
            // already completed.
            Logger.Error("Exception at IsTempAdminSessionValid: " + ex.Message);
        }

        // An exception thrown while writing the click feed is caught inside that method, so it
        // cannot change this result.
        return IsValidTempAdmin;
    }

    /// <summary>
    /// Check whether passed key is valid or not.
    /// </summary>
    /// <param name="pluginResolver">Plugin Resolver.</param>
    /// <param name="passCode"></param>
    /// <returns>True or false.</returns>
    public static bool IsValidPassCode(IPluginResolver pluginResolver, object passCode)
    {
        bool isValid = false;

        var policyManager = pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IPolicyManager)) as IPolicyManager;
        // The count starts at 15 and is used as the fallback when the policy has no TimeInterval
        // setting.
        int allowedPreviousOtpCount = 15;
        object timeInterval = policyManager.GetFeatureSettingsAsync(EFeatureSettingKeys.TimeInterval, ELaunchContext.User).GetAsyncResult(false) ?? allowedPreviousOtpCount;
        // The parsed setting replaces the count, and a failed parse sets it to 0. For example,
        // "10" gives 10, a null setting gives 15, and "abc" gives 0.
        Int32.TryParse(Convert.ToString(timeInterval), out allowedPreviousOtpCount);

        // The shared secret is read from the agent profile registry key. An empty or missing value
        // fails validation at once.
        string sharedSecret = UIPlugin.DependencyContainer.GetService<IRegistryUtility>().GetPropertyValue("RegKey", "SOFTWARE\\TORRITIX\\DordeTorAgent\\Profile");
        
        if (string.IsNullOrEmpty(sharedSecret))
        {
            Logger.Error("RegKey is Empty, can't validate Passcode."); 
            return isValid;
        }
        
        // The generator is built from the secret's ASCII bytes with a 60-second step, SHA-512 and
        // 6 digits.
        var totp = new Totp(Encoding.ASCII.GetBytes(sharedSecret), 60, OtpHashMode.Sha512, 6, null);
        // The passcode's string form is checked against the current code and the number of earlier
        // codes given by allowedPreviousOtpCount.
        isValid = totp.IsTotpMatchingAnyPreviousOtps(passCode.ToString(), allowedPreviousOtpCount);

        Logger.Info($"IsTempAdminSessionValid status - {isValid}");
        return isValid;
    }

    /// <summary>
    /// returns whether ValidateRunAsAdminFeature is enabled
    /// </summary>
    /// <param name="pluginResolver"></param>
    /// <returns></returns>
    public static bool IsTemporaryAdminSessionFeatureEnabled(IPluginResolver pluginResolver)
    {
        var policyManager = pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IPolicyManager)) as IPolicyManager;
        // Mirrors the RunAsAdmin user-context feature state. A missing policy manager throws to
        // the caller.
        if (policyManager.GetFeatureStateAsync(EFeatureName.RunAsAdmin, ELaunchContext.User).GetAsyncResult(false))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Check if preference value set from the app settings is allowed or disallowed
    /// </summary>
    /// <param name="pluginResolver">Plugin Resolver.</param>
    /// <returns></returns>
    public static bool IsPreferenceAllowedByItAdmin(IPluginResolver pluginResolver,string featureName)
    {
        // The result starts as false, so a missing data store or an exception reports the
        // preference as not allowed.
        bool isAllowed = false;
        try
        {
            ICentralDataStore centralDataStore = pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;

            if (centralDataStore == null)
            {
                return isAllowed;
            }

            EPreference preferenceValue = EPreference.None;
            // Names are matched case-insensitively by upper-casing them first. A null name goes to
            // the default case.
            switch (featureName?.ToUpper())
            {
                // Both spellings of the hardware scan feature map to the same scan-hardware
                // preference.
                case "SCANHARDWARE":
                case "HARDWARESCAN":
                    preferenceValue = EPreference.ScanHardwareEvent;
                    break;
                case "DRIVERINSTALLATION":
                    preferenceValue = EPreference.DriverNotificationEvent;
                    break;
                // A feature with no preference mapping is always allowed, before the data store is
                // even queried.
                default:
                    return true; // Feature for which preference check not required. Return default
            }
            // The stored preference value is converted to a bool. The async call is blocked on
            // with ConfigureAwait(false).
            isAllowed = centralDataStore.GetPreferenceValueAsync(preferenceValue).ConfigureAwait(false).GetAwaiter().GetResult().ToBoolean();
        }
        catch (Exception ex)
        {
            Logger.Error("Error occurred while doing preference check: " + ex.Message);
        }
        return isAllowed;
    }
}
