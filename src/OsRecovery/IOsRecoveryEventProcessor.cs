using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.DriverUpdate;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.Plugin.UICore.Drivers;
using Torritix.DordeTor.Client.Plugin.UICore.HardwareDiagnostics;
using Torritix.DordeTor.Client.Plugin.UICore.Utilities;

namespace Torritix.DordeTor.Client.Plugin.UICore.OsRecovery
{
    /// <summary>
    /// This class representing OS Recovery process...
    /// </summary>
    public interface IOsRecoveryEventProcessor
    {
        /// <summary>
        /// To process the response received from driver progress change event
        /// </summary>
        /// <param name="sender">Generic member for sender</param>
        /// <param name="response">Response received from driver progress change event</param>
        void OnResponseReceived(object sender, MessageResponse response);

    }
}
