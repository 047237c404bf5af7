/*
 * Handles a cancel request for a running software scan. Invoke detaches the event processor from
 * the diagnostics plugin's progress event and removes the scan-started entry from the message
 * tracker. It then sends the final scan message to the UI through the shared helper, using the
 * base handler's router.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities.Contracts;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.SoftwareDiagnostics.Api
{
    [SupportedOSPlatform("windows")]
    public class SoftwareScanApi : BaseHandler
    {
        private readonly IPluginResolver PluginResolver;
        private readonly ISoftwareDiagsEventProcessor SoftwareDiagsEventProcessor;
        private readonly IInitExtensionHelper InitExtensionHelper;
        private readonly ILogger Logger = LogManager.GetLogger(typeof(SoftwareScanApi));
        private readonly IMessageTracker _messageTracker;

        public SoftwareScanApi(ISoftwareDiagsEventProcessor sofwareDiagsEventProcessor, IPluginResolver pluginResolver, IMessageRouterManager messageRouterManager, IInitExtensionHelper initExtensionHelper, IMessageTracker messageTracker)
            : base(messageRouterManager)
        {
            SoftwareDiagsEventProcessor = sofwareDiagsEventProcessor;
            PluginResolver = pluginResolver;
            InitExtensionHelper = initExtensionHelper;
            _messageTracker = messageTracker;
        }


        public override void Invoke(MessageResponse message)
        {
            // Once the unsubscribe below has run, progress events raised by the diagnostics plugin
            // no longer reach OnProgressChangeEvent. Removing a handler that was never attached
            // leaves the event unchanged.
            Logger.Info("Sending Cancel redirect for Software Scan from UI plugin to UI");
            (PluginResolver.GetExternalPlugin(UIPlugin.UIAgent, typeof(ISreDiagnostics), EServiceType.SreDiagnostics) as ISreDiagnostics).ProgressEvent -= SoftwareDiagsEventProcessor.OnProgressChangeEvent;
            _messageTracker.UnRegister(EMessageTrackerkey.SoftwareScanStarted);
            // The final message is tagged as a SoftwareScan operation from the UI source, and the
            // false flag is passed on to UiPluginHelper as given.
            UiPluginHelper.SendFinalMessageToUI(MessageRouter, InitExtensionHelper, PluginResolver, EOperationType.SoftwareScan, EScanSource.UI, false);
        }
    }
}
