using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.DriverUpdate;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.Plugin.UICore.Drivers;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers.Notification;
using Torritix.DordeTor.Client.Plugin.UICore.HardwareDiagnostics;
using Torritix.DordeTor.Client.Plugin.UICore.Utilities;
using Torritix.DordeTor.Client.Utilities;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.JobSchedulerManager.Core;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.Common;
using System.Linq;
using Torritix.DordeTor.Client.AutoUpdateUtilities;
using Torritix.DordeTor.Client.WebServiceLayer;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers.Settings;

namespace Torritix.DordeTor.Client.Plugin.UICore.OsRecovery
{
    /// <summary>
    /// This class representing OS Recovery process...
    /// </summary>
    public interface IOsRecoveryInstallProcessor
    {
        /// <summary>
        /// To process the response received from driver progress change event
        /// </summary>
        /// <param name="sender">Generic member for sender</param>
        /// <param name="response">Response received from driver progress change event</param>
        void OnDriverResponseReceived(object sender, MessageResponse response);

        /// <summary>
        /// To check whether yupdate installation is needed to install OsRecovery, process the PreSetup scan.
        /// </summary>
        /// <param name="isUserConsent">User Input while installation</param>
        void OsRecoveryPreSetup(bool isUserConsent);

        /// <summary>
        ///  To Invoke  the Scan in and process the scan request and stage set for scan
        /// </summary>
        void StartOsRecoveryScan();

        /// <summary>
        /// To process the install status message to UI
        /// </summary>
        /// <param name="eOsRecoveryInstallError">Install error to report</param>
        /// <param name="error">Error if any</param>
        void InstallStatusMessageToUI(EOsRecoveryInstallError eOsRecoveryInstallError, string error = null);
        ///<Summary>
        /// To flush the OS Recovery details
        ///</Summary>
        void FlushOsRecoveryDetails();

        /// <summary>
		/// To process the scan response from driver update...
		/// </summary>
		/// <param name="scanResponse">To process the scan response</param>
		void ProcessScanResponse(DriverUpdateProgressResponse scanResponse);
        
        /// <summary>
		/// To process the scan response from driver update...
		/// </summary>
		/// <param name="installResponse">To process the install response</param>
		void ProcessInstallResponse(DriverUpdateProgressResponse installResponse);
        /// <summary>
        /// To log for OsRecoverySuccessStart job...
        /// </summary>
        /// <param name="sender">job source</param>
        /// <param name="e">job execution status</param>
        void OsRecoverySuccessStartJob(object sender, EventManagerArgs e);

    }
}
