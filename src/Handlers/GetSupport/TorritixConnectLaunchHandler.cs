/*
 * Launches the remote assist tool for the passcode held in the central data store. Invoke
 * optionally acknowledges the request and reads the stored connection details. It accepts only the
 * RemoteAssist type and a passcode made of letters, digits and hyphens. It then fills the shared
 * launch arguments with the tool's path under the install directory and a command line carrying
 * the passcode. The process starts only when the executable's file certificate validates; no
 * result message is sent on success, and an exception is logged and answered with an error
 * acknowledgement.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.SecurityHelper;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities.Contracts;
using Microsoft.Extensions.DependencyInjection;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.MessageRouter;
using System;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Web;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.GetSupport
{
    /// <summary>
    /// Provides functionality to handle request from UI to launch workflow using TorritixConnect passcode
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class TorritixConnectLaunchHandler : BaseHandler
    {
        /// <summary>
        /// One injected arguments object is reused; each Invoke overwrites its path, arguments and
        /// flags before launching.
        /// </summary>
        private readonly ILaunchProcessArguments _launchProcessArguments;
        private readonly IServiceWindowLauncher _serviceWindowLauncher;
        private readonly IPluginResolver _pluginResolver;
        private readonly ICertificateUtility _certificateUtility;
        private readonly ILogger Logger = LogManager.GetLogger(typeof(TorritixConnectLaunchHandler));

        /// <summary>
        /// Constructor for TorritixConnectLaunchHandler.
        /// </summary>
        /// <param name="pluginResolver">The PluginResolver object.</param>
        /// <param name="launchprocesArgs">The LaunchProcessArguments object.</param>
        /// <param name="serviceWindowLauncher">The ServiceWindowLauncher object.</param> 
        /// <param name="messageRouterManager">The IMessageRouterManager object, for sending the reponse back.</param>
        public TorritixConnectLaunchHandler(IPluginResolver pluginResolver, ILaunchProcessArguments launchprocesArgs, IServiceWindowLauncher serviceWindowLauncher, ICertificateUtility certificateUtility, IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {

            _pluginResolver = pluginResolver;
            _launchProcessArguments = launchprocesArgs;
            _serviceWindowLauncher = serviceWindowLauncher;
            _certificateUtility = certificateUtility;
            
        }
        /// <summary>
        /// Invokes the TorritixConnectLaunchHandler process when launching remote assist from UI.
        /// </summary>
        /// <param name="message">The base model message object.</param>
        public override void Invoke(BaseModel message)
        {
            try
            {
                if (message.MetaData.AckRequired)
                {
                    Logger.Info("Sending Ack for " + message.MessageHeader.MessageID + "," + message.MessageHeader.Command);
                    SendAckMessageToExternalClient(message);
                }

                Logger.Debug("Start TorritixConnectLaunch()"); 

                ICentralDataStore dataStore = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
                TorritixConnectDetails connectDetails = dataStore.GetTorritixConnectDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult(); 

                // The type is compared with the enum member's name, so only the exact text
                // "RemoteAssist" passes; any other type just logs and returns without a reply to
                // the client.
                if (connectDetails.Type != nameof(ETorritixConnect.RemoteAssist))
                {
                    Logger.Error("Type is " + connectDetails.Type + " and not remote Assist");
                    return;
                }

                // The passcode is concatenated into the command line, so characters such as spaces
                // or quotes, which could split it into extra arguments, are refused. For example,
                // "AB12-CD" passes and "AB 12" does not, while a null or empty passcode gets
                // through this check.
                if (connectDetails.Passcode != null && !connectDetails.Passcode.All(c => char.IsLetterOrDigit(c) || c == '-'))
                {
                    Logger.Error("Passcode contains invalid characters.");
                    return;
                }

                string InstalledDirectory = dataStore?.GetInstallDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult().InstallDir;
                // With install directory C:\App the path becomes
                // C:\App\TorritixRemoteAssist\TorritixRemoteAssist.exe.
                _launchProcessArguments.ExePath= Path.Combine(InstalledDirectory, "TorritixRemoteAssist", "TorritixRemoteAssist.exe");
                // For passcode AB12-CD the arguments read " autodelete=false confirmconsent=false
                // code=AB12-CD chat=true"; a null passcode leaves code= empty.
                _launchProcessArguments.Arguments = " autodelete=false confirmconsent=false code=" + connectDetails.Passcode + " chat=true";
                // WaitForExit false lets the handler return while the tool keeps running, and
                // NoWindow false lets its window show.
                _launchProcessArguments.WaitForExit = false;
                _launchProcessArguments.NoWindow = false;

                // If validation fails, nothing is launched and nothing is reported to the client,
                // yet the log line below is still written.
                if (_certificateUtility.ValidateFileCertificate(_launchProcessArguments.ExePath))
                {
                    _serviceWindowLauncher.LaunchProcessAndReadStdOutput(_launchProcessArguments, "");
                }
                
                Logger.Info("Response sent for " + message.MessageHeader.MessageID + "," + message.MessageHeader.Command);
            }

            catch (Exception ex)
                {
                    Logger.Error("Exception occurred in while processing Launch request: " + ex.Message );
                    SendAckMessageOnErrorToExternalClient(message);
                }

        }
    }
}
