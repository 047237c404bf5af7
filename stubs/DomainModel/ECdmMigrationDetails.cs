// Stand-in for the framework's ECdmMigrationDetails enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum ECdmMigrationDetails
    {
        DestinationDriveSpaceInfo,
        DriveMappings,
        DriveSpaceDetails,
        DriveSpaceInfo,
        FolderTreeDetails,
        IsReportingEnabled,
        SelectedCommonFiles,
        UnCheckedFolders,
        UserAccounts,
        UserSettings,
        commonFolder,
        userSettings,
    }
}
