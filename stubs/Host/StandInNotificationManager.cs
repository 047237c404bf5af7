// Stand-in for the host's notification manager agent: keeps the notifications, cards and takeovers it is given, in memory; starts with the takeovers the host delivers (TakeOvers.json).
using System.Text.Json;
using System.Text.Json.Serialization;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.Notification;

namespace Torritix.DordeTor.Client.Host
{
    public class StandInNotificationManager : INotificationManager
    {
        private readonly ICentralDataStore _dataStore;
        private readonly Dictionary<ENotificationName, NotificationBehavior> _shown = new Dictionary<ENotificationName, NotificationBehavior>();
        private readonly List<HistoryInfo> _history = new List<HistoryInfo>();
        private long _lastQueueId;

        /// <summary>The notifications the host shows as action cards on the home page (the others are toasts).</summary>
        private static readonly HashSet<ENotificationName> CardNotifications = new HashSet<ENotificationName> { ENotificationName.IdleCardAction, ENotificationName.OOBESetupAction };

        /// <summary>Starts with the takeovers the host has delivered (from the data file beside the assembly), each under a queue id of its own.</summary>
        public StandInNotificationManager(ICentralDataStore dataStore)
        {
            _dataStore = dataStore;
            string file = Path.Combine(AppContext.BaseDirectory, "TakeOvers.json");
            var options = new JsonSerializerOptions { ReadCommentHandling = JsonCommentHandling.Skip, Converters = { new JsonStringEnumConverter() } };
            foreach (var takeOver in File.Exists(file) ? JsonSerializer.Deserialize<List<TakeOverNotificationDetails>>(File.ReadAllText(file), options) : new List<TakeOverNotificationDetails>())
            {
                takeOver.QueueId = ++_lastQueueId;
                takeOver.LastModifiedTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                // The UI sends these back with the user's action.
                takeOver.Parameters = new Dictionary<string, object>(takeOver.Parameters ?? new Dictionary<string, object>())
                {
                    ["QueueId"] = takeOver.QueueId.ToString(), ["NotificationGuid"] = takeOver.NotificationId,
                    ["TakeOverNotificationCategory"] = takeOver.Category.ToString(), ["NotificationType"] = takeOver.NotificationType.ToString(),
                };
                TakeOvers.Add(takeOver);
            }
        }

        public List<CardDetails> Cards { get; } = new List<CardDetails>();
        public List<TakeOverNotificationDetails> TakeOvers { get; } = new List<TakeOverNotificationDetails>();

        private Task<T> Read<T>(Func<T> read)
        {
            lock (_shown)
            {
                return Task.FromResult(read());
            }
        }

        /// <summary>
        /// Shows the notification (once: an existing one is returned) and records it in the history; a card notification
        /// also adds its action card, under the notification's queue id.
        /// </summary>
        public Task<NotificationBehavior> ProcessNotificationAsync(ENotificationName notificationName, string data = "") => Read(() =>
        {
            if (!_shown.TryGetValue(notificationName, out var behavior))
            {
                behavior = new NotificationBehavior { QueueId = ++_lastQueueId, ModifiedDate = DateTime.Now };
                _shown[notificationName] = behavior;
                _history.Add(new HistoryInfo { Title = notificationName.ToString(), Status = "Shown", UpdateDate = behavior.ModifiedDate });
                if (CardNotifications.Contains(notificationName))
                {
                    Cards.Add(new CardDetails
                    {
                        ID = behavior.QueueId, QueueId = behavior.QueueId, Name = notificationName.ToString(), NotificationType = NotificationType.AppActionCard,
                        NotificationTypeId = (int)notificationName, LastModifiedTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                    });
                }
            }
            return behavior;
        });

        /// <summary>Removes the notification and its card.</summary>
        public Task<bool> DeleteNotificationAsync(ENotificationName notificationName, string data = "") => Read(() =>
        {
            bool removed = _shown.Remove(notificationName, out var behavior);
            if (removed)
            {
                Cards.RemoveAll(c => c.QueueId == behavior.QueueId);
            }
            return removed;
        });

        public Task<NotificationBehavior> GetWacNotificationDetailsAsync(ENotificationName notificationName) => Read(() => _shown.GetValueOrDefault(notificationName));

        /// <summary>For a queue id: whether a takeover is still pending for it, and the notification shown under it.</summary>
        public Task<Tuple<bool, string, ENotificationName>> GetWacNotificationActionAsync(string queueId) => Read(() =>
        {
            bool isPending = TakeOvers.Any(t => t.QueueId.ToString() == queueId && t.ActionTaken == default);
            var shown = _shown.FirstOrDefault(s => s.Value.QueueId.ToString() == queueId);
            return Tuple.Create(isPending, shown.Value != null ? shown.Key.ToString() : null, shown.Key);
        });

