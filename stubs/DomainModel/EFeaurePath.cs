// Stand-in for the framework's EFeaurePath enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EFeaurePath
    {
        Certificate,
        HashDB,
        Installer,
        OSR_UIPLUGIN,
        SADataPath,
    }
}
