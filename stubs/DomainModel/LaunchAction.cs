// Stand-in for the framework's UI launch action enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum LaunchAction
    {
        None,
        MigrationUIStart,
    }
}
