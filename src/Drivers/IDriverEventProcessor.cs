using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.Plugin.UICore.Drivers
{
    /// <summary>
    /// Interface for DriverEventProcessor
    /// </summary>
    public interface IDriverEventProcessor
    {
        /// <summary>
        /// To process the driver progress changed event
        /// </summary>
        /// <param name="sender">Sender source of message</param>
        /// <param name="response">Driver progress response</param>
        void DriverManager_DriverProgressChangedEvent(object sender, MessageResponse response);

        /// <summary>
        /// To clear all the driver data
        /// </summary>
        /// <param name="response">Driver response</param>
        /// <param name="eApiMessageId">Api message id</param>
        void ClearAllData(MessageResponse response = null, EApiMessageId? eApiMessageId = null);
    }
}
