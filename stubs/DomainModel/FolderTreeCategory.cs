// Stand-in for the framework's migration report folder tree category enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum FolderTreeCategory
    {
        UserSettings,
        Common,
        Skipped,
    }
}
