namespace Torritix.DordeTor.Client.Plugin.UICore.Security
{
    /// <summary>
    /// ISecurityTokenHelper handles expiry check, updates and the security token
    /// </summary>
    public interface ISecurityTokenHelper
    {
        /// <summary>
        /// Updates the security token and session key, handles the password expiry related activities
        /// </summary>
        /// <param name="token">Generated security token</param>
        /// <param name="sessionKey">Shared session key</param>
        /// <returns>True in case if update is successful false otherwise</returns>
        bool UpdateSecurityToken(string token, string sessionKey);
    }
}
