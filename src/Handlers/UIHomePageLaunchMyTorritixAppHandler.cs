/*
 * Launches the locally installed MyTorritix console when the client asks for it. Invoke checks two
 * component status values in the registry and looks for a console file under Program Files. Only
 * when both statuses are Running does it hand the first file found to LaunchMyTorritixApp. That
 * method validates the file's certificate, starts it through the UI helper in the install bin
 * directory and sends the success reply itself. Every other outcome, including exceptions, ends in
 * one error acknowledgement sent from Invoke.
 */
namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers
{
    using System;
    using System.IO;
    using System.Runtime.Versioning;
    using Torritix.DordeTor.Client.AgentContracts;
    using Torritix.DordeTor.Client.DomainModel;
    using Torritix.DordeTor.Client.Logger;
    using Torritix.DordeTor.Client.MessageRouter;
    using Torritix.DordeTor.Client.MessageRouter.Handler;
    using Torritix.DordeTor.Client.SecurityHelper;
    using Torritix.DordeTor.Client.ServiceRegistry;
    using Torritix.DordeTor.Client.Utilities;
    using Torritix.DordeTor.Client.Utilities.Contracts;

    /// <summary>
    /// Handles the request to launch MyTorritix application automatically.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class UIHomePageLaunchMyTorritixAppHandler : BaseHandler
    {
        #region Private variable

        private readonly IRegistryUtility _registryUtility;
        private readonly IPluginResolver _pluginResolver;
        private readonly IApplicationUtility _applicationUtility;
        private readonly ICertificateUtility _certificateUtility;

        private readonly ILogger logger = LogManager.GetLogger(typeof(UIHomePageLaunchMyTorritixAppHandler));
        /// <summary>
        /// The path is expanded once when the handler is created, so a later change to
        /// %ProgramFiles% is not seen. The fixed subfolder is appended to it.
        /// </summary>
        private readonly string myTorritixAppFolderPath = Path.Combine(Environment.ExpandEnvironmentVariables("%ProgramFiles%"), @"Torritix\MyTorritix\Console");

        #endregion Private variable

        #region Public Constructor

        /// <summary>
        /// Invoked by plugin framework
        /// </summary>
        /// <param name="messageRouterManager">message router manager</param>
        /// <param name="registryUtility">registryUtility</param>
        /// <param name="pluginResolver">pluginResolver</param>
        /// <param name="applicationUtility">applicationUtility</param>
        /// <param name="certificateUtility">certificateUtility</param>
        public UIHomePageLaunchMyTorritixAppHandler(IMessageRouterManager messageRouterManager, IRegistryUtility registryUtility, IPluginResolver pluginResolver, IApplicationUtility applicationUtility, ICertificateUtility certificateUtility)
            : base(messageRouterManager)
        {
            _pluginResolver = pluginResolver;
            _registryUtility = registryUtility;
            _applicationUtility = applicationUtility;
            _certificateUtility = certificateUtility;
        }
        #endregion Public Constructor

        #region Public Methods

        /// <summary>
        /// Handles the request to launch MyTorritix application automatically.
        /// </summary>
        /// <param name="message">The request to launch MyTorritix application automatically.</param>
        public override void Invoke(BaseModel message)
        {
            // The flag starts false and is set true by every path that must end in an error ack;
            // the success path sends its own response from LaunchMyTorritixApp.
            bool isResponseSendFailed = false;
            try
            {
                logger.Debug("Processing Launch MyTorritixApp command.");
                // Two registry status descriptions are read here. Both must be non-blank and the
                // console folder must exist before any file lookup happens.
                string ngaStatusDescription = _registryUtility.GetPropertyValue(Constants.StatusDescription, Constants.DCFComponentRegistryPath);
                string myTorritixStatusDescription = _registryUtility.GetPropertyValue(Constants.StatusDescription, Constants.NGAClientComponentRegistryPath);

                if (!string.IsNullOrWhiteSpace(ngaStatusDescription) && !string.IsNullOrWhiteSpace(myTorritixStatusDescription) &&
                    Directory.Exists(myTorritixAppFolderPath))
                {
                    // Only files with the thick-client extension count, and only the first entry
                    // returned is launched when several match.
                    FileInfo[] myTorritixAppFileInfo = DirectoryUtility.GetFileInfos(myTorritixAppFolderPath, Constants.MyTorritixThickClientFileExtension);
                    if (myTorritixAppFileInfo.Length > 0)
                    {
                        // Both statuses must equal Constants.Running ignoring case. Any other
                        // state ends in an error ack without launching.
                        if (ngaStatusDescription.EqualsIgnoreCase(Constants.Running) && myTorritixStatusDescription.EqualsIgnoreCase(Constants.Running))
                        {
                            isResponseSendFailed = LaunchMyTorritixApp(message, myTorritixAppFileInfo[0].FullName);
                        }
                        else
                        {
                            isResponseSendFailed = true;
                            logger.Debug($"The NGA Manager Status [{ngaStatusDescription}] or MyTorritix Status[{myTorritixStatusDescription}] is not in running state");
                        }
                    }
                    else
                    {
                        isResponseSendFailed = true;
                        logger.Debug("The MyTorritix Thick Client file is not present");
                    }
                }
                else
                {
                    isResponseSendFailed = true;
                    logger.Debug("The NGA Manager/MyTorritix Component Status Description or MyTorritix Thick Client application path is not present");
                }
            }
            catch (Exception exception)
            {
                isResponseSendFailed = true;
                logger.Error("Exception occurred in while processing MyTorritixApp request:" + exception.Message);
                logger.Debug("Exception occurred in while processing MyTorritixApp request." + exception.StackTrace);
            }

            // The error ack is sent once, after the try/catch, so each failure branch and each
            // exception yields exactly one error ack.
            if (isResponseSendFailed)
            {
                SendAckMessageOnErrorToExternalClient(message);
                logger.Info("Error response sent for MessageID-" + message.MessageHeader.MessageID + " and Command-" + message.MessageHeader.Command);
            }
        }
        #endregion Public Methods

        #region Private method
        /// <summary>
        /// Returns true when the caller must send an error ack, and false when the success reply
        /// has already been sent here.
        /// </summary>
        private bool LaunchMyTorritixApp(BaseModel message, string myTorritixAppFullPath)
        {
            bool isResponseSendFailed = false;
            // The default reply is built before launching but sent only on success.
            BaseModel response = GetDefaultResponse(message);
            ICentralDataStore centralDataStore = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            // The install bin directory is where the UI helper is started from. Any exception here
            // reaches Invoke's catch.
            string installedBinDir = centralDataStore.GetInstallDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult().InstallBinDir;

            logger.Debug("MyTorritixApp file path is " + myTorritixAppFullPath);
            // Nothing is launched unless the file passes the certificate check, and a failed check
            // is logged as an error.
            if (_certificateUtility.ValidateFileCertificate(myTorritixAppFullPath, null))
            {
                // The path is wrapped in double quotes so a path with spaces, like one under
                // Program Files, stays one argument. The helper receives " OpenFile " followed by
                // the quoted path.
                myTorritixAppFullPath = '"' + myTorritixAppFullPath + '"';
                // Only the second item of the returned tuple, the success flag, decides the
                // outcome; the first item is ignored.
                bool isSuccess = _applicationUtility.LaunchUIHelper(installedBinDir, " OpenFile " + myTorritixAppFullPath, true).Item2;
                logger.Debug($"final result is {isSuccess}");

                if (isSuccess)
                {
                    MessageRouter.SendMessageToExternalClient(response);
                    logger.Info("Response sent for MessageID-" + message.MessageHeader.MessageID + " and Command-" + message.MessageHeader.Command);
                }
                else
                {
                    isResponseSendFailed = true;
                }
            }
            else
            {
                isResponseSendFailed = true;
                logger.Error("The MyTorritix app certificate is not valid");
            }

            return isResponseSendFailed;
        }
        #endregion Private method
    }
}
