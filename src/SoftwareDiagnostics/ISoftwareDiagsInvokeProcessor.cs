using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.Plugin.UICore.SoftwareDiagnostics
{
    /// <summary>
    /// Entry point from the user interface for diagnostics requests. Incoming messages may be
    /// invoked or cancelled, and responses from the API module are passed on to the Agent.
    /// </summary>
    public interface ISoftwareDiagsInvokeProcessor
    {
        /// <summary>
        /// Handles the incoming message and invokes appropriate actions defined in API module to process it further.
        /// </summary>
        /// <param name="message">The encrypted message received wrapped with origin details</param>
        void HandlerInvokeProcessor(BaseModel message);

        /// <summary>
        /// Handles the cancel invoke processing of incoming request received from UI.
        /// </summary>
        /// <param name="message">The encrypted message received wrapped with origin details</param>
        void CancelHandlerInvokeProcessor(BaseModel message);

        /// <summary>
        /// To handle the Api response which calls Agent.
        /// </summary>
        void ApiInvokeProcessor(MessageResponse response);
    }
}
