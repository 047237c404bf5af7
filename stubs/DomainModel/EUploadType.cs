// Stand-in for the framework's EUploadType enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EUploadType
    {
        ClickFeed,
        LogFile,
        Manual,
        MicroSurvey,
        TechnicianAppLogFile,
    }
}
