// Stand-in for the framework's ERecommendationStatus enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum ERecommendationStatus
    {
        Proceed,
    }
}
