/*
 * Routes a UI request to start a run-all scan: Invoke lets the base handler process the message
 * first, then passes it to IRunAllScanHelper.InitializeRunAll, which decides whether the run can
 * start.
 */
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using System;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.RunAll
{
    [SupportedOSPlatform("windows")]
    public class SystemOptimizationExecuteScanHandler : BaseHandler
    {
        /// <summary>
        /// Supplied through the constructor; every request handled here goes to this one helper.
        /// </summary>
        private readonly IRunAllScanHelper RunAllScanHelper;
        private readonly ILogger logger = LogManager.GetLogger(typeof(SystemOptimizationExecuteScanHandler));
        public SystemOptimizationExecuteScanHandler(IRunAllScanHelper runAllScanHelper, IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {
            RunAllScanHelper = runAllScanHelper;
        }
        /// <summary>
        /// Invoke for message header            
        /// </summary>
        /// <param name="message"></param>
        public override void Invoke(BaseModel message)
        {
            try
            {
                logger.Info($"Received Message {message.MessageHeader.MessageID} and Command {message.MessageHeader.Command} from UI");
                base.Invoke(message);
                // Any exception from the base handler or the helper is only logged below, and this
                // method sends no reply of its own.
                RunAllScanHelper.InitializeRunAll(message);
            }
            catch (Exception ex)
            {
                logger.Error($"An internal error occurred while processing message {message.MessageHeader.MessageID} -> {message.MessageHeader.Command} from UI : {ex.Message}");
            }
        }
    }
}
