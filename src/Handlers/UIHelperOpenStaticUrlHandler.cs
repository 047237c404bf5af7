/*
 * Opens a page from the install's Resource folder in a browser when the UI asks for it. Invoke
 * reads the relative page path from the payload. OpenStaticURL resolves it under the Resource
 * folder, rejects anything that lands outside that folder, and opens it as a file URL, first
 * through Edge and then through the shell's default handler. The default response is sent only
 * after the launch succeeds; any exception clears the status and sends an error acknowledgement.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Versioning;
using System.Text.Json;

using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers
{
    [SupportedOSPlatform("windows")]
    public class UIHelperOpenStaticUrlHandler : BaseHandler
    {
        private readonly IPluginResolver PluginResolver;
        //Handle Microsoft Edge browser
        static string edgeExecutable = "MicrosoftEdge.exe";
        /// <summary>
        /// Logger interface to use for logging
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(UIHelperOpenStaticUrlHandler));

        public UIHelperOpenStaticUrlHandler(IPluginResolver pluginResolver, IMessageRouterManager messageRouterManager) 
            : base(messageRouterManager)
        {
            PluginResolver = pluginResolver;
        }
        public override void Invoke(DomainModel.BaseModel message)
        {
            try
            {
                Logger.Debug("Processing OpenStaticURL command.");

                var relativePagePath = message.MessageHeader.Message[EWindowExternalApi.TargetPath.ToString()].ToString();
                Logger.Info("URL received: " + relativePagePath);
                // The page is opened before the response is built, so a rejected path or a failed
                // launch produces only the error acknowledgement.
                OpenStaticURL(relativePagePath);

                BaseModel response = GetDefaultResponse(message);
                base.MessageRouter.SendMessageToExternalClient(response);

                Logger.Info("Response sent for MessageID-"
                    + message.MessageHeader.MessageID
                    + " and Command-"
                    + message.MessageHeader.Command);

                Logger.Debug("UIHelperOpenStaticUrl: " + JsonSerializer.Serialize(response));
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while processing OpenStaticURL request. Details:" + ex.Message);
                message.MessageHeader.Status = false;
                SendAckMessageOnErrorToExternalClient(message);
            }
        }
        private void OpenStaticURL(string relativePagePath)
        {
            string installBinDir = (PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore)?.GetInstallDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult()?.InstallBinDir;
            Logger.Info("installBinDir is: " + installBinDir);

            //Path of the file.
            string resourceDir = Path.GetFullPath(installBinDir + @"\Resource\");
            // GetFullPath collapses ".." segments. With install dir C:\App, a request for
            // "..\..\Windows\x.html" resolves to C:\Windows\x.html and fails the prefix check
            // below, while "help\a.html" resolves to C:\App\Resource\help\a.html and passes.
            string fullPath = Path.GetFullPath(resourceDir + relativePagePath);
            if (!fullPath.StartsWith(resourceDir, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Requested page is outside the resource folder.");
            }
            // Only spaces are escaped for the file URL; every other character is passed through
            // unchanged.
            string fileUrlPath = fullPath.Replace(" ", "%20");
            try
            {
                //Open in Microsoft Edge. 
                Process.Start(edgeExecutable, "file:///" + fileUrlPath);
            }
            catch (Exception ex)
            {
                // If starting Edge throws, the same file URL is handed to the shell with
                // UseShellExecute, so the system's registered handler opens it. An exception from
                // this second attempt is not caught here and reaches Invoke's catch.
                Logger.Debug("Microsoft Edge not available, hence launching in default browser" + ex.StackTrace);
                //Open in Default Browser.
                Process.Start(new ProcessStartInfo(@"file:///" + fileUrlPath) 
                { 
                    UseShellExecute = true 
                });
            }
        }
    }
}
