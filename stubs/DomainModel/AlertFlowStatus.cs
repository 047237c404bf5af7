// Stand-in for the framework's hardware alert flow status (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class AlertFlowStatus
    {
        public int TitleCode { get; set; }
        public bool IsTitleBringsToNormal { get; set; }
        public EPage Page { get; set; }
        public string AllRecommendationStatus { get; set; }
    }
}
