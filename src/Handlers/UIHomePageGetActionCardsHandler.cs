/*
 * Builds the list of home-page action cards for the UI. GetCardList reads every stored card from
 * the notification manager and keeps app action cards plus those whose feature policy enables;
 * GetCardObj turns each kept card into a DTO of display values. When no card is kept and the
 * 90-day history shows zero in every category, an idle card is raised through the notification
 * manager and the list is read again. The result is sent under the "NameDetails" key, and any
 * exception sends an error acknowledgement.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.Notification;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers
{
    [SupportedOSPlatform("windows")]
    public class UIHomePageGetActionCardsHandler : BaseHandler
    {
        private readonly IPluginResolver _pluginResolver;
        private readonly IInitExtensionHelper _initExtensionHelper;
        private readonly ILogger Logger = LogManager.GetLogger(typeof(UIHomePageGetActionCardsHandler));

        public UIHomePageGetActionCardsHandler(
            IPluginResolver pluginResolver,
            IMessageRouterManager messageRouterManager, IInitExtensionHelper initExtensionHelper)
            : base(messageRouterManager)
        {
            _pluginResolver = pluginResolver;
            _initExtensionHelper = initExtensionHelper;
        }

        public override void Invoke(BaseModel message)
        {
            try
            {
                Logger.Debug("Processing GetActionCards command.");

                // Both plugins come from the resolver through `as` casts. A null from either shows
                // up as an exception in a later call and ends in the catch.
                var notificationManagerPlugin = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(INotificationManager)) as INotificationManager;
                var policyPlugin = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IPolicyManager)) as IPolicyManager;

                List<CardDetailsDto> cardList = GetCardList(notificationManagerPlugin, policyPlugin);

                // The idle-card fallback runs only when filtering left no card to show.
                if (cardList == null || cardList.Count == 0)
                {
                    // Each of the five counters must read exactly as zero ("0", or "0 GB" for
                    // recovered space). A missing section makes its ?. comparison false, and the
                    // idle card is skipped.
                    var healthChangeHistory = _initExtensionHelper.Get90DaysHistorySummary();

                    if (healthChangeHistory != null)
                    {
                        if (healthChangeHistory.UpdatesInstalledCount?.Optimized == "0")
                        {
                            if (healthChangeHistory.OptimizeNetwork?.Optimized == "0")
                            {
                                if (healthChangeHistory.FilesOptimized?.Optimized == "0")
                                {
                                    if (healthChangeHistory.SpaceRecovered?.Optimized == "0 GB")
                                    {
                                        if (healthChangeHistory.VirusDeletedCount?.Optimized == "0")
                                        {
                                            // The idle card is raised only when policy enables
                                            // OptimizeIdleCard. The list is then rebuilt, so the
                                            // new card goes through the same filter as every other
                                            // card.
                                            if (policyPlugin.GetFeatureStateAsync(EFeatureName.OptimizeIdleCard, ELaunchContext.UISuppressedService).ConfigureAwait(false).GetAwaiter().GetResult())
                                            {
                                                //Show idle active card
                                                notificationManagerPlugin.ProcessNotificationAsync(ENotificationName.IdleCardAction, "0").GetAsyncResult<NotificationBehavior>();
                                                cardList = GetCardList(notificationManagerPlugin, policyPlugin);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                var response = GetDefaultResponse(message);

                // cardList is never null at this point, so the UI receives an empty list rather
                // than a missing value when no card applies.
                response.MessageHeader.Message = new Dictionary<string, object>() {
                    { "NameDetails", cardList }
                };

                base.MessageRouter.SendMessageToExternalClient(response);
                Logger.Info("Response sent for MessageID-"
                    + message.MessageHeader.MessageID
                    + " and Command-"
                    + message.MessageHeader.Command);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while getting all action cards for homepage:" + ex.Message);
                SendAckMessageOnErrorToExternalClient(message);
            }
        }

        private List<CardDetailsDto> GetCardList(INotificationManager notificationManagerPlugin, IPolicyManager policyPlugin)
        {
            Logger.Info("Getting card list");

            // A null or empty result from the store yields an empty list, not null.
            var cardList = notificationManagerPlugin.GetAllCardDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();

            List<CardDetailsDto> cardDetailsDtoList = new List<CardDetailsDto>();

            if (cardList != null && cardList.Count > 0)
            {
                Logger.Debug($"CardList has {cardList.Count} Values");

                foreach (CardDetails card in cardList)
                {
                    Logger.Debug($"Received CardName from DB {card.Name}");

                    // App action cards skip the policy check. Any other card is kept only if its
                    // name parses to an EFeatureName that policy enables for the
                    // UISuppressedService context, so unrecognised names are dropped silently.
                    if (card.NotificationType == NotificationType.AppActionCard)
                    {
                        cardDetailsDtoList.Add(GetCardObj(card));
                    }
                    else
                    {
                        if (Enum.TryParse(card.Name.ToString(), out EFeatureName name))
                        {
                            if (policyPlugin.GetFeatureStateAsync(name, ELaunchContext.UISuppressedService).ConfigureAwait(false).GetAwaiter().GetResult())
                            {
                                cardDetailsDtoList.Add(GetCardObj(card));
                            }
                        }
                    }
                }
            }

            return cardDetailsDtoList;
        }

        /// <summary>
        /// Maps a card for the UI. A Priority value not defined in ECardRank falls back to Medium,
        /// and an Ignore action becomes "1" while any other action becomes "0". The Unix timestamp
        /// is converted and written with a time-zone offset, and empty AdditionalData is sent as
        /// null.
        /// </summary>
        private static CardDetailsDto GetCardObj(CardDetails card)
        {
            return new CardDetailsDto()
            {
                ID = card.ID.ToString(),
                NotificationTypeId = card.NotificationTypeId.ToString(),
                Rank = Enum.IsDefined(typeof(ECardRank), card.Priority) ? ((ECardRank)card.Priority).ToString() : ECardRank.Medium.ToString(),
                Name = card.Name,
                Action = card.Action == EActionTaken.Ignore ? "1" : "0",
                ModifiedDate = card.LastModifiedTime.ConvertToSystemDateTimeFromUnixTimeStamp().ToString("yyyy-MM-ddTHH:mm:ssszzz"),
                AdditionalData = (card.AdditionalData != null && card.AdditionalData.Count != 0) ? card.AdditionalData : null,
            };
        }
    }

    /// <summary>
    /// Every field is a string for the UI except AdditionalData, which is null when the card has
    /// none.
    /// </summary>
    public class CardDetailsDto
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string NotificationTypeId { get; set; }
        public string Rank { get; set; }
        public string Action { get; set; }
        public string ModifiedDate { get; set; }
        public Dictionary<string, string> AdditionalData { get; set; }
    }
}
