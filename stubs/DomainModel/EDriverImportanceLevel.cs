// Stand-in for the framework's EDriverImportanceLevel enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EDriverImportanceLevel
    {
        Critical,
        Optional,
        Recommended,
        SecurityCritical,
        Urgent,
    }
}
