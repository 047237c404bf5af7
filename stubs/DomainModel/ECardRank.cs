// Stand-in for the framework's ECardRank enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum ECardRank
    {
        Medium,
    }
}
