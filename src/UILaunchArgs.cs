/*
 * Extends the shared LaunchArgs with UI-connection state: a service exception, queue, process and
 * session ids, and connection details. SetLaunchArgs copies the inherited launch values from an
 * existing LaunchArgs into this object. This lets a caller fill the base values in one call and
 * then set the UI-specific properties separately.
 */
using System.Web;
using Torritix.DordeTor.Client.WebServiceLayer.Utility;
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.Plugin.UICore
{
    /// <summary>
    /// UI Launch Arguments
    /// </summary>
    public class UILaunchArgs : LaunchArgs
    {
        #region Properties

        /// <summary>
        /// Gets/Sets Exception
        /// </summary>
        public ServiceException Exception { get; set; }

        /// <summary>
        /// Gets/Sets Notification Queue ID
        /// </summary>
        public string NotificationQueueId { get; set; }

        /// <summary>
        /// Gets/Sets Process ID
        /// </summary>
        public string ProcessId { get; set; }

        /// <summary>
        /// Gets/Sets IsUIConnected
        /// </summary>
        public bool IsUIConnected { get; set; }

        /// <summary>
        /// Gets/Sets Session ID
        /// </summary>
        public string SessionId { get; set; }

        /// <summary>
        /// This and the next property are plain auto-properties that SetLaunchArgs never writes;
        /// they start as null.
        /// </summary>
        public string LaunchSource { get; set; }

        public string ConnectedBrowser { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// To set launch arguments
        /// </summary>
        /// <param name="launchArgs">launchArgs</param>
        public void SetLaunchArgs(LaunchArgs launchArgs)
        {
            // Each listed base property is assigned one by one from the argument, and the
            // UI-specific properties on this object keep their current values. Any inherited
            // property left out of this list also keeps its value. A null argument throws
            // NullReferenceException on this first read, before anything is assigned.
            this.Language = launchArgs.Language;
            this.Version = launchArgs.Version;
            this.SessionSignature = launchArgs.SessionSignature;
            this.Platform = launchArgs.Platform;
            this.VersionMismatch = launchArgs.VersionMismatch;
            this.PrivacySetting = launchArgs.PrivacySetting;
            this.IsConsumer = launchArgs.IsConsumer;
            this.WSPort = launchArgs.WSPort;
            this.IsUIRunning = launchArgs.IsUIRunning;
            this.OSLocale = launchArgs.OSLocale;
            this.CertificatePath = launchArgs.CertificatePath;
            this.CommonAppDataPath = launchArgs.CommonAppDataPath;
            this.InstallDir = launchArgs.InstallDir;
            this.CanShowUserInterface = launchArgs.CanShowUserInterface;
            this.IsScanInProgress = launchArgs.IsScanInProgress;
            this.ClientSource = launchArgs.ClientSource;
            this.IsScheduleScanInProgress = launchArgs.IsScheduleScanInProgress;
            this.ProjectType = launchArgs.ProjectType;
            this.IsRegistrationComplete = launchArgs.IsRegistrationComplete;
        }

        #endregion
    }
}
