// Stand-in for the host's contract of the UI plug-in (AgentContracts): the members the host calls on UIPlugin.
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.AgentContracts
{
    public interface IUIPlugin
    {
        event EventHandler<bool> OnPrivacySettingsChanged;
        event EventHandler<IList<ScheduleScan>> OnScheduleScanSettingsChanged;
        event EventHandler<Proxy> OnProxySettingsChanged;
        Task RaisePrivacySettingsChangedEventAsync(bool currentSetting);
        Task RaiseProxySettingsChangedEventAsync(Proxy currentSetting);
        Task RaiseScheduleScanSettingsChangedEventAsync(IList<ScheduleScan> currentSetting);
        Task<EServiceType> GetServiceTypeAsync();
        Task<string> GetLaunchArgumentsAsync(ClientRequest requestMessage);
        Task NotifyAsync(BaseCommand eventMessage);
        Task NotifyAsync(MessageResponse eventMessage);
        Task RunHardwareDiagnosticsAsync(string script, string requestId);
        Task SendMessageToUIAsync(string operation, object data);
        Task InitiateUIPluginServiceStartFlowAsync(bool isFirstServiceStart);
        Task SaveAndUploadMicroSurveyDetailsAsync(string clickFeedClickStr, string sessionId, string rating, string feedBack);
        Task<HistorySummary> Get90DayHistorySummaryAsync();
        Task RestartUIAsync();
        Task CloseUIAsync();
        Task InitiateOsRecoverySetupStatusAsync();
        Task<bool> InitiateIotRemoteActionFlowAsync();
    }
}
