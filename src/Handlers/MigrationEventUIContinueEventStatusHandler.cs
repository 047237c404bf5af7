using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers
{
    // The attribute is placed before the region directive, which is legal because directives do
    // not split declarations.
    [SupportedOSPlatform("windows")]
    #region MigrationEventUIContinueEventStatusHandler
    /// <summary>
    /// Handler class to handle the requests from Erase this pc can status page
    /// </summary>
    public class MigrationEventUIContinueEventStatusHandler : BaseHandler
    {
        #region Private Variables
        private readonly ILogger Logger = LogManager.GetLogger(typeof(MigrationEventUIContinueEventStatusHandler), null);
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor to initialise variables and create object
        /// </summary>
        public MigrationEventUIContinueEventStatusHandler(IMessageRouterManager messageRouterManager) : base(messageRouterManager) { }
        #endregion

        #region Public Method
        /// <summary>
        /// Invoking the Handler
        /// </summary>
        /// <param name="message"></param>
        public override void Invoke(BaseModel message)
        {
            // The handler only acknowledges; with no ack requested it does nothing at all and
            // sends no response.
            if (message.MetaData.AckRequired)
            {
                SendAckMessageToExternalClient(message);
                Logger.Info(string.Format("Acknowledge send for Message: {0} and Command: {1}", message.MessageHeader.MessageID, message.MessageHeader.Command));
            }

        }
        #endregion
    }
    #endregion
}
