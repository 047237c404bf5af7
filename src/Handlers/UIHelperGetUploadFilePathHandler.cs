/*
 * Lets the user pick a file through a helper process and reports the chosen path and its size to
 * the UI. The install directory comes from the central data store. The helper is launched from its
 * FrameworkAgents subfolder in file-dialog mode, and its text output is taken as the selected
 * path. Any exception, such as a missing install record or a path that does not exist, clears the
 * message status and sends an error acknowledgement.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Versioning;
using System.Text.Json;

using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities.Contracts;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers
{
    [SupportedOSPlatform("windows")]
    public class UIHelperGetUploadFilePathHandler  : BaseHandler
    {
        private readonly IPluginResolver PluginResolver;

        private readonly IApplicationUtility ApplicationUtility;

        /// <summary>
        /// Logger interface to use for logging
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(UIHelperGetUploadFilePathHandler));

        public UIHelperGetUploadFilePathHandler(IMessageRouterManager messageRouterManager, IPluginResolver pluginResolver, IApplicationUtility applicationUtility)
            : base(messageRouterManager)
        {
            PluginResolver = pluginResolver;
            ApplicationUtility = applicationUtility;
        }
        public override void Invoke(DomainModel.BaseModel message)
        {
            try
            {
                Logger.Debug("Processing GetUploadFilePath command.");

                BaseModel response = GetDefaultResponse(message);
                //Get install path
                InstallDetails installDetails = (PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore).GetInstallDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                // installDetails is used without a null check, so a store that returns no record
                // throws here and ends in the catch.
                Logger.Info("Install path " + installDetails.InstallBinDir);
                // Launching UiHelper to open File dialog
                var (output, bStatus) = ApplicationUtility.LaunchShowUIHelper(Path.Combine(installDetails.InstallBinDir, "FrameworkAgents"), " OpenFileDialog", true);

                response.MessageHeader.Message = new Dictionary<string, object>();
                if (!string.IsNullOrEmpty(output))
                {
                    Logger.Info("output is " + output);
                    response.MessageHeader.Message.Add(EWindowExternalApi.UploadLogPath.ToString(), output);
                    // The size is the file length formatted with group separators; for example,
                    // 1234567 bytes becomes "1,234,567" under an English culture. FileInfo.Length
                    // throws if the path does not name an existing file.
                    response.MessageHeader.Message.Add(EWindowExternalApi.UploadLogSizeBytes.ToString(), string.Format("{0:n0}", new FileInfo(output).Length));
                }
                else
                {
                    // With no output, the path is null and the size is the string "0", so both
                    // keys are always present in the payload.
                    response.MessageHeader.Message.Add(EWindowExternalApi.UploadLogPath.ToString(), null);
                    response.MessageHeader.Message.Add(EWindowExternalApi.UploadLogSizeBytes.ToString(), "0");
                }

                base.MessageRouter.SendMessageToExternalClient(response);

                Logger.Info("Response sent for MessageID-"
                    + message.MessageHeader.MessageID
                    + " and Command-"
                    + message.MessageHeader.Command);

                Logger.Debug("UIHelperGetUploadFilePathHandler: " + JsonSerializer.Serialize(response));
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while processing UIHelperGetUploadFilePathHandler request. Details:" + ex.Message);
                message.MessageHeader.Status = false;
                SendAckMessageOnErrorToExternalClient(message);
            }
        }
    }
}
