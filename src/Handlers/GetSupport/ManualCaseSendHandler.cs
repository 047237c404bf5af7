/*
 * Answers the UI's manual support case request with a ManualCaseShowHandler message carrying three
 * flags. Status is the OptimizeSupport feature state, and IsOpenChatBotForManualSR is the
 * ChatBotForManualCase feature state. RunAllRequired starts from the data store's
 * ShowManualCaseAsync. Only when that is true is it narrowed by IsRunAllRequired, which checks
 * whether recent scans already fall inside a three-day window. That check needs the
 * EvgIpThreatCheckAndPrompt feature and a hardware scan inside the window. It also needs all four
 * SRE scan times inside the window, and ValidateAntiVirusScanTimes makes the final call. All async
 * policy and data-store calls are waited on synchronously.
 */
namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.GetSupport
{
    using System;
    using Torritix.DordeTor.Client.AgentContracts;
    using Torritix.DordeTor.Client.DomainModel;
    using Torritix.DordeTor.Client.Logger;
    using Torritix.DordeTor.Client.MessageRouter;
    using Torritix.DordeTor.Client.MessageRouter.Handler;
    using Torritix.DordeTor.Client.ServiceRegistry;
    using Torritix.DordeTor.Client.Utilities;
    using static Torritix.DordeTor.Client.DomainModel.BaseModel;

    public class ManualCaseSendHandler : BaseHandler
    {
        private static readonly ILogger Logger = LogManager.GetLogger(
            typeof(ManualCaseSendHandler));
        private readonly IPluginResolver _pluginResolver;
        private readonly IInitExtensionHelper _initExtensionHelper;
        public ManualCaseSendHandler(IMessageRouterManager messageRouterManager,
             IPluginResolver pluginResolver, IInitExtensionHelper initExtensionHelper) : base(messageRouterManager)
        {
            _pluginResolver = pluginResolver;
            _initExtensionHelper = initExtensionHelper;
        }

        public override void Invoke(BaseModel message)
        {
            try
            {
                if (message.MetaData.AckRequired)
                {
                    SendAckMessageToExternalClient(message);
                    Logger.Info("Ack request message send for Message:" + message.MessageHeader.MessageID + " and Command:" + message.MessageHeader.Command);
                }
                // Any exception while building the reply, including a failed plugin lookup, is
                // turned into an error ack by the catch block below.
                MessageRouter.SendMessageToExternalClient(ConstructGetShowMessageResponse(message));
                Logger.Debug("Successfully send the offer details response message form Core to UI.");
            }
            catch (Exception ex)
            {
                Logger.Error($"Offer Store details: Exception occurred while processing Offer store details request: {ex.Message}");
                SendAckMessageOnErrorToExternalClient(message);
            }
        }
        private BaseModel ConstructGetShowMessageResponse(BaseModel request)
        {
            Logger.Info($"Forming message for MessageID-{request.MessageHeader.MessageID} and Command-{request.MessageHeader.Command}");

            // The reply uses the ManualCaseShowHandler command mapping and also carries the
            // request's message id and command.
            BaseModel response = UiPluginHelper.FormBaseModelReponseToUI
                (new CommandMapping() { MessageID = UIAgentCommandMapping.ManualCaseShowHandler.MessageID, Command = UIAgentCommandMapping.ManualCaseShowHandler.Command }, request.MessageHeader.MessageID, request.MessageHeader.Command);
            var policyManager = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IPolicyManager)) as IPolicyManager;
            response.MessageHeader.Message.Add("Status", policyManager.GetFeatureStateAsync(EFeatureName.OptimizeSupport, ELaunchContext.Self).ConfigureAwait(false).GetAwaiter().GetResult());
            bool isRunAllRequired = (_pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore).ShowManualCaseAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            // When the data store returns false, the scan checks are skipped and false is sent.
            if(isRunAllRequired)
            {
                isRunAllRequired = IsRunAllRequired();
            }
            response.MessageHeader.Message.Add("RunAllRequired", isRunAllRequired);
            response.MessageHeader.Message.Add("IsOpenChatBotForManualSR", policyManager.GetFeatureStateAsync(EFeatureName.ChatBotForManualCase, ELaunchContext.Self).ConfigureAwait(false).GetAwaiter().GetResult());
            return response;
        }

        private bool IsRunAllRequired()
        {
            // Starts as true. If the hardware scan or any SRE scan is outside the window, the
            // result stays true, and so does any exception thrown before a later assignment.
            bool isRunAllRequired = true;
            try
            {
                var policyManager = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IPolicyManager)) as IPolicyManager;
                var ipThreatFeatureState = policyManager.GetFeatureStateAsync(EFeatureName.EvgIpThreatCheckAndPrompt).ConfigureAwait(false);
                // With the IP threat feature off, the result is false and no scan times are read.
                if (ipThreatFeatureState.GetAwaiter().GetResult())
                {
                    Logger.Info("Manual case creation started with checking last hardware scan run");
                    // The window bounds are turned into Unix seconds by subtracting the UTC epoch.
                    // Each bound is rebuilt from its date and time parts, which drops fractions of
                    // a second, so 10:15:30.750 local becomes 10:15:30 before the conversion.
                    DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    // The window starts three days before now. DateTime.Now is already local time,
                    // so ToLocalTime leaves it unchanged.
                    var windowStart = DateTime.Now.AddDays(-3).ToLocalTime();
                    DateTime startDateLocal = new DateTime(windowStart.Year, windowStart.Month, windowStart.Day, windowStart.Hour, windowStart.Minute, windowStart.Second, DateTimeKind.Local);
                    double startDateUnix = (startDateLocal.ToUniversalTime() - unixEpoch).TotalSeconds;

                    var windowEnd = DateTime.Now.ToLocalTime();
                    DateTime endDateLocal = new DateTime(windowEnd.Year, windowEnd.Month, windowEnd.Day, windowEnd.Hour, windowEnd.Minute, windowEnd.Second, DateTimeKind.Local);
                    double endDateUnix = (endDateLocal.ToUniversalTime() - unixEpoch).TotalSeconds;

                    var localstore = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
                    string scanTime = localstore.GetLastHwScanTimeAsync().ConfigureAwait(false).GetAwaiter().GetResult().ToString();

                    // An empty value becomes DateTime.MinValue, which is earlier than windowStart.
                    // A non-numeric value makes Convert.ToInt64 throw, which leaves the result
                    // true. The check compares against the full windowStart and windowEnd values,
                    // not the truncated Unix bounds.
                    DateTime lastScanTime = !string.IsNullOrEmpty(scanTime) ? Convert.ToInt64(scanTime).ConvertToSystemDateTimeFromUnixTimeStamp() : DateTime.MinValue;
                    if (lastScanTime >= windowStart && lastScanTime <= windowEnd)
                    {
                        Logger.Info("Hardware scan was done within last 3 days.");
                        Logger.Info("This system is not Win10s.");
                        // This is reached only when the hardware scan is recent. The software scan
                        // times are read through the init extension helper from the same data
                        // store.
                        SoftwareScanLastScanTime LastScanTimes = _initExtensionHelper.GetLastTimesOfScans(localstore);
                        // If any SRE scan is outside the window, the result stays true. Only when
                        // all four are inside does the antivirus check decide.
                        if (ValidareSREScanTimes(startDateUnix, endDateUnix, LastScanTimes))
                        {
                            isRunAllRequired = ValidateAntiVirusScanTimes(LastScanTimes.AntiVirusLastScanTime, startDateUnix, endDateUnix);
                        }

                    }
                }
                else
                {
                    isRunAllRequired = false;
                }
            }
            catch (Exception ex)
            {
                // The error is logged only. Every assignment in the try block comes after its
                // possible throwing calls, so an exception leaves the result true.
                Logger.Error($"An Unexpected error occured while checking manual case : {ex.Message}");
            }
            
            return isRunAllRequired;
        }

        /// <summary>
        /// Validate SRE scans
        /// </summary>
        private static bool ValidareSREScanTimes(double startDateUnix, double endDateUnix, SoftwareScanLastScanTime LastScanTimes)
        {
            // Each scan time string is converted from a Unix timestamp to a DateTime, then
            // formatted and parsed back with the current culture, and then turned into a Unix
            // timestamp again. The round trip drops fractions of a second. An empty string is
            // replaced with DateTime.MinValue, and a non-numeric string throws into the caller's
            // catch block.
            bool allScansInWindow = false;
            Logger.Info("LastScanTimes : " + LastScanTimes.ToString());
            long CleanFilesLastScanTimeUnix = (string.IsNullOrEmpty(LastScanTimes.CleanFilesLastScanTime)) ? DateTime.Parse(DateTime.MinValue.ToString(), System.Globalization.CultureInfo.CurrentCulture).ToUnixTimeStamp() :
                DateTime.Parse(Convert.ToInt64(LastScanTimes.CleanFilesLastScanTime).ConvertToSystemDateTimeFromUnixTimeStamp().ToString(), System.Globalization.CultureInfo.CurrentCulture).ToUnixTimeStamp();
            Logger.Info("CleanFilesLastScanTimeUnix : " + CleanFilesLastScanTimeUnix.ToString());
            long TunePerformanceLastScanTimeUnix = (string.IsNullOrEmpty(LastScanTimes.TunePerformanceLastScanTime)) ? DateTime.Parse(DateTime.MinValue.ToString(), System.Globalization.CultureInfo.CurrentCulture).ToUnixTimeStamp() :
                DateTime.Parse(Convert.ToInt64(LastScanTimes.TunePerformanceLastScanTime).ConvertToSystemDateTimeFromUnixTimeStamp().ToString(), System.Globalization.CultureInfo.CurrentCulture).ToUnixTimeStamp();
            Logger.Info("TunePerformanceLastScanTimeUnix : " + TunePerformanceLastScanTimeUnix.ToString());
            long OptimizeNetworkLastScanTimeUnix = (string.IsNullOrEmpty(LastScanTimes.OptimizeNetworkLastScanTime)) ? DateTime.Parse(DateTime.MinValue.ToString(), System.Globalization.CultureInfo.CurrentCulture).ToUnixTimeStamp() :
                DateTime.Parse(Convert.ToInt64(LastScanTimes.OptimizeNetworkLastScanTime).ConvertToSystemDateTimeFromUnixTimeStamp().ToString(), System.Globalization.CultureInfo.CurrentCulture).ToUnixTimeStamp();
            Logger.Info("OptimizeNetworkLastScanTimeUnix : " + OptimizeNetworkLastScanTimeUnix.ToString());
            long DriversLastScanTimeUnix = (string.IsNullOrEmpty(LastScanTimes.DriversLastScanTime)) ? DateTime.Parse(DateTime.MinValue.ToString(), System.Globalization.CultureInfo.CurrentCulture).ToUnixTimeStamp() :
                DateTime.Parse(Convert.ToInt64(LastScanTimes.DriversLastScanTime).ConvertToSystemDateTimeFromUnixTimeStamp().ToString(), System.Globalization.CultureInfo.CurrentCulture).ToUnixTimeStamp();
            Logger.Info("DriversLastScanTimeUnix : " + DriversLastScanTimeUnix.ToString());
            // All four scans must lie inside the inclusive window from start to end. One scan
            // outside it makes the result false.
            if (
                CleanFilesLastScanTimeUnix >= startDateUnix && CleanFilesLastScanTimeUnix <= endDateUnix &&
                TunePerformanceLastScanTimeUnix >= startDateUnix && TunePerformanceLastScanTimeUnix <= endDateUnix &&
                OptimizeNetworkLastScanTimeUnix >= startDateUnix && OptimizeNetworkLastScanTimeUnix <= endDateUnix &&
                DriversLastScanTimeUnix >= startDateUnix && DriversLastScanTimeUnix <= endDateUnix)
            {
                allScansInWindow = true;
            }
            return allScansInWindow;
        }

        private bool ValidateAntiVirusScanTimes(string antiVirusLastScanTime, double startDateUnix, double endDateUnix)
        {
            // Returns false, meaning run-all is not required, when the
            // OptimizeSystemTakeOverNotification feature is off. It also returns false when the
            // feature is on and the antivirus scan lies inside the window. It returns true only
            // when the feature is on and the antivirus scan lies outside the window.
            var policyManager = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IPolicyManager)) as IPolicyManager;
            var optimizeSystemTakeOverNotificationFeature = policyManager.GetFeatureStateAsync(EFeatureName.OptimizeSystemTakeOverNotification).ConfigureAwait(false);
            if (optimizeSystemTakeOverNotificationFeature.GetAwaiter().GetResult())
            {
                // Uses the same culture round trip and empty-string fallback as the SRE scan
                // times.
                long AntiVirusLastScanTimeUnix = (string.IsNullOrEmpty(antiVirusLastScanTime)) ? DateTime.Parse(DateTime.MinValue.ToString(), System.Globalization.CultureInfo.CurrentCulture).ToUnixTimeStamp() :
                    DateTime.Parse(Convert.ToInt64(antiVirusLastScanTime).ConvertToSystemDateTimeFromUnixTimeStamp().ToString(), System.Globalization.CultureInfo.CurrentCulture).ToUnixTimeStamp();
                Logger.Info("AntiVirusLastScanTimeUnix : " + AntiVirusLastScanTimeUnix.ToString());
                if (AntiVirusLastScanTimeUnix >= startDateUnix && AntiVirusLastScanTimeUnix <= endDateUnix)
                {
                    Logger.Debug("All Software Scans including AV Scan were done within last 3 days for the System. Hence RunAll is not required for Manual Case Creation.");
                    return false;
                }
            }
            else
            {
                Logger.Debug("All Software Scans were done within last 3 days for the System. Hence OptimizeSystemTakeOverNotification feature is not available so not inserting in db.");
                return false;
            }
            return true;
        }
    }

}
