/*
 * Opens the Internet Properties control panel page, then brings its window to the front.
 * RunCommand reuses the one injected launch-arguments object for two launches in turn: first
 * control.exe from the system directory, then a helper executable from the install bin directory,
 * which runs only if its file certificate validates. Invoke wraps the whole sequence; an exception
 * is logged and answered with an error acknowledgement, while success sends no reply.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.SecurityHelper;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.Utilities.Contracts;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.Troubleshoot
{
    /// <summary>
    /// This class provides the implementation to launch SetupMyPc
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class SetupMyPCLaunchDialogHandler : BaseHandler
    {
        //Private readonly variables
        private readonly ILaunchProcessArguments _launchProcessArguments;
        private readonly IServiceWindowLauncher _windowLauncher;
        private readonly ICertificateUtility _certificateUtility;
        private readonly IPluginResolver _pluginResolver;

        /// <summary>
        /// Parameterised constructor 
        /// </summary>
        /// <param name="certificateUtility"><see cref="ICertificateUtility"/></param>
        /// <param name="pluginResolver"><see cref="IPluginResolver"/></param>
        /// <param name="messageRouterManager"><see cref="IMessageRouterManager"/></param>
        /// <param name="serviceWindowLauncher"><see cref="IServiceWindowLauncher"/></param>
        /// <param name="launchProcessArguments"><see cref="ILaunchProcessArguments"/></param>
        public SetupMyPCLaunchDialogHandler(ICertificateUtility certificateUtility,
                                                IPluginResolver pluginResolver,
                                                IMessageRouterManager messageRouterManager,
                                                IServiceWindowLauncher serviceWindowLauncher,
                                                ILaunchProcessArguments launchProcessArguments) : base(messageRouterManager)
        {
            _launchProcessArguments = launchProcessArguments;
            _windowLauncher = serviceWindowLauncher;
            _certificateUtility = certificateUtility;
            _pluginResolver = pluginResolver;
        }

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(SetupMyPCLaunchDialogHandler));

        /// <summary>
        /// This method implements the handler invoke functionality.
        /// </summary>
        /// <param name="message"><see cref="BaseModel"/></param>
        public override void Invoke(BaseModel message)
        {
            try
            {
                RunCommand();
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred in while processing the request: " + ex.Message);
                // Only failures reply to the requester; a successful launch sends nothing back.
                SendAckMessageOnErrorToExternalClient(message);
            }
        }

        private void RunCommand()
        {
            // control.exe with "inetcpl.cpl,,0" opens Internet Options at tab index 0; the leading
            // space in the arguments separates them from the path.
            _launchProcessArguments.ExePath = Path.Combine(Environment.SystemDirectory, "control.exe");
            _launchProcessArguments.Arguments = string.Format(" {0}", "inetcpl.cpl,,0");
            // No wait, so the helper launch below starts while the control panel window may still
            // be opening.
            _launchProcessArguments.WaitForExit = false;
            _windowLauncher.LaunchProcessAndReadStdOutput(_launchProcessArguments, "");

            var centralDataStore = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;

            // Overwrites the same arguments object used above; blocks on install details to find
            // the helper in InstallBinDir.
            _launchProcessArguments.ExePath = Path.Combine(centralDataStore.GetInstallDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult().InstallBinDir, @"DordeTorAppWire.exe");
            // Gives the action name, the window title quoted so its space survives, and the
            // process name, producing " BringWindowToFront "Internet Properties" rundll32".
            _launchProcessArguments.Arguments = String.Format(" {0} {1} {2}", "BringWindowToFront", "\"Internet Properties\"", "rundll32");
            // A null list is passed to the certificate check; if validation fails, the helper is
            // not launched and no error is reported.
            if (_certificateUtility.ValidateFileCertificate(_launchProcessArguments.ExePath, (List<string>)null))
            {
                _windowLauncher.LaunchProcessAndReadStdOutput(_launchProcessArguments, "");
            }
        }
    }
}
