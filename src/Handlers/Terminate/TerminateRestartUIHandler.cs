/*
 * Handles a restart-UI request. It acknowledges the request if asked, runs the shared close
 * sequence with isRestart set, and then relaunches the UI app with the requested window mode and
 * session id. The relaunch happens only when the request carries a message dictionary. Any
 * exception is logged and swallowed.
 */
using Torritix.DordeTor.Client.DiagsHelper;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.HardwareDiags;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;

using Torritix.DordeTor.Client.Utilities.Contracts;
using System;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.Terminate
{
    [SupportedOSPlatform("windows")]
    public class TerminateRestartUIHandler : BaseHandler
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(TerminateRestartUIHandler), null);

        private readonly ITerminateHelper _terminateHelper;
        private readonly IServiceWindowLauncher _serviceWindowLauncher;

        public TerminateRestartUIHandler(IMessageRouterManager messageRouterManager, ITerminateHelper terminateHelper,
            IServiceWindowLauncher serviceWindowLauncher) : base(messageRouterManager)
        {
            _terminateHelper = terminateHelper;
            _serviceWindowLauncher = serviceWindowLauncher;
        }

        public override void Invoke(BaseModel message)
        {
            try
            {
                Logger.Info($"Request received from client: {message.MetaData.Source} for : {message.MessageHeader.MessageID}-{message.MessageHeader.Command}");

                // The acknowledgement is sent before the UI is closed.
                if (message.MetaData.AckRequired)
                {
                    SendAckMessageToExternalClient(message);
                    Logger.Info($"Ack message send for MessageID-{message.MessageHeader.MessageID} and Command-{message.MessageHeader.Command} to client: {message.MetaData.Source}");
                }

                // Because isRestart is true, the collection upload is skipped. The click-feed log
                // upload still runs because isMicroSurveyShown defaults to false.
                _terminateHelper.CloseUI(message, true);

                // Without a message dictionary the UI has already been closed but is not
                // relaunched.
                if (message.MessageHeader.Message == null)
                {
                    return;
                }

                // The mode falls back to "Normal" and the session id to empty. For example, Mode
                // "Minimized" with SessionId "42" produces the argument "?launch/Action=Restart
                // Mode=Minimized SessionId=42".
                string windowState = message.MessageHeader.Message.TryGetValue("Mode", out object mode) ? Convert.ToString(mode) : "Normal";
                string sessionId = message.MessageHeader.Message.TryGetValue("SessionId", out object sessionIdValue) ? Convert.ToString(sessionIdValue) : string.Empty;

                Logger.Info(string.Format("Application Restart requested with WindowState : {0}", windowState));

                //Resetting the cached data as SA process restarted, so Cached data is old and new data collection needs to be done.
                HardwareDiagsUtility.CachedEnumerationData = null;

                //Restart - Launch SA with extra preference to give different window state
                Logger.Info("Launching UI initiated");
                // The mode and session id are joined into the launch argument as given, with no
                // escaping of spaces inside the values.
                _serviceWindowLauncher.LaunchUWP("TorritixInc.TorritixDordeTorforPCs_htrsf667h5kn2", "App", "?launch/Action=Restart Mode=" + windowState + " SessionId=" + sessionId);
            }
            catch (Exception ex)
            {
                Logger.Error($"Error occured while restarting UI. Details: {ex.Message}");
            }
        }
    }
}
