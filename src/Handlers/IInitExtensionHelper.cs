using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.Constants;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.Plugin.UICore.DataStore;
using Torritix.DordeTor.Client.WebServiceLayer;


namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers
{
    /// <summary>
    /// Interface for InitExtensionHelper
    /// </summary>
    public interface IInitExtensionHelper
    {
        /// <summary>
        /// To construct the Init init message model
        /// </summary>
        /// <param name="messageRouter">message router to get scan status detials</param>
        /// <param name="flowStatus">Flow Status from OpenAlerts</param>
        /// <param name="isRunAll">Is it runall scan or not.</param>
        /// <param name="request">request from UI.</param>
        /// <returns>BaseModel</returns>
        BaseModel ConstructInitExtensionMessage(IMessageRouterManager messageRouter, AlertFlowStatus flowStatus = null, bool isRunAll = false, BaseModel request = null);

        /// <summary>
        /// To get the last scan days for scheduled and manual scan for driver, hardware and software tile
        /// </summary>
        /// <param name="centralDatastore">CentralDataStore reference</param>
        /// <returns>SoftwareScanLastScanTime model</returns>
        SoftwareScanLastScanTime GetLastTimesOfScans(ICentralDataStore centralDatastore);

        /// <summary>
        ///  Getter and Setter method for dataAccess
        /// </summary>
        IUIDataAccess DataAccess { get; set; }

        
        /// <summary>
        /// To get the summary details of selected time period
        /// </summary>
        /// <returns>HistorySummary</returns>
        HistorySummary Get90DaysHistorySummary();

        /// <summary>
        /// Get last executed scan results before triggering runall
        /// </summary>
        /// <returns></returns>
        LastExecutedScanResults GetLastExecutedScanResults();

        /// <summary>
        /// Gets value whether certificate is Commercial or not.
        /// </summary>
        /// <returns></returns>
        bool IsCommercial();
    }
}
