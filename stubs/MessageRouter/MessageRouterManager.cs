// Stand-in for the framework's message router (MessageRouter): dispatches messages to the plug-in's handlers.
using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Host;
using Torritix.DordeTor.Client.Logger;

namespace Torritix.DordeTor.Client.MessageRouter
{
    /// <summary>
    /// A UI message goes to the handler class named MessageID + Command + "Handler" (see
    /// <see cref="RequestHandlers"/>), an internal
    /// command to MessageId + "Api", and an agent's response to the handler of the job that its
    /// request id was stored under (see <see cref="ApiHandlers"/>).
    /// </summary>
    public class MessageRouterManager : IMessageRouterManager
    {
        private readonly ILogger _logger = LogManager.GetLogger(typeof(MessageRouterManager));

        private readonly IServiceProvider _serviceProvider;

        private readonly ConcurrentDictionary<EClientSource, string> _sessions = new ConcurrentDictionary<EClientSource, string>();

        private Dictionary<string, IBaseHandler> _handlers;

        public MessageRouterManager(IServiceProvider serviceProvider, List<EClientSource> clientSources)
        {
            _serviceProvider = serviceProvider;
            ClientSources = clientSources;
        }

        /// <summary>
        /// Sends a message to the connected external client; the WebSocket server sets it when it starts.
        /// </summary>
        public static Action<BaseModel> ExternalClientSender { get; set; }

        /// <summary>
        /// The client sources this router serves.
        /// </summary>
        public List<EClientSource> ClientSources { get; }

        /// <summary>
        /// The handler of each job type whose handler is not named after it (job type + "Api").
        /// </summary>
        public static Dictionary<EApiMessageId, string> ApiHandlers { get; } = new Dictionary<EApiMessageId, string>
        {
            { EApiMessageId.ApplySnapshot, "OsRecoveryApplySnapShotApi" },
            { EApiMessageId.CANCEL_MIGRATION, "MigrationUIStopApi" },
            { EApiMessageId.CDMVerificationCodeRequest, "PairingConfirmationApi" },
            { EApiMessageId.CDM_MIGRATION_CANCEL, "MigrationUICancelApi" },
            { EApiMessageId.CDM_MIGRATION_EXPAND_DETAIL_REPORT_TREE, "MigrationUIDetailedReportResponseApi" },
            { EApiMessageId.CDM_START_MIGRATION, "MigrationStatusApi" },
            { EApiMessageId.CancelPreCheckForDataMigration, "PreCheckMigrationResponseApi" },
            { EApiMessageId.CheckAndInitializeOsRecovery, "OsRecoverySpaceCheckApi" },
            { EApiMessageId.CloseApplicationForDataMigration, "PreCheckMigrationResponseApi" },
            { EApiMessageId.DCIOT, "IotRemoteActionApi" },
            { EApiMessageId.Diagnostics, "HardwareDiagsApi" },
            { EApiMessageId.FetchCDMDetails, "CompatibilityMigrationResponseApi" },
            { EApiMessageId.GetExpectedDurations, "MigrationStatusApi" },
            { EApiMessageId.GetFileNavigationDetails, "MigrationInfoDetailsApi" },
            { EApiMessageId.GetFolderTreeDetails, "MigrationInfoUIFolderTreeDetailsResponseApi" },
            { EApiMessageId.GetOsRecoverySettingsStatus, "OsRecoveryServiceVersionApi" },
            { EApiMessageId.GetTransferProcessStartStatus, "MigrationStatusApi" },
            { EApiMessageId.IOTAction, "IotRemoteActionApi" },
            { EApiMessageId.InstallDriver, "OsRecoveryDriverInstallApi" },
            { EApiMessageId.LaunchCDMUI, "PreCheckMigrationResponseApi" },
            { EApiMessageId.MigrationCloseApplications, "CloseApplicationResponseApi" },
            { EApiMessageId.MigrationInstallApplications, "InstallApplicationResponseApi" },
            { EApiMessageId.MigrationViewDetailReport, "MigrationUIDetailedReportResponseApi" },
            { EApiMessageId.MigrationViewSummaryReport, "MigrationReportResponseApi" },
            { EApiMessageId.OsRecoveryCreateBackup, "OsRecoveryBackUpExistsApi" },
            { EApiMessageId.OsRecoveryGetRestorePoints, "OsRecoveryRestorePointsApi" },
            { EApiMessageId.OsRecoveryInitialization, "OsRecoveryInitializationApi" },
            { EApiMessageId.OsRecoveryPreSetup, "OsRecoveryInstallApi" },
            { EApiMessageId.OsRecoverySetting, "OsRecoveryServiceVersionApi" },
            { EApiMessageId.ScanDrivers, "OsRecoveryDriverScanApi" },
            { EApiMessageId.SettingsUpdateNotification, "OsRecoverySaveSettingsApi" },
            { EApiMessageId.SoftwareScanCancel, "SoftwareScanApi" },
            { EApiMessageId.SoftwareScanFixMessage, "SecurityApi" },
            { EApiMessageId.SystemInfo, "HardwareDeviceApi" },
            { EApiMessageId.TroubleShootingOsRecovery, "OsRecoveryTroubleshootApi" },
            { EApiMessageId.UPDATED_DRIVE_MAPPING, "MigrationInfoUISetUpdatedDriveMappingApi" },
            { EApiMessageId.UPDATED_RECALCULATE_SPACE, "MigrationInfoRecalculateSpaceInformationResponseApi" },
            { EApiMessageId.driverScanInitiate, "DriverScanApi" },
            { EApiMessageId.scanAndApplyUpdates, "DriverInstallApi" },
        };

