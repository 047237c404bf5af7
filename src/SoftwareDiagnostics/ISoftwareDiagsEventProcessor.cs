using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.Plugin.UICore.SoftwareDiagnostics
{
    /// <summary>
    /// Receives diagnostics progress change events and forwards them. The method takes a sender and
    /// a response, so it can be subscribed directly as an event handler.
    /// </summary>
    public interface ISoftwareDiagsEventProcessor
    {
        /// <summary>
        /// Handle the progress change event.
        /// </summary>
        /// <param name="sender">sent by the subscriber.</param>
        /// <param name="response">sent by the subscriber.</param>
        void OnProgressChangeEvent(object sender, MessageResponse response);
    }
}
