// Stand-in for the framework's recommendation attached to a hardware alert (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class AlertRecommendations
    {
        public EReplacebleUnitType ReplacebleUnit { get; set; }
        public ERecommendationStatus RecommendationStatus { get; set; }
        public EAlertServiceType ServiceType { get; set; }
        public EAlertServiceType RecommendedServiceType { get; set; }
    }
}
