using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.Utilities;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.SoftwareDiagnostics
{
    /// <summary>
    /// Implements class to ISoftwareDiagsEventProcessor to process call back from Software Toolbar service
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class SoftwareDiagsEventProcessor : ISoftwareDiagsEventProcessor
    {
        /// <summary>
        /// Porperty to hold message router manager instance
        /// </summary>
        private IMessageRouterManager _messageRouter
        {
            get;
            set;
        }

        /// <summary>
        /// Constructor of SoftwareDiagsEventProcessor class
        /// </summary>
        /// <param name="messageRouter">message router manager instance</param>
        public SoftwareDiagsEventProcessor(IMessageRouterManager messageRouter)
        {
            _messageRouter = messageRouter;
        }

        /// <summary>
        /// Method to handle the progress changed event from Software toolbar
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="response">progress response</param>
        public void OnProgressChangeEvent(object sender, MessageResponse response)
        {
            // The job passed is the one HandlerUtilities reports in progress when the event
            // arrives, not one carried by the sender.
            _messageRouter.ProcessInternalResponse(response, HandlerUtilities.GetJobDetailsInProgress());            
        }
    }
}
