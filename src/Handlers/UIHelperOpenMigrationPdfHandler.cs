/*
 * Opens a PDF named by the UI through the UI helper process. Invoke reads the path from the
 * request payload, turns each "~~" into a backslash, and passes it to OpenPdfUsingAppwire. That
 * method looks up the install directory and launches the helper with an OpenFile argument. The
 * default response is sent once the launch call returns, whatever the helper reports; any
 * exception clears the message status and sends an error acknowledgement.
 */
using System;
using System.Runtime.Versioning;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities.Contracts;
using Torritix.DordeTor.Client.DomainModel.Notification;
using Torritix.DordeTor.Client.Utilities;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers
{
    [SupportedOSPlatform("windows")]
    public class UIHelperOpenMigrationPdfHandler : BaseHandler
    {
        private readonly IPluginResolver _pluginResolver;

        private readonly IApplicationUtility ApplicationUtility;

        /// <summary>
        /// Logger interface to use for logging
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(UIHelperOpenMigrationPdfHandler));

        public UIHelperOpenMigrationPdfHandler(IPluginResolver pluginResolver, IApplicationUtility applicationUtility, IMessageRouterManager messageRouterManager)
            : base(messageRouterManager)
        {
            _pluginResolver = pluginResolver;
            ApplicationUtility = applicationUtility;
        }
        public override void Invoke(DomainModel.BaseModel message)
        {
            try
            {
                Logger.Debug("Processing OpenMigrationPDF command.");

                var response = GetDefaultResponse(message);
                // The PdfFilePath key must be present. A missing key throws KeyNotFoundException
                // and goes to the catch.
                var pdfFilePath = Convert.ToString(message.MessageHeader.Message[EWindowExternalApi.PdfFilePath.ToString()]);
                // Each "~~" in the incoming path stands for a backslash; for example,
                // "C:~~Docs~~guide.pdf" becomes "C:\Docs\guide.pdf".
                pdfFilePath = pdfFilePath.Replace("~~", "\\");
                OpenPdfUsingAppwire(pdfFilePath);

                base.MessageRouter.SendMessageToExternalClient(response);

                Logger.Info("Response sent for MessageID-"
                    + message.MessageHeader.MessageID
                    + " and Command-"
                    + message.MessageHeader.Command);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while processing OpenMigrationPDF request. Details:" + ex.Message);
                message.MessageHeader.Status = false;
                SendAckMessageOnErrorToExternalClient(message);
            }
        }
        private void OpenPdfUsingAppwire(string pdfFilePath)
        {
            var installDetails = (_pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore).GetInstallDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            string installBinDir = installDetails.InstallBinDir;
            // The quotes keep a path that contains spaces together as a single argument to the
            // helper.
            pdfFilePath = @"""" + pdfFilePath + @"""";
            Logger.Debug("MigrationPDF file path is " + pdfFilePath);
            // Item2 of the helper's result is its status flag. It is only logged, not reported
            // back to the UI.
            bool bStatus = ApplicationUtility.LaunchUIHelper(installBinDir, " OpenFile " + pdfFilePath, true).Item2;
            Logger.Debug($"final result is {bStatus}");
        }
    }
}
