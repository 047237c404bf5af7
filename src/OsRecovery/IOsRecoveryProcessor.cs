using Torritix.Client.Framework.Common;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.Constants;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.Plugin.UICore.DataStore;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers;
using Torritix.DordeTor.Client.Plugin.UICore.Utilities;
using Torritix.DordeTor.Client.Utilities;
using System.Runtime.Versioning;
using System.Security.Cryptography;

namespace Torritix.DordeTor.Client.Plugin.UICore.OsRecovery
{
    /// <summary>
    /// Interface to handle OsRecovery operation.
    /// </summary>
    public interface IOsRecoveryProcessor
    {
        /// <summary>
        /// To Check whether to Initialized OSRecovery or not
        /// </summary>
        /// <param name="apiMessageId">Current api message which requested to process OS Recovery</param>
        /// <returns>OsRecovery process status</returns>
        OsRecoveryDetails CheckAndInitializeOsRecovery(EApiMessageId apiMessageId);

        /// <summary>
        /// Starts OS Recovery process definitely
        /// </summary>
        /// <param name="apiMessageId">Current api message which requested to process OS Recovery</param>
        void InitializeOsRecovery(EApiMessageId apiMessageId);

        /// <summary>
        /// This method represent construct the Response for Settings page.
        /// </summary>
        /// <param name="osRecoveryDetails">OS Recovery Feature Mapping details</param>
        /// <param name="apiMessageId">Current api message which requested to process OS Recovery</param>
        void SendSettingsResponse(OsRecoveryDetails osRecoveryDetails, EApiMessageId apiMessageId);
        /// <summary>
        /// This method represent construct the Response for Trouble Shoot page.
        /// </summary>
        /// <param name="osRecoveryDetails">OS Recovery Feature Mapping details</param>
        void SendTroubleShootResponse(OsRecoveryDetails osRecoveryDetails);

        ///<summary>
        ///To process OS Recovery API status for UI, which send from API and save locally.
        ///</summary>
        ///<param name="osRecoveryDetails">OS Recovery Feature Mapping details</param>
        ///<returns>Returns whether the API Success status observer exist in previous flow or not</returns>
        bool ProcessApiSuccessStatus(OsRecoveryDetails osRecoveryDetails);

        /// <summary>
        /// Method to check whether the service version is supported or not and return boolean result
        /// </summary>
        /// <returns>service version details</returns>

        bool IsOsRecoverySupported();

        /// <summary>
        /// Method to check whether the free space greater than minimum.
        /// </summary>
        /// <param name="dataAccess">Database instance to refer SPKeys</param>
        /// <param name="minimumValue">provisioned free space to left</param>
        /// <returns></returns>
        bool IsMinimumSpaceAvailable(IUIDataAccess dataAccess, out int minimumValue);
    }
}
