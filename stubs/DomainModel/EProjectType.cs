// Stand-in for the framework's EProjectType enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EProjectType
    {
        Consumer,
        SAUIOverDCS,
        TechDirect,
        XMode,
    }
}
