using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.Plugin.UICore.DataStore;
using Torritix.DordeTor.Client.Plugin.UICore.HardwareDiagnostics;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers.DataMigration;
using Torritix.DordeTor.Client.Utilities;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.Terminate
{
    /// <summary>
    /// Interface for Terminattable
    /// </summary>
    public interface ITerminateHelper
    {
        /// <summary>
        /// To close the UI
        /// </summary>
        /// <param name="request">Request from UI</param>
        /// <param name="isRestart">Is it called for restart or not.</param>
        void CloseUI(BaseModel request, bool isRestart, bool isMicroSurveyShown = false);
    }
}
