using log = Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.WebServiceLayer;
using Microsoft.AspNetCore.Http;
using System.Runtime.Versioning;
using System.Text.RegularExpressions;
using System.Web;
using logger = Torritix.DordeTor.Client.Logger.LogManager;
using Torritix.DordeTor.Client.Utilities;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.DordeTor.Client.Plugin.UICore.WebServer
{
    /// <summary>
    /// This class used as middle part of webserver and it cosume http context(request have all response and request related info)
    /// This used to validate the request
    /// </summary>
    [SupportedOSPlatform("windows")]  
    [ExcludeFromCodeCoverage]
    public partial class WebServerMiddleware
    {
        #region private memebers
        private static readonly log.ILogger Logger = logger.GetLogger(typeof(WebServerMiddleware));
        private readonly RequestDelegate _next;
        #endregion

        #region constructor
        public WebServerMiddleware(RequestDelegate next)
        {
            _next = next;
        }
        #endregion

        #region HTTP Request handling methods

        /// <summary>
        /// This method is use to handle http context(request) and get the process id of the validated session
        /// </summary>
        /// <param name="context">the http context(request) to handle.</param>
        /// <param name="_sessionId">session id taken from the request or newly generated</param>
        /// <returns>process id returned by the session validation</returns>
        protected static string GetProcessId(HttpContext context,out string _sessionId)
        {
            Logger.Debug("getting process id..");

            int sourcePort = context.Connection.RemotePort;
            //port on which webserver listen
            int destinationPort = context.Connection.LocalPort;

            // A query string that has s_id is used as the session id, even when its value is
            // empty. Otherwise a new id is generated.
            if (HttpUtility.ParseQueryString(context.Request.QueryString.Value).Get("s_id") != null)
            {
                _sessionId = HttpUtility.ParseQueryString(context.Request.QueryString.Value).Get("s_id");
            }
            else
            {
                _sessionId = CreateGuid.GenerateSessionId(CreateGuid.SessionIdKey.ProcessId);
            }
            // Passes local and remote ports so the session can be tied to the calling connection.
            return WebServiceLayer.ServiceUtility.ValidateSession(_sessionId, destinationPort, sourcePort);
        }
        #endregion

        /// <summary>
        /// This method used when server get request
        /// </summary>
        /// <param name="context">http context that composite of request</param>
        /// <returns>task that completes when the request is handled</returns>
        public async Task InvokeAsync(HttpContext context)
        {
            
            try
            {
                Logger.Debug("Invoke method called");
                // /offline is rewritten to /index.html, so it falls into the redirect below and
                // never reaches ProcessOfflineFlow.
                if (context.Request.Path==("/offline"))
                {
                    context.Request.Path = "/index.html";
                }
                //If App_Icon clicked Load Home Page
                if (context.Request.Method.Equals("get", StringComparison.CurrentCultureIgnoreCase) && 
                                                    context.Request.Path == "/index.html")
                {
                    // Any GET of /index.html counts as an app icon click and is redirected. The
                    // local index.html is therefore never served by this path.
                    UiPluginHelper.IsAppIconClicked = true;
                    string urlValue = WebServerHelper.GetSANextGenUrl;
                    Logger.Debug($"SA URL got as {urlValue}");
                    context.Response.Redirect(urlValue);
                    Logger.Info("Network is available so redirected to SA cloud UI");
                    return;
                }
                //If getLaunchArgs
                if (context.Request.Method.Equals("get", StringComparison.CurrentCultureIgnoreCase) &&
                                                 context.Request.Path == "/UIServices/GetLaunchArgs")
                {
                    WebServerHelper.ProcessId = GetProcessId(context,out string sessionId);
                }
                
                Logger.Debug("Invoke method processed");
                // Exceptions from later middleware, including controllers, are caught below and
                // only logged, so the response ends unchanged and the global exception handler
                // does not see them.
                await _next(context);
            }
            catch (Exception ex)
            {
                Logger.Info("Error occurred while loading the file asked by server" + ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// This method prepares the offline page with web socket port, session signature, UI connection state and language.
        /// </summary>
        protected static void ProcessOfflineFlow()
        {
            UiPluginHelper.RaiseOnGetLaunchArgumentEvent();
            UiPluginHelper.StartWebSocketServer();
            string path = Path.Combine(WebServerHelper.GetAppFolderPath, "index.html");

            string contents;
            contents = File.ReadAllText(path);
            Regex regPort = RegPortRegex();
            Regex regSignature = RegSignatureRegex();
            Regex regIsUIConnectedTrue = RegUIConnectedTrueRegex();
            Regex regIsUIConnectedFalse = RegUIconnectedFalseRegex();
            Regex regLanguage = RegLanguageRegex();
            // UI might reload so waiting for some seconds
            bool isUIConnected = UiPluginHelper.IsUIConnected();
            if (isUIConnected)
            {
                Task.Delay(1500).ConfigureAwait(false).GetAwaiter().GetResult();
                isUIConnected = UiPluginHelper.IsUIConnected();
            }
            // The port and signature are only injected when no UI is connected, so a connected UI
            // keeps its current session.
            if (!isUIConnected)
            {
                if (regPort.Match(contents).Success)
                {
                    contents = regPort.Replace(contents, $"var WSPort=\"{UiPluginHelper.WSSServer.WSSPort}\"");
                }
                if (regSignature.Match(contents).Success)
                {
                    // A new signature is made only when the file has a placeholder in GUID form to
                    // replace.
                    UiPluginHelper.RefreshSessionSignature();
                    string Signature = UiPluginHelper.GetUISession();
                    contents = regSignature.Replace(contents, $"var SessionSignature=\"{Signature}\"");
                }
            }
            // Both the true and false forms are rewritten so the flag is updated whatever state
            // the file was last saved in.
            if (regIsUIConnectedTrue.Match(contents).Success)
            {
                contents = regIsUIConnectedTrue.Replace(contents, $"var IsUIConnected= {isUIConnected.ToString().ToLower()}");
            }
            if (regIsUIConnectedFalse.Match(contents).Success)
            {
                contents = regIsUIConnectedFalse.Replace(contents, $"var IsUIConnected= {isUIConnected.ToString().ToLower()}");
            }
            if (regLanguage.Match(contents).Success)
            {
                contents = regLanguage.Replace(contents, $"var language=\"{UiPluginHelper.GetLanguage()}\"");
            }

            //save file with updated contents
            File.WriteAllText(path, contents);
            //Raise Get launch argument event
            InvokeOnGetLaunchArgumentEvent();
        }

        private static void InvokeOnGetLaunchArgumentEvent()
        {
            // Runs on a background task 1.5 s after the page is written, so the page can load
            // first. Exceptions there are not observed.
            Task.Run(() =>
            {
                Task.Delay(1500).ConfigureAwait(false).GetAwaiter().GetResult();
                UiPluginHelper.RaiseOnGetLaunchArgumentEvent();
            });
        }

        [System.Text.RegularExpressions.GeneratedRegex("var WSPort[\\s]*=[\\s]*\"[0-9]+\"")]
        private static partial Regex RegPortRegex();
        /// <summary>
        /// Matches only a signature in 8-4-4-4-12 GUID form. Any other form stays in the file
        /// unchanged.
        /// </summary>
        [System.Text.RegularExpressions.GeneratedRegex("var SessionSignature[\\s]*=[\\s]*\"[a-zA-Z0-9]{8}-([a-zA-Z0-9]{4}-){3}[a-zA-Z0-9]{12}\"")]
        private static partial Regex RegSignatureRegex();
        [System.Text.RegularExpressions.GeneratedRegex("var IsUIConnected[\\s]*=[\\s]*true")]
        private static partial Regex RegUIConnectedTrueRegex();
        [System.Text.RegularExpressions.GeneratedRegex("var IsUIConnected[\\s]*=[\\s]*false")]
        private static partial Regex RegUIconnectedFalseRegex();
        /// <summary>
        /// Matches only codes of the form xx-XX. A language value in any other form is never
        /// replaced.
        /// </summary>
        [System.Text.RegularExpressions.GeneratedRegex("var language[\\s]*=[\\s]*\"[a-zA-Z]{2}-[a-zA-Z]{2}\"")]
        private static partial Regex RegLanguageRegex();
    }
}
