// Stand-in for the host's notification manager agent contract (AgentContracts).
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.Notification;

namespace Torritix.DordeTor.Client.AgentContracts
{
    public interface INotificationManager
    {
        Task<NotificationBehavior> ProcessNotificationAsync(ENotificationName notificationName, string data = "");
        Task<bool> DeleteNotificationAsync(ENotificationName notificationName, string data = "");
        Task<NotificationBehavior> GetWacNotificationDetailsAsync(ENotificationName notificationName);
        Task<Tuple<bool, string, ENotificationName>> GetWacNotificationActionAsync(string queueId);
        Task<bool> RemoveToastNotificationFromWacAsync(int notificationTypeId);
        Task<bool> SetNotificationStatusAsCompletedAsync(string queueId);
        Task<List<CardDetails>> GetAllCardDetailsAsync();
        Task<CardDetails> GetCardDetailsBasedOnQueueIdAsync(long queueId);
        Task<bool> UpdateCardDetailsActionAsync(long cardId, EActionTaken actionTaken);
        Task<bool> UpdateCardStatusUsingNotificationTypeIdAsync(string notificationTypeId, EActionTaken actionTaken);
        Task<List<TakeOverNotificationDetails>> GetTakeOverNotificationListAsync();
        Task<TakeOverNotificationDetails> GetTakeOverDetailsBasedOnQueueIdAsync(long queueId);
        Task<bool> UpdateInBuiltTakeoverNotificationActionAsync(string notificationId, EActionTaken actionTaken, long queueId = 0);
        Task<bool> UpdateAddOnTakeoverNotificationActionAsync(string notificationId, EActionTaken actionTaken);
        Task<List<HistoryInfo>> GetHistoryInfosAsync(DateTime startDate, DateTime endDate);
        Task<string> GetAppSettingsValueAsync(EAppSetting setting);
        Task<bool> SaveAppSettingValueAsync(EAppSetting setting, string value, bool isEncrypted = false);
    }
}
