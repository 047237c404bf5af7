/*
 * Carries out the work behind UI client requests: it reports and saves the Torritix Connect state
 * in the central data store, and it launches the technician toolkit executable. Plugins such as
 * the central data store and the policy manager are looked up through the plugin resolver on each
 * call, and their async methods are waited on synchronously with GetAwaiter().GetResult(). The
 * toolkit launch checks things in this order: admin rights, whether the toolkit is already
 * running, and the executable's certificate. It then builds the arguments, closes the splash
 * screen, runs the process until it exits while bringing its window to the front, uploads the
 * toolkit log and saves a timestamp.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.Versioning;
using System.Text.Json;
using System.Threading.Tasks;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.AutoUpdateUtilities;
using Torritix.DordeTor.Client.DiagsHelper;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.Plugin.UICore.Interface;
using Torritix.DordeTor.Client.SecurityHelper;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.Utilities.Contracts;
using Torritix.DordeTor.Client.WebServiceLayer;
using Torritix.DordeTor.Client.WebSocketServer;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers
{
    /// <summary>
    /// Helper class for ClientRequest Handler
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class ClientRequestHelper : IClientRequestHelper
    {
        #region Private Members
        /// <summary>
        /// Reference object for <see cref="ILogger"/> for logging
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// Reference object for IPluginResolver to resolve various plugins
        /// </summary>
        private readonly IPluginResolver _pluginResolver;

        /// <summary>
        /// Reference object for <see cref="IServiceWindowLauncher"/> instance.
        /// </summary>
        private readonly IServiceWindowLauncher _serviceWindowLauncher;

        /// <summary>
        /// Reference object for <see cref="IMessageRouterManager"/> instance.
        /// </summary>
        private readonly IMessageRouterManager _messageRouter;

        /// <summary>
        /// Reference object for <see cref="IWebSocketServerManager"/> instance.
        /// </summary>
        private readonly IWebSocketServerManager _webSocketServerManager;

        /// <summary>
        /// The certificateutility instance
        /// </summary>
        private readonly ICertificateUtility _certificateUtility;

        /// <summary>
        /// Used only when the toolkit is launched, to download an updated hash database when the
        /// policy settings say one is available.
        /// </summary>
        private readonly IAutoUpdate _autoUpdate;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ClientRequestHelper" /> class.
        /// </summary>
        public ClientRequestHelper(IPluginResolver pluginResolver, IServiceWindowLauncher serviceWindowLauncher, IWebSocketServerManager webSocketServerManager, ICertificateUtility certificateUtility, IMessageRouterManager messageRouter, IAutoUpdate autoUpdate)
        {
            _pluginResolver = pluginResolver;
            _serviceWindowLauncher = serviceWindowLauncher;
            _webSocketServerManager = webSocketServerManager;
            _messageRouter = messageRouter;
            _certificateUtility = certificateUtility;
            _autoUpdate = autoUpdate;
        }
        #endregion

        /// <summary>
        /// Method to check whether Torritix Connect procedure needed or not
        /// </summary>
        /// <returns></returns>
        public List<Arguments> CheckTorritixConnectStatus()
        {
            Logger.Info("Check TorritixConnectStatus called");

            // The list always holds exactly one entry, keyed by the enum name, whose value is
            // "True" or "False" from bool.ToString().
            List<Arguments> arguments = new List<Arguments>()
                {
                    new Arguments()
                    {
                        Key=EClientApi.CheckTorritixConnectStatus.ToString(),
                        Value=GetTorritixConnectStatus().ToString()
                    }
                };
            return arguments;
        }

        private bool GetTorritixConnectStatus()
        {
            // When the EnableTorritixData feature is off, the result is false and the central data
            // store is never touched.
            if (!(
                    (_pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IPolicyManager))) as IPolicyManager)
                    .GetFeatureStateAsync(EFeatureName.EnableTorritixData)
                    .ConfigureAwait(false)
                    .GetAwaiter().GetResult()
                 )
                return false;

            // Stays true when the central data store cannot be resolved or when the stored
            // timestamp is recent; the stored TorritixConnectStatus value itself is never read
            // here.
            bool torritixConnectStatus = true;

            ICentralDataStore centralDataStore =
                (_pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore))) as ICentralDataStore;

            if (centralDataStore != null)
            {
                TorritixConnectDetails torritixConnectDetails
                    = centralDataStore.GetTorritixConnectDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();

                // Example: a timestamp of 10:00 checked at 12:30 gives 12:00 < 12:30, so the
                // status is reset and false is returned. A timestamp of 11:00 gives 13:00, which
                // is not earlier, so true is returned.
                if (torritixConnectDetails.TorritixConnectTimeStamp.AddHours(2) < DateTime.Now)
                {
                    // Saves a new details object with only the status set to false; its other
                    // properties keep their default values.
                    centralDataStore?.SaveTorritixConnectDetailsAsync(new TorritixConnectDetails() { TorritixConnectStatus = false }).ConfigureAwait(false).GetAwaiter().GetResult();
                    torritixConnectStatus = false;
                }
            }
            return torritixConnectStatus;
        }

        public void SaveTorritixConnectStatus(BaseModel request)
        {
            Logger.Info("Save TorritixConnectStatus called");
            // Takes the first request argument as the status text. An empty argument list throws
            // here, and the calling handler's catch then sends its default error response.
            string status = GetClientRequest(request).RequestArguments[0].Value;
            TorritixConnectDetails torritixConnectDetails = new TorritixConnectDetails();
            // A null or empty status leaves TorritixConnectStatus at its default. Text that is not
            // a boolean makes Convert.ToBoolean throw a FormatException.
            if (!string.IsNullOrEmpty(status))
            {
                torritixConnectDetails.TorritixConnectStatus = Convert.ToBoolean(status.ToLower());
            }
            ICentralDataStore centralDataStore = (_pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore))) as ICentralDataStore;
            centralDataStore.SaveTorritixConnectDetailsAsync(torritixConnectDetails).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        public bool LaunchToolKitUWP(BaseModel request)
        {
            try
            {
                // Non-admin users get false before any process check, certificate check or launch.
                if (!_serviceWindowLauncher.CheckAdminPrivilegesForCurrentUser())
                {
                    Logger.Info("Current user is not an Admin.");
                    return false;
                }

                // If the toolkit is already running, the splash screen is told so (IsTtkRunning
                // true) and true is returned. No new process is started and no certificate check
                // is made.
                if (IsAgentToolKitRunning())
                {
                    CloseAgenToolkitSplashScreen(true);
                    return true;
                }

                // An untrusted or missing executable stops the launch with false.
                if (!IsValidCertificateForAgentToolkit())
                    return false;

                return LaunchToolKitThroughUWP();
            }
            catch (Exception ex)
            {
                // Any exception from the steps above becomes a false result, so the handler still
                // sends a normal response.
                Logger.Error("Error occured while launhing AgentToolKit : " + ex.Message);
                return false;
            }
        }

        private bool LaunchToolKitThroughUWP()
        {
            // The arguments are built first, and this may download a hash database update before
            // the splash screen closes.
            List<string> args = GetLaunchToolkitArguments();
            CloseAgenToolkitSplashScreen(false);

            Logger.Info("Launching AgentToolKit");
            // Blocks until the toolkit process exits, because LaunchToolKit waits for its
            // background task.
            bool isTtkLaunched = LaunchToolKit(args);
            Logger.Info($"AgentToolKit exited with {isTtkLaunched.ToString()}");
            // The toolkit timestamp is saved whether or not the launch succeeded.
            SaveToolKitDetails();

            return isTtkLaunched;
        }

        private string ValidateHashDbCab(InstallDetails installDetails)
        {
            ///While launching Agent Toolkit update the HashDb if an update is available
            try
            {
                // Any failure while checking for or downloading the update gives an empty path, so
                // the toolkit is launched without a hash database argument.
                UpdateHashDbCab(
                    _autoUpdate,
                    (_pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IPolicyManager))) as IPolicyManager,
                    (_pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore))) as ICentralDataStore
                    );
            }
            catch (Exception)
            {
                Logger.Info(" DordeTorProcessor :Latest HashDBPath is failed to fetch.");
                return string.Empty;
            }

            ///After update get the HashDb directory
            string hashDBDir = FolderPath.GetSREPath(EFeaurePath.HashDB, installDetails.ProgramDataSREDir);

            ///If hashindex not exist then don't return the directory.
            if (!File.Exists(Path.Combine(hashDBDir, "Index.cab")))
                return string.Empty;

            // Returned only when Index.cab exists in the directory; otherwise the caller gets an
            // empty string and leaves the argument out.
            return hashDBDir;
        }

        private static void UpdateHashDbCab(IAutoUpdate autoUpdate, IPolicyManager policyManger, ICentralDataStore centralDataStore)
        {
            // The feature setting is cast straight to HashDBDetails. When no update is flagged,
            // nothing is downloaded.
            var hashDbDetails = (HashDBDetails)policyManger.GetFeatureSettingsAsync(EFeatureSettingKeys.HashDBDetails)
                .ConfigureAwait(false)
                .GetAwaiter()
                .GetResult();

            if (!hashDbDetails.IsUpdateAvailable)
            {
                return;
            }

            var proxyDetails = centralDataStore
                .GetProxyAsync()
                .ConfigureAwait(false)
                .GetAwaiter()
                .GetResult();

            // The download URL is the FTP server path constant followed by the policy's relative
            // path, fetched through the proxy stored in the central data store.
            autoUpdate.DownloadHashDb(AutoUpdateConstants.FtpServerPath + hashDbDetails.DownloadPathURL, ProxyUtility.ConvertProxyToWebProxy(proxyDetails));
        }

        private void UploadTtkLogFile()
        {
            // Called from the launch task only after the toolkit process has exited.
            Logger.Info("Uploading Agent Toolkit log file.");

            (_pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IFileUpload)) as IFileUpload).UploadCollectionsAsync(EUploadType.TechnicianAppLogFile).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        private void SaveToolKitDetails()
        {
            Logger.Info("Save AgentToolkit Timestamp");
            (_pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore).SaveTorritixConnectDetailsAsync(new TorritixConnectDetails() { ToolKitTimeStamp = DateTime.Now });
        }

        /// <summary>
        /// Launch processs TechnicianToolkit.exe with args
        /// </summary>
        /// <param name="args">Toolkit launch arguments</param>
        /// <returns>True-if ttk process finished with no error, otherwise false.</returns>
        public bool LaunchToolKit(List<string> args)
        {
            try
            {
                string hashDBPath = string.Empty;
                bool isLaunched = false;
                string agentToolKitExePath = GetAgentToolKitPath();
                // GetLaunchToolkitArguments yields four entries, or five when a hash database
                // directory was found, so a fifth entry is taken as that path.
                if (args.Count == 5)
                {
                    hashDBPath = args[4];
                }

                string ttkArguments = string.Empty;
                if (string.IsNullOrEmpty(hashDBPath))
                {
                    // Example: ["8080", "C:\Data", "9000", "s1"] becomes "8080" "C:\Data" "9000"
                    // "s1" "false", with each value wrapped in quotes. The literal "false" is
                    // always the fifth token. Quotes are stripped from each value so it stays one
                    // quoted token. With fewer than four entries an index exception is thrown,
                    // caught below, and false is returned.
                    ttkArguments = $"\"{RemoveQuotes(args[0])}\" \"{RemoveQuotes(args[1])}\" \"{RemoveQuotes(args[2])}\" \"{RemoveQuotes(args[3])}\" \"{"false"}\"";
                }
                else
                {
                    ttkArguments = $"\"{RemoveQuotes(args[0])}\" \"{RemoveQuotes(args[1])}\" \"{RemoveQuotes(args[2])}\" \"{RemoveQuotes(args[3])}\" \"{"false"}\" \"{RemoveQuotes(args[4])}\"";
                }
                // The certificate is checked again against the same subject list used by
                // IsValidCertificateForAgentToolkit. On failure, isLaunched stays false and
                // nothing runs.
                if (_certificateUtility.ValidateFileCertificate(agentToolKitExePath, new List<string>() { "Prinevo" }))
                {
                    // Install details give the bin directory of the UI helper executable used
                    // below.
                    var installDetails = (_pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore).GetInstallDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();



                    // The toolkit runs on a background task that waits for it to exit and then
                    // uploads its log. isLaunched is written inside the closure and read only
                    // after task.Wait.
                    var task = Task.Run(() =>
                    {
                        isLaunched = _serviceWindowLauncher.LaunchProcessAndReadStdOutput(new LaunchProcessArguments()
                        {
                            Arguments = $"\"{agentToolKitExePath}\" " + ttkArguments,
                            ExePath = agentToolKitExePath,
                            WaitForExit = true
                        });
                        ///After finishing TTK process need to collect technician toolkit logfile and upload.
                        UploadTtkLogFile();
                    });

                    int bringWindowToFrontAttempt = 0;
                    // The post-increment comparison passes for the values 0 through 4, so the
                    // helper is started five times, two seconds apart, over about ten seconds. The
                    // helper is not waited on.
                    while (bringWindowToFrontAttempt++ < 5)
                    {
                        Task.Delay(2000).ConfigureAwait(false).GetAwaiter().GetResult();
                        _serviceWindowLauncher.LaunchProcessAndReadStdOutput(new LaunchProcessArguments()
                        {
                            Arguments = $" BringWindowToFront TechnicianToolkit",
                            ExePath = Path.Combine(installDetails.InstallBinDir, "Torritix.DordeTor.Client.UIHelper.exe"),
                            WaitForExit = false
                        });
                    }
                    // Waits for the toolkit to exit so that isLaunched holds the process result
                    // before it is returned.
                    task.Wait();
                }
                return isLaunched;
            }
            catch (Exception)
            {
                // Exceptions, including bad argument counts and lookup failures, are reported as
                // false.
                return false;
            }
        }

        private static string RemoveQuotes(string value)
        {
            // A null value stays null, which string interpolation renders as empty, giving "".
            return value?.Replace("\"", string.Empty);
        }

        private List<string> GetLaunchToolkitArguments()
        {
            var centralDataStore = (_pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore))) as ICentralDataStore;
            var installDetails = centralDataStore.GetInstallDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            // The hash database is resolved first because it may trigger a download and decides
            // whether a fifth argument exists.
            string hashDBPath = ValidateHashDbCab(installDetails);

            List<string> args = new List<string>();
            // The positions matter to LaunchToolKit: 0 is the WebSocketPort app setting, 1 is
            // ProgramDataDir, 2 is the WSS port, 3 is the TTK client session, and 4 is the
            // optional hash database directory.
            args.Add(centralDataStore.GetAppSettingsValueAsync(EAppSetting.WebSocketPort).ConfigureAwait(false).GetAwaiter().GetResult());
            args.Add(installDetails.ProgramDataDir);
            args.Add(_webSocketServerManager.WSSPort.ToString());
            args.Add(_messageRouter.GetClientSession(EClientSource.TTK));
            if (!string.IsNullOrEmpty(hashDBPath))
                args.Add(hashDBPath);

            return args;
        }

        private bool IsValidCertificateForAgentToolkit()
        {
            string agentToolKitExePath = GetAgentToolKitPath();

            if (!string.IsNullOrEmpty(agentToolKitExePath))
            {
                Logger.Debug("Hot Key agentToolKitExePath :" + agentToolKitExePath);

                var subjectNames = new List<string> { "Prinevo" };
                // Only a file whose certificate validates against the listed subject name lets the
                // launch go ahead.
                if (_certificateUtility.ValidateFileCertificate(agentToolKitExePath, subjectNames))
                {
                    return true;
                }
                Logger.Error("Not Launching AgentToolKit since the instance is not trusted one.");
            }

            return false;
        }

        private string GetAgentToolKitPath()
        {
            var centralDataStore = (_pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore))) as ICentralDataStore;
            var installDetails = centralDataStore.GetInstallDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            // The executable path is fixed relative to the install directory.
            return Path.Combine(installDetails.InstallDir, @"TechnicianToolkit\TechnicianToolkit.exe");

        }

        private static bool IsAgentToolKitRunning()
        {
            // Matches by process name without the .exe extension, so any process with this name
            // counts as the toolkit running.
            if (Process.GetProcessesByName("TechnicianToolkit").Length > 0)
            {
                Logger.Info("Agent Toolkit process is running");
                return true;
            }

            Logger.Info("Agent Toolkit process is not running");
            return false;
        }

        private void CloseAgenToolkitSplashScreen(bool isTtkAgentRunning)
        {

            // Addressed from TTKAgent to TTK with the command Close. IsTtkRunning tells the
            // receiver whether an existing toolkit instance was found.
            var agentSplashScreenMessage = new BaseModel
            {
                MetaData = new MetaData
                {
                    Source = EClientSource.TTKAgent,
                    Target = EClientSource.TTK,
                    MessageType = EMessageType.Request,
                    Version = "1.0.0",
                    AckRequired = false
                },
                MessageHeader = new MessageHeader
                {
                    MessageID = "AgentToolKitSplashScreen",
                    Command = "Close",
                    Message = new Dictionary<string, dynamic>()
                    {
                        {"IsTtkRunning", isTtkAgentRunning}
                    },
                    Status = true
                }
            };
            Logger.Info("Close agent toolkit splash screen message send");
            // Sent on a background task so the launch sequence does not wait on delivery.
            Task.Run(() =>
            {
                _messageRouter.SendMessageToExternalClient(agentSplashScreenMessage);
            });
        }
        #region Public Methods
        /// <summary>
        /// Get the Client request object from base model
        /// </summary>
        /// <param name="request">Client request as base model</param>
        /// <returns>Return base model value as client request model</returns>
        public static ClientRequest GetClientRequest(BaseModel request)
        {
            // Relies on the stored entry's ToString producing the JSON of a ClientRequest. A
            // missing entry throws KeyNotFoundException, which is why the handler checks
            // ContainsKey first.
            return JsonSerializer.Deserialize<ClientRequest>(request.MessageHeader.Message[nameof(ClientRequest)].ToString());
        }

        #endregion
    }
}
