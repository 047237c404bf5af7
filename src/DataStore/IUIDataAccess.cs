using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.Plugin.UICore.DataStore
{
    /// <summary>
    /// Interface for UI data access
    /// </summary>
    public interface IUIDataAccess
    {
        /// <summary>
        /// To get the app setting value
        /// </summary>
        /// <param name="appSetting">App setting key</param>
        /// <returns>App setting value</returns>
        string GetAppSettingValue(string appSetting);

        /// <summary>
        /// To save the app setting value
        /// </summary>
        /// <param name="key">App setting key</param>
        /// <param name="value">App setting value</param>
        /// <returns>True if saved</returns>
        bool SaveAppSettingValue(string key, string value);

        /// <summary>
        /// To get the OS Recovery settings
        /// </summary>
        /// <returns>OS Recovery details</returns>
        OsRecoveryDetails GetOsRecoverySettings();

        /// <summary>
        /// To save the OS Recovery settings
        /// </summary>
        /// <param name="osRecoveryDetails">OS Recovery details</param>
        /// <returns>True if saved</returns>
        bool SaveOsRecoverySettings(OsRecoveryDetails osRecoveryDetails);
    }
}