        /// <summary>
        /// The handler of each request (MessageID + Command) that the plug-in sends itself and whose handler is not
        /// named after it.
        /// </summary>
        public static Dictionary<string, string> RequestHandlers { get; } = new Dictionary<string, string>
        {
            { nameof(EApiMessageId.HardwareDiagnosticsDownloadAndExecute) + nameof(EApiCommand.Invoke), "HardwareDiagsRunDefaultHandler" },
        };

        private Dictionary<string, IBaseHandler> Handlers
        {
            get
            {
                // Resolved on first use: the handlers themselves depend on this router.
                return _handlers ??= _serviceProvider.GetServices<IBaseHandler>()
                    .GroupBy(handler => handler.GetType().Name)
                    .ToDictionary(group => group.Key, group => group.First());
            }
        }

        public void ProcessExternalRequest(BaseModel message)
        {
            if (message?.MetaData == null || message.MessageHeader == null)
            {
                _logger.Error("Dropped an external message without metadata or header.");
                return;
            }

            if (message.MetaData.SessionSignature != GetClientSession(message.MetaData.Source))
            {
                _logger.Error($"Dropped {message.MessageHeader.MessageID}/{message.MessageHeader.Command}: the session signature does not match {message.MetaData.Source}'s session.");
                return;
            }

            var request = message.MessageHeader.MessageID + message.MessageHeader.Command;
            Dispatch(RequestHandlers.TryGetValue(request, out var name) ? name : request + "Handler", handler => handler.Invoke(message));
        }

        public void ProcessInternalRequest(BaseCommand command)
        {
            Dispatch(command?.MessageId + "Api", handler => handler.Invoke(command));
        }

        public void ProcessInternalResponse(MessageResponse response, Dictionary<string, EApiMessageId> jobDetails)
        {
            var requestId = response?.RequestDetails?.FirstOrDefault()?.RequestId;
            if (requestId == null || jobDetails == null || !jobDetails.TryGetValue(requestId, out var apiMessageId))
            {
                _logger.Error($"Dropped a response to request '{requestId}': no job in progress has that id.");
                return;
            }

            var handlerName = ApiHandlers.TryGetValue(apiMessageId, out var name) ? name : apiMessageId + "Api";
            Dispatch(handlerName, handler => handler.Invoke(response));
        }

        public void SendMessageToExternalClient(BaseModel message)
        {
            var sender = ExternalClientSender;
            if (sender == null)
            {
                _logger.Error($"No external client is connected; {message?.MessageHeader?.MessageID}/{message?.MessageHeader?.Command} was not sent.");
                return;
            }

            sender(message);
        }

        public string GetClientSession(EClientSource source)
        {
            return _sessions.GetOrAdd(source, _ => Guid.NewGuid().ToString());
        }

        public void UpdateClientConnectionState(bool isConnected, EClientSource source, bool refreshSession)
        {
            _logger.Info($"{source} is {(isConnected ? "connected" : "disconnected")}.");
            if (source == EClientSource.UI && HostAgents.Get(typeof(ICentralDataStore)) is StandInCentralDataStore centralDataStore)
            {
                centralDataStore.IsUIConnected = isConnected;
            }
            if (refreshSession)
            {
                _sessions[source] = Guid.NewGuid().ToString();
            }
        }

        private void Dispatch(string handlerName, Action<IBaseHandler> invoke)
        {
            if (!Handlers.TryGetValue(handlerName, out var handler))
            {
                _logger.Error($"No handler named {handlerName} is registered.");
                return;
            }

            try
            {
                invoke(handler);
            }
            catch (Exception ex)
            {
                _logger.Error($"{handlerName} failed: {ex}");
            }
        }
    }
}
