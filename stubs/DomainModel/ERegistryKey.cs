// Stand-in for the framework's ERegistryKey enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum ERegistryKey
    {
        PrivacyLocalPath,
    }
}
