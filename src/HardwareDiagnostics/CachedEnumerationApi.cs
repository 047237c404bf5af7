/*
 * Handles a command that can schedule a later reset of the cached hardware enumeration, and
 * subscribes to the "CachedEnumeration" event on every call. When that event fires, the handler
 * reads the UI status and the current app state from the central data store. If the UI is open or
 * an enumeration or scan is running, it schedules the reset again rather than clearing anything.
 * Otherwise it clears HardwareDiagsUtility.CachedEnumerationData. The scheduler and the data store
 * are looked up through the plugin resolver each time they are used.
 */
using System;
using System.Collections.Generic;
using Torritix.Client.Framework.Common;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DiagsHelper;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.ServiceRegistry;

namespace Torritix.DordeTor.Client.Plugin.UICore.HardwareDiagnostics
{
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class CachedEnumerationApi : BaseHandler
    {
        private readonly IPluginResolver pluginResolver;
        /// <summary>
        /// Resolved again on each access. The `as` cast yields null if the resolved plugin is not
        /// an IScheduler.
        /// </summary>
        private IScheduler Scheduler { get { return pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IScheduler)) as IScheduler; } }
        private readonly ILogger logger = LogManager.GetLogger(typeof(CachedEnumerationApi));

        /// <summary>
        /// default Constructor
        /// </summary>
        /// <param name="PluginResolver"></param>
        /// <param name="messagerouter"></param>
        public CachedEnumerationApi(IPluginResolver PluginResolver, IMessageRouterManager messagerouter) : base(messagerouter)
        {
            this.pluginResolver = PluginResolver;
        }

        /// <summary>
        /// Invoke method called when message router received and message
        /// </summary>
        /// <param name="message"></param>
        public override void Invoke(BaseCommand message)
        {
            try
            {
                // Only a "Schedule" command schedules the reset, but every command, whatever its
                // name, goes on to the event registration below.
                if (message.Command == "Schedule")
                {
                    HardwareDiagsHelper.ScheduleConfigurationForCachedEnumeration(Scheduler);
                }
                UIPlugin.UIAgent.RegisterForEvent("CachedEnumeration", ResetCachedEnumeration);
                logger.Debug("Registering event for Enumeration");
            }
            catch (Exception ex)
            {
                // Failures are only logged. No response or retry follows, so a failed registration
                // leaves the event without this handler.
                logger.Error("ExceptionOccurred while registering event for Cached Enumeration " + ex.Message);
            }
        }

        private void ResetCachedEnumeration(object sender, EventManagerArgs e)
        {
            logger.Info("Inside ResetCachedEnumeration");
            var centralDataStore = pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            // The async reads are blocked on synchronously. ConfigureAwait(false) means their
            // continuations do not need to return to the captured context.
            string isUIOpen = centralDataStore.GetAppSettingsValueAsync(EAppSetting.UI_Status).ConfigureAwait(false).GetAwaiter().GetResult();
            // The null-conditional keeps StateList null when the store returns no list. FindAll
            // keeps only Enumeration and Scan operations, so other running operations do not delay
            // the reset.
            List<StateInfo> StateList = centralDataStore.GetCurrentAppStateAsync().ConfigureAwait(false).GetAwaiter().GetResult()?.
                                    FindAll(x => x.OperationType == EOperationType.Enumeration || x.OperationType == EOperationType.Scan);
            // The UI check is an exact, case-sensitive match on "true". For example, UI_Status
            // "false" with one Scan entry still reschedules, and only "false" with no matching
            // entries reaches the clear below.
            if (isUIOpen == "true" || (StateList != null && StateList.Count > 0))
            {
                logger.Info("UI is either open or Hardware scan/enumeration in progress, so re-registering Cached enumeration reset event");
                HardwareDiagsHelper.ScheduleConfigurationForCachedEnumeration(Scheduler);
                return;
            }
            // The cache is only dropped once no UI session and no enumeration or scan is in
            // flight.
            HardwareDiagsUtility.CachedEnumerationData = null;
        }

    }
}
