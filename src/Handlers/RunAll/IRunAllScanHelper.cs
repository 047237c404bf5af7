using Torritix.DordeTor.Client.DomainModel;
using System.Collections.Generic;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.RunAll
{
    /// <summary>
    /// Interface for RunAllScanHelper
    /// </summary>
    public interface IRunAllScanHelper
    {
        /// <summary>
        /// Function to initialize the runall
        /// </summary>
        /// <param name="message">Request from UI</param>
        void InitializeRunAll(BaseModel message);
        /// <summary>
        /// Gets the scan list
        /// </summary>
        /// <returns></returns>
        List<string> GetCurrentScanList();
        /// <summary>
        /// Set the scan specific error
        /// </summary>
        /// <param name="scanname">Scan to store error</param>
        /// <param name="errordesc">Error Message</param>
        void SetScanErrorCode(string scanname, string errordesc);
        /// <summary>
        /// Gets the list of sacn which produced error
        /// </summary>
        /// <returns></returns>
        Dictionary<string, string> GetScanErrorCode();
    }
}
