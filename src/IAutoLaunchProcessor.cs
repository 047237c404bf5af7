namespace Torritix.DordeTor.Client.Plugin.UICore
{
    /// <summary>
    /// Interface for AutoLaunchProcessor
    /// </summary>
    public interface IAutoLaunchProcessor
    {
        /// <summary>
        /// To launch the migration UI
        /// </summary>
        /// <param name="isFirstServiceStart">Whether this is the first service start</param>
        void LaunchMigrationUI(bool isFirstServiceStart);
    }
}
