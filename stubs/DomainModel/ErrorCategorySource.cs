// Stand-in for the framework's data migration error source enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum ErrorCategorySource
    {
        Agent,
    }
}
