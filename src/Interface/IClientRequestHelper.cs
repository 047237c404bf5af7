using System.Collections.Generic;
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.Plugin.UICore.Interface
{
    /// <summary>
    /// Interface for TorritixConnect Status
    /// </summary>
    public interface IClientRequestHelper
    {
        /// <summary>
        /// To check the Torritix Connect Status
        /// </summary>
        /// <returns>True if TorritixConnect computer linked set</returns>
        List<Arguments> CheckTorritixConnectStatus();

        /// <summary>
        /// To get/save the seedvalue
        /// </summary>
        bool LaunchToolKitUWP(BaseModel request);

        /// <summary>
        /// To save the DCstatus
        /// </summary>
        void SaveTorritixConnectStatus(BaseModel request);
    }
}
