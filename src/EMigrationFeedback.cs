namespace Torritix.DordeTor.Client.Plugin.UICore
{
    /// <summary>
    /// Formatting has been done as part of the contract data between roaming plugin and UI
    /// </summary>
    public enum EMigrationFeedback
    {
        /// <summary>
        /// Format of THE MIGRATION_FEEDBACK starrating
        /// </summary>
        StarRating,

        /// <summary>
        ///  Format of THE MIGRATION_FEEDBACK description
        /// </summary>
        Description
    }
}
