using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.DataMigration
{
    /// <summary>
    /// Interface for DataMigrationEventProcessor
    /// </summary>
    public interface IDataMigrationEventProcessor
    {
        /// <summary>
        /// Method to process from the response of method call
        /// </summary>
        /// <param name="sender">Sender source of message</param>
        /// <param name="messageResponse">DataMigration scan related response</param>
        void DataMigration_ResponseEvent(object sender, MessageResponse messageResponse);

        /// <summary>
        /// Subscribe scan response based upon method call event
        /// </summary>
        void Subscribe_DataMigration_ResponseEvent();

        /// <summary>
        /// Un-Subscribe scan response based upon method call event
        /// </summary>
        void UnSubscribe_DataMigration_ResponseEvent();
    }
}
