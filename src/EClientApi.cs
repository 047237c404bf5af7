namespace Torritix.DordeTor.Client.Plugin.UICore
{
    /// <summary>
    /// Different API which session controls managed
    /// </summary>
    public enum EClientApi
    {
        /// <summary>
        /// Api available
        /// </summary>
        None,

        /// <summary>
        /// Error Response
        /// </summary>
        ERROR,

        /// <summary>
        /// To check the Torritix Connect Status
        /// </summary>
        CheckTorritixConnectStatus,

        /// <summary>
        /// To get/save the seedvalue
        /// </summary>
        LaunchToolKitUWP,

        /// <summary>
        ///  To save the DCstatus
        /// </summary>
        SaveTorritixConnectStatus,
        
        /// <summary>
        /// To get the latest hashDB path in the UI
        /// </summary>
        GetLatestHashDbPath,

        /// <summary>
        /// To Invoke the UI Minimize
        /// </summary>
        UIMinimized,

        /// <summary>
        /// To Invoke the queue id 
        /// </summary>
        CancelledBtnQueueID
    }
}
