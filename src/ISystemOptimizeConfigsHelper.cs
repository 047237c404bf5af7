using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.MessageRouter;
using System.Collections.Generic;

namespace Torritix.DordeTor.Client.Plugin.UICore
{
    /// <summary>
    /// Interface for SystemOptimizeConfigsHelper
    /// </summary>
    public interface ISystemOptimizeConfigsHelper
    {
        /// <summary>
        /// To send final message to UI after merging all the scan results.
        /// </summary>
        /// <param name="messageRouter">The message router.</param>
        /// <param name="scanSource">The scan source.</param>
        void SendFinalMessageToUI(IMessageRouterManager messageRouter, EScanSource scanSource);

        /// <summary>
        /// To get the header details from last scan result.
        /// Also returns overall_session_status
        /// </summary>
        /// <param name="scanStatusCode">To get OverAll Session Status</param>
        /// <returns>Dictionary having headerData</returns>
        Dictionary<string, object> GetHeaderDetails(out EStatusCode scanStatusCode);

        /// <summary>
        /// Get the drivers scan details.
        /// </summary>
        /// <returns>Dictionary Object.</returns>
        Dictionary<string, object> GetDriversScanDetails();

        /// <summary>
        /// Get the hardware scan details.
        /// </summary>
        /// <returns>Dictionary Object.</returns>
        Dictionary<string, object> GetHardwareScanDetails();

        /// <summary>
        /// Get the clean files scan details.
        /// </summary>
        /// <returns>Dictionary Object.</returns>
        Dictionary<string, object> GetBoostPerformanceScanDetails();

        /// <summary>
        /// Get the optimize network scan details.
        /// </summary>
        /// <returns>Dictionary Object.</returns>
        Dictionary<string, object> GetOptimizeNetworkScanDetails();

        /// <summary>
        /// Get the Virus/Malware scan details.
        /// </summary>
        /// <returns>Dictionary Object.</returns>
        Dictionary<string, object> GetVirusMalwareScanDetails();

        /// <summary>
        /// Get the features available..
        /// </summary>
        /// <param name="scanstatuscode">Current scanstatus code.</param>
        /// <param name="getConfigsResponse">Get configurations response.</param>
        /// <returns>Dictionary Object.</returns>
        Dictionary<string, object> GetFeaturesAvailable(EStatusCode scanstatuscode, BaseModel getConfigsResponse);

        /// <summary>
        /// Get the last executed scan results for optimize your system widget.
        /// </summary>
        /// <returns>Dictionary Object.</returns>
        Dictionary<string, object> GetLastScanResultDtls();

        /// <summary>
        /// Get Hardware Scan Status.
        /// </summary>
        /// <param name="componnetsScanList">List of components that are to be scanned.</param>
        /// <returns>StatusCode.</returns>
        EStatusCode GetHardwareScanStatusCode(List<string> componnetsScanList);

        /// <summary>
        /// To check Anti-Virus is enabled/not..
        /// </summary>
        /// <returns>true if anti virus is enabled else false.</returns>
        bool IsAntiVirusEnabled();
    }
}
