// Stand-in for the framework's EUiComponent enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EUiComponent
    {
        OsRecovery,
    }
}
