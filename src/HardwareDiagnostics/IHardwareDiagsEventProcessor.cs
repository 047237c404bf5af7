using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.MessageRouter;

namespace Torritix.DordeTor.Client.Plugin.UICore.HardwareDiagnostics
{
    /// <summary>
    /// Interface representing hardware diagnostics responses sent to registered components through the event system
    /// </summary>
    public interface IHardwareDiagsEventProcessor
    {
        /// <summary>
        /// OnEnumerationProgressChanged event processor read data from Enumeration module
        /// and convert it to the format that UI expects then notify UI
        /// </summary>
        /// <param name="sender">Sender source of message</param>
        /// <param name="response">Hardware Diagnosis Response</param>
        void OnEnumerationProgressChangeEvent(object sender, MessageResponse response);

        /// <summary>
        /// OnHardwareDiagnosticsProgressChanged event processor read data from hardware diagnostics system and convert it
        /// to format that UI expects then notify UI
        /// </summary>
        /// <param name="sender">Sender source of message</param>
        /// <param name="response">Hardware Diagnosis Response</param>
        void OnProgressChangeEvent(object sender, MessageResponse response);

        /// <summary>
        /// Notifies UI about unexpected error and flushes the state
        /// </summary>
        /// <param name="errorDetails">error details</param>
        void HandleError(ErrorDetails errorDetails);

        /// <summary>
        /// Flushes the state of hardware diagnostics components
        /// </summary>
        void FlushStateAfterScan();
    }
}
