/*
 * Answers an external client's request for system optimization configuration. Invoke builds a
 * reply from the default response for the incoming message. It fills the reply with a header
 * status and per-area scan details taken from ISystemOptimizeConfigsHelper, then sends it back
 * through the message router. The hardware scan status is computed once. It feeds both the
 * header's StatusCode and the FeaturesAvailable entry, so the two always agree. Any exception
 * while building or sending is logged, and an error acknowledgement is returned to the client
 * instead.
 */
using Torritix.Client.Framework.Common;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.AutoUpdateUtilities;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DriverProcessor;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.Plugin.UICore;
using Torritix.DordeTor.Client.Plugin.UICore.Security;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.Utilities.Contracts;
using Torritix.DordeTor.Client.WebServiceLayer.Interface;
using Microsoft.Extensions.DependencyInjection;
using System.Text.Json;

namespace Torritix.DordeTor.Client.Plugin.UICore
{
    /// <summary>
    /// This class processes the request received from the external client to get the system optimization configurations
    /// </summary>
    public class SystemOptimizationGetConfigsHandler : BaseHandler
    {
        #region Fields
        /// <summary>
        /// Used only to resolve plugins of the UI agent.
        /// </summary>
        private readonly IPluginResolver PluginResolver;
        /// <summary>
        /// Supplies the hardware status code and every section of the reply.
        /// </summary>
        private readonly ISystemOptimizeConfigsHelper SystemOptimizeConfigsHelper;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="SystemOptimizationGetConfigsHandler"/> class.
        /// </summary>        
        public SystemOptimizationGetConfigsHandler(IPluginResolver pluginResolver, ISystemOptimizeConfigsHelper systemOptimizeConfigsHelper, IMessageRouterManager messageRouterManager):base(messageRouterManager)
        {
            // Both values are stored as given; the message router goes to BaseHandler.
            PluginResolver = pluginResolver;
            SystemOptimizeConfigsHelper = systemOptimizeConfigsHelper;
        }
        #endregion

        #region Properties

        /// <summary>
        /// PolicyManager
        /// </summary>
        public IPolicyManager PolicyManager
        {
            // Resolves the plugin on every access, and gives null when the resolved plugin is not
            // an IPolicyManager.
            get { return PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IPolicyManager)) as IPolicyManager; }
        }
        /// <summary>
        /// Logger
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(SystemOptimizationGetConfigsHandler));
        #endregion

        #region Public Methods

        /// <summary>
        /// Processes the specified message
        /// </summary>
        /// <param name="message">Message received from the external client</param>
        public override void Invoke(BaseModel message)
        {
            // Building and sending share one try, so a failure in either leads to the error
            // acknowledgement.
            try
            {
                // This can be triggered for manual scan or optimize flow.
                var responseModel = ConstructGetConfigsMessage(message);
                //Send response to the same external client from which the request was received
                this.MessageRouter.SendMessageToExternalClient(responseModel);
            }
            catch (Exception ex)
            {
                Logger.Error($"Error occurred while processing SystemOptimization message" +
                    $" from source:{message.MetaData.Source} {Environment.NewLine}" +
                    $" Details:{ex.Message}");
                // Replaces the normal reply, so the client receives exactly one response.
                SendAckMessageOnErrorToExternalClient(message);
            }
        }

        /// <summary>
        /// Constructs get config message
        /// </summary>
        /// <param name="message">message</param>
        /// <returns></returns>
        private BaseModel ConstructGetConfigsMessage(BaseModel message)
        {
            Logger.Info("Constructing config message");
            // Only "Hardware" is checked, so the status reflects the hardware scan alone.
            var componentNames = new List<string>() { "Hardware" };
            EStatusCode hardwareScanStatusCode = SystemOptimizeConfigsHelper.GetHardwareScanStatusCode(componentNames);

            // Starts from the default response for the incoming message, so the reply keeps its
            // routing details.
            var responseModel = GetDefaultResponse(message);  //base response for optimize flow
            // These keys are the section names the client reads. Each helper runs in initializer
            // order, and the whole Message is replaced.
            responseModel.MessageHeader.Message = new Dictionary<string, object>()
                {
                    { "Header", GetHeaderDetails(hardwareScanStatusCode) },
                    { "DriversUpdate",   SystemOptimizeConfigsHelper.GetDriversScanDetails() },
                    { "Hardware",  SystemOptimizeConfigsHelper.GetHardwareScanDetails()},
                    { "BoostPerformance",  SystemOptimizeConfigsHelper.GetBoostPerformanceScanDetails() },
                    { "OptimizeNetwork",  SystemOptimizeConfigsHelper.GetOptimizeNetworkScanDetails() },
                    { "VirusMalware", SystemOptimizeConfigsHelper.GetVirusMalwareScanDetails() },
                    { "FeaturesAvailable", SystemOptimizeConfigsHelper.GetFeaturesAvailable(hardwareScanStatusCode, message)}
                };

            return responseModel;
        }

        /// <summary>
        /// Gets the headerdetails
        /// </summary>
        /// <returns></returns>
        private static Dictionary<string, object> GetHeaderDetails(EStatusCode scanstatuscode)
        {
            var HeaderDetails = new Dictionary<string, object>();
            // Only ErrorScanNotPerformed is passed through. Every other code, including other
            // errors, is reported as Success: a hardware code other than ErrorScanNotPerformed
            // yields "Success".
            if (scanstatuscode == EStatusCode.ErrorScanNotPerformed)
            {
                HeaderDetails.Add("StatusCode", EStatusCode.ErrorScanNotPerformed.ToString());
            }
            else
            {
                HeaderDetails.Add("StatusCode", EStatusCode.Success.ToString());
            }
            return HeaderDetails;
        }

        #endregion
    }
}
