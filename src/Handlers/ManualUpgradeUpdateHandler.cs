/*
 * Starts the installer with a showui argument when the UI asks for a manual upgrade, reports
 * whether it launched, then closes the UI. LaunchInstaller gets the install bin directory from the
 * central data store, fills the shared launch-arguments object and checks the executable's
 * certificate. It launches the installer without waiting for it to exit, and on success records
 * InstallationInProgress as the installer launch state. Invoke sends that outcome as the response
 * status, then asks the terminate helper to close the UI whether or not the launch succeeded. An
 * exception thrown before the close skips it and sends an error acknowledgement.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers.Terminate;
using Torritix.DordeTor.Client.SecurityHelper;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities.Contracts;
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers
{
    [SupportedOSPlatform("windows")]
    public class ManualUpgradeUpdateHandler : BaseHandler
    {
        #region Private Members
        private readonly ILogger Logger = LogManager.GetLogger(typeof(ManualUpgradeUpdateHandler), null);
        /// <summary>
        /// One injected instance whose ExePath, Arguments and WaitForExit are overwritten on every
        /// LaunchInstaller call.
        /// </summary>
        private readonly ILaunchProcessArguments _launchProcessArguments;
        private readonly IServiceWindowLauncher _serviceWindowLauncher;
        private readonly ICertificateUtility _certificateUtility;
        private readonly IPluginResolver _pluginResolver;
        private readonly ITerminateHelper _terminateHelper;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new <see cref="ManualUpgradeUpdateHandler"/>
        /// </summary>
        /// <param name="messageRouterManager"></param>
        public ManualUpgradeUpdateHandler(IPluginResolver pluginResolver, ICertificateUtility certificateUtility, ILaunchProcessArguments launchprocesArgs, IServiceWindowLauncher serviceWindowLauncher, IMessageRouterManager messageRouterManager, ITerminateHelper terminateHelper) : base(messageRouterManager)
        {
            _pluginResolver = pluginResolver;
            _launchProcessArguments = launchprocesArgs;
            _serviceWindowLauncher = serviceWindowLauncher;
            _certificateUtility = certificateUtility;
            _terminateHelper = terminateHelper;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Invokes the manual upgrade update message
        /// </summary>
        /// <param name="message"></param>
        public override void Invoke(BaseModel message)
        {
            try
            {
                BaseModel response = GetDefaultResponse(message);
                response.MessageHeader.Message = new Dictionary<string, object>();
                // False when the certificate check fails or the launcher does not report success;
                // the status is what tells the UI the outcome.
                response.MessageHeader.Status = LaunchInstaller();
                MessageRouter.SendMessageToExternalClient(response);
                Logger.Info("Response sent for MessageID = " + message.MessageHeader.MessageID + ", and Command = " + message.MessageHeader.Command);

                // Built only after the response has been sent, so the UI receives the launch
                // status before it is told to close.
                BaseModel baseModel = UiPluginHelper.FormBaseModelReponseToUI(new CommandMapping { Command = "CloseUI", MessageID = "Terminate" }, null);
                // Runs even when the launch failed, so the UI closes in both cases.
                _terminateHelper.CloseUI(baseModel, false);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occured while processing request " + ex.Message);
                SendAckMessageOnErrorToExternalClient(message);
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Launch the Installer
        /// </summary>
        /// <returns>True if launch is successful else False</returns>
        private bool LaunchInstaller()
        {
            // Stays false unless the certificate validates and the launcher returns true.
            bool IsOpened = false;
            ICentralDataStore centralDataStore = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            // The null-conditional guards only a null details object; installBinDir is then null
            // and goes to the path helper unchanged.
            string installBinDir = centralDataStore.GetInstallDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult()?.InstallBinDir;
            _launchProcessArguments.ExePath = FolderPath.GetExecutableFilePath(EFeaurePath.Installer, installBinDir);
            _launchProcessArguments.Arguments = " showui";
            // The handler does not wait for the installer to finish, so the response can go out
            // while the installer runs.
            _launchProcessArguments.WaitForExit = false;
            // The process starts only when the executable's certificate validates; otherwise
            // nothing is launched or recorded.
            if (_certificateUtility.ValidateFileCertificate(_launchProcessArguments.ExePath))
            {
                IsOpened = _serviceWindowLauncher.LaunchProcessAndReadStdOutput(_launchProcessArguments, "DordeTorInstaller");
            }
            if (IsOpened)
            {
                Logger.Info("Installation launch is successfull, updating the same is DB");
                // Saved only after a successful launch. If this save throws, Invoke sends an error
                // acknowledgement instead of a status even though the installer is already
                // running.
                centralDataStore.SaveAppSettingValueAsync(EAppSetting.InstallerLaunchState, EManualUpgradeState.InstallationInProgress.ToString()).ConfigureAwait(false).GetAwaiter().GetResult();
            }
            return IsOpened;
        }
        #endregion
    }
}
