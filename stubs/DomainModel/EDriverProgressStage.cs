// Stand-in for the framework's EDriverProgressStage enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EDriverProgressStage
    {
        Downloading,
        GetInstallingXml,
        Install,
        Installing,
    }
}
