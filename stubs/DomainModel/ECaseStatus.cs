// Stand-in for the framework's ECaseStatus enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum ECaseStatus
    {
        QuerySuccessful,
    }
}
