namespace Torritix.DordeTor.Client.Plugin.UICore
{
    /// <summary>
    /// Different API which session controls managed
    /// </summary>
    public enum ECdmApiMessageId
    {
        /// <summary>
        /// Format of the response body for PreCheckMigrationResponse API
        /// </summary>
        PreCheckMigrationResponse,

        /// <summary>
        /// Format of the response body for MigrationInfoDetails API
        /// </summary>
        MigrationInfoDetails,

        /// <summary>
        /// Format of the response body for MigrationInfoUIFolderTreeDetails API
        /// </summary>
        MigrationInfoUIFolderTreeDetailsResponse,
        
        /// <summary>
        /// Format of the response body for MigrationInfoRecalculateSpaceInformation API
        /// </summary>
        MigrationInfoRecalculateSpaceInformationResponse,

        /// <summary>
        /// Format of the response body for MigrationInfoUISetUpdatedDriveMapping API
        /// </summary>
        MigrationInfoUISetUpdatedDriveMapping,

        /// <summary>
        /// Format of the response body for MigrationDetailedReportResponse API
        /// </summary>
        MigrationDetailedReportResponse
    }
}