        public Task<bool> RemoveToastNotificationFromWacAsync(int notificationTypeId) => Read(() => Cards.RemoveAll(c => c.NotificationTypeId == notificationTypeId) > 0);

        public Task<bool> SetNotificationStatusAsCompletedAsync(string queueId) => Read(() =>
        {
            var done = _shown.Where(s => s.Value.QueueId.ToString() == queueId).Select(s => s.Key).ToList();
            done.ForEach(name => _history.Add(new HistoryInfo { Title = name.ToString(), Status = "Completed", UpdateDate = DateTime.Now }));
            return done.Count > 0;
        });

        public Task<List<CardDetails>> GetAllCardDetailsAsync() => Read(() => Cards.ToList());

        public Task<CardDetails> GetCardDetailsBasedOnQueueIdAsync(long queueId) => Read(() => Cards.FirstOrDefault(c => c.QueueId == queueId));

        public Task<bool> UpdateCardDetailsActionAsync(long cardId, EActionTaken actionTaken) => Read(() => SetCardAction(c => c.ID == cardId, actionTaken));

        public Task<bool> UpdateCardStatusUsingNotificationTypeIdAsync(string notificationTypeId, EActionTaken actionTaken) =>
            Read(() => SetCardAction(c => c.NotificationTypeId.ToString() == notificationTypeId, actionTaken));

        private bool SetCardAction(Func<CardDetails, bool> match, EActionTaken actionTaken)
        {
            var cards = Cards.Where(match).ToList();
            cards.ForEach(c => { c.Action = actionTaken; c.LastModifiedTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds(); });
            return cards.Count > 0;
        }

        /// <summary>The takeovers still pending: those the user has taken no action on.</summary>
        public Task<List<TakeOverNotificationDetails>> GetTakeOverNotificationListAsync() => Read(() => TakeOvers.Where(t => t.ActionTaken == default).Select(Copy).ToList());

        public Task<TakeOverNotificationDetails> GetTakeOverDetailsBasedOnQueueIdAsync(long queueId) => Read(() => Copy(TakeOvers.FirstOrDefault(t => t.QueueId == queueId)));

        /// <summary>Takeovers are read out as records, as from a database: what the caller changes on one is not stored.</summary>
        private static TakeOverNotificationDetails Copy(TakeOverNotificationDetails t) => t == null ? null : new TakeOverNotificationDetails
        {
            NotificationId = t.NotificationId, QueueId = t.QueueId, NotificationType = t.NotificationType, Category = t.Category,
            ActionTaken = t.ActionTaken, Priority = t.Priority, LastModifiedTime = t.LastModifiedTime, Parameters = t.Parameters,
        };

        public Task<bool> UpdateInBuiltTakeoverNotificationActionAsync(string notificationId, EActionTaken actionTaken, long queueId = 0) =>
            Read(() => SetTakeOverAction(t => t.NotificationId == notificationId && (queueId == 0 || t.QueueId == queueId), actionTaken));

        public Task<bool> UpdateAddOnTakeoverNotificationActionAsync(string notificationId, EActionTaken actionTaken) =>
            Read(() => SetTakeOverAction(t => t.NotificationId == notificationId, actionTaken));

        private bool SetTakeOverAction(Func<TakeOverNotificationDetails, bool> match, EActionTaken actionTaken)
        {
            var takeOvers = TakeOvers.Where(match).ToList();
            takeOvers.ForEach(t =>
            {
                t.ActionTaken = actionTaken;
                t.LastModifiedTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                _history.Add(new HistoryInfo { Title = t.Category.ToString(), Status = actionTaken.ToString(), UpdateDate = DateTime.Now });
            });
            return takeOvers.Count > 0;
        }

        public Task<List<HistoryInfo>> GetHistoryInfosAsync(DateTime startDate, DateTime endDate) =>
            Read(() => _history.Where(h => h.UpdateDate >= startDate && h.UpdateDate <= endDate).ToList());

        /// <summary>The notification settings live with the other app settings, in the data store.</summary>
        public Task<string> GetAppSettingsValueAsync(EAppSetting setting) => _dataStore.GetAppSettingsValueAsync(setting);

        public Task<bool> SaveAppSettingValueAsync(EAppSetting setting, string value, bool isEncrypted = false) => _dataStore.SaveAppSettingValueAsync(setting, value, isEncrypted);
    }
}
