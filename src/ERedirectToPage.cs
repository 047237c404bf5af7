namespace Torritix.DordeTor.Client.Plugin.UICore
{
    /// <summary>
    /// Enum for redirect to page keys
    /// </summary>
    public enum ERedirectToPage
    {
        /// <summary>
        /// Page
        /// </summary>
        Page,

        /// <summary>
        /// Data
        /// </summary>
        Data,

        /// <summary>
        /// Source
        /// </summary>
        Source,

        /// <summary>
        /// Action
        /// </summary>
        Action
    }
}
