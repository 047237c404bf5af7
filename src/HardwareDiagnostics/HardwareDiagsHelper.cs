/*
 * Raises a static ProcessCompleted event when hardware diagnostics enumeration finishes or is
 * abandoned, and tears down enumeration state. Teardown clears the ISM_ENUMERATION tracker, the
 * enumeration job details and the GUI app state, then raises the event. UpdateCachedEnumeration
 * stores the agent's system information with its final categories and the locale, sends an
 * internal Schedule request, and registers a CachedEnumeration job on the scheduler every 1440
 * minutes. Handlers stay attached to the static event until they unsubscribe.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DiagsHelper;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.HardwareDiags;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.Utilities.Contracts;
using Microsoft.Extensions.DependencyInjection;

namespace Torritix.DordeTor.Client.Plugin.UICore.HardwareDiagnostics
{
    public static class HardwareDiagsHelper
    {
        /// <summary>
        /// The event is null when no handler is attached, so raising it through ?. does nothing in
        /// that case.
        /// </summary>
        public static  event NotifyEnumeration ProcessCompleted;

        /// <summary>
        /// This will be called when the pre condition never meets.
        /// This will remove all intermediate states and remove the login messages in UI
        /// </summary>
        public static void EnumerationProcessCompleted()
        {
            ProcessCompleted?.Invoke();
        }

        /// <summary>
        /// Remove all scan trackers and trigger the final enumeration response
        /// </summary>
        /// <param name="pluginResolver"></param>
        /// <param name="messageTracker"></param>
        public static void FlushEnumerationData(IPluginResolver pluginResolver, IMessageTracker messageTracker)
        {
            ICentralDataStore centralDataStore = pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            messageTracker.UnRegister(key: EMessageTrackerkey.ISM_ENUMERATION);
            HandlerUtilities.RemoveJobDetailsOnCompletion(apiMessageId: EApiMessageId.DIAGNOSTIC_ENUMERATION);
            // Unlike the removal in FlushStateAfterScan, this call is not waited on before
            // continuing.
            centralDataStore.RemoveCurrentAppStateAsync(EOperationType.EnumerateHwDiagnosticsFlow, EScanSource.GUI);

            // Unsubscribes from enumeration events only when the hardware diagnostics agent is
            // available for this source.
            if (UIPlugin.DependencyContainer.GetService<ITerminateAgents>().IsAgentAvailableForRequestedSource(UIPlugin.UIAgent, EServiceType.HWDiags, typeof(Client.AgentContracts.IHardwareDiagnostics)))
            {
                UiPluginHelper.UnsubscribeHardwareAgentEnumerationEvent(pluginResolver);
            }
            // Raised last, so handlers run after the tracker, job details and app state have been
            // cleared.
            EnumerationProcessCompleted();
        }

        /// <summary>
        /// Update the hardware diagnostics launchState with systemInformation object and diagCategories
        /// </summary>
        /// <param name="responseData"></param>
        /// <param name="ProcessEnumeration"></param>
        /// <param name="centralDataStore"></param>
        /// <param name="pluginResolver"></param>
        /// <param name="messageRouter"></param>
        public static void UpdateCachedEnumeration(IResponseData responseData, IDiagsHelper ProcessEnumeration,
            ICentralDataStore centralDataStore, IPluginResolver pluginResolver, IMessageRouterManager messageRouter)
        {
            IScheduler scheduler = pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IScheduler)) as IScheduler;
            // The as cast yields null for any other response type, and that null is then passed to
            // GetFinalEnumerationResult.
            DomainModel.SystemInformation systemInformation = responseData as DomainModel.SystemInformation;
            HardwareDiagsUtility.CachedEnumerationData = new EnumerationData()
            {
                systemInformation = systemInformation,
                DiagCategories = ProcessEnumeration.GetFinalEnumerationResult(systemInformation),
                Locale = centralDataStore.GetAppSettingsValueAsync(EAppSetting.Locale).ConfigureAwait(false).GetAwaiter().GetResult()
            };
            // Sends the Schedule command under the CachedEnumeration message id before the
            // schedule itself is registered below.
            BaseCommand baseCommand = new() { MessageId = "CachedEnumeration", Command = "Schedule" };
            messageRouter.ProcessInternalRequest(baseCommand);

            ScheduleConfigurationForCachedEnumeration(scheduler);
        }
        /// <summary>
        /// To schedule the CachedEnumeration worker thread
        /// </summary>
        /// <param name="scheduler"></param>
        public static void ScheduleConfigurationForCachedEnumeration(IScheduler scheduler)
        {
            // An interval trigger of 1440 minutes runs the CachedEnumeration job once every 24
            // hours.
            SchedulerConfiguration schedulerConfiguration = new()
            {
                PrimaryTriggerCondition = PrimaryTriggerCondition.Interval,
                TimeIntervalInMinutes = 1440
            };
            scheduler.RegisterOrUpdateAsync(schedulerConfiguration, "CachedEnumeration", 0m, false).ConfigureAwait(false).GetAwaiter().GetResult();
        }
    }
}
