/*
 * Tells the UI which support features are available. Invoke builds a fresh reply from the request
 * and marks it as a Request-type message. It fetches the states of the features in featureNames in
 * one policy-manager call, stores them in featuresColletion, and maps them to named boolean
 * entries. TestHardware also requires a valid temporary admin session. OsRecovery comes from the
 * OS recovery processor rather than from policy, and Warranty is always false. Any exception sends
 * an error ack instead of the reply.
 */
namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.GetSupport
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Versioning;
    using Torritix.DordeTor.Client.AgentContracts;
    using Torritix.DordeTor.Client.DomainModel;
    using Torritix.DordeTor.Client.Logger;
    using Torritix.DordeTor.Client.MessageRouter;
    using Torritix.DordeTor.Client.MessageRouter.Handler;
    using Torritix.DordeTor.Client.Plugin.UICore.FeatureMappings;
    using Torritix.DordeTor.Client.Plugin.UICore.OsRecovery;
    using Torritix.DordeTor.Client.ServiceRegistry;
    using Torritix.DordeTor.Client.Utilities;
    using static Torritix.DordeTor.Client.DomainModel.BaseModel;

    [SupportedOSPlatform("windows")]
    public class SupportGetConfigsHandler : BaseHandler
    {
        /// <summary>
        /// Filled in by each Invoke call and read by GetFeatureState. It is instance state that
        /// persists between calls, so GetFeatureState reflects the most recent fetch.
        /// </summary>
        private IEnumerable<DordeTorFeatures> featuresColletion { get; set; }
        private readonly ILogger Logger = LogManager.GetLogger(typeof(SupportGetConfigsHandler));

        /// <summary>
        /// These feature states are fetched together in one policy-manager call on each Invoke. The
        /// feature flags in the reply are looked up among these results.
        /// </summary>
        private readonly IList<EFeatureName> featureNames = new List<EFeatureName>() {
            EFeatureName.HardwareScanTest, EFeatureName.MyComputerDrivers, EFeatureName.IPThreatCheckConsumer,
            EFeatureName.CommonIssues, EFeatureName.GetSupport, EFeatureName.Migration,
            EFeatureName.ChatBotForManualCase, EFeatureName.OptimizeSupport
        };

        private readonly IPluginResolver PluginResolver;
        private readonly IOsRecoveryProcessor OsRecoveryProcessor;
        public SupportGetConfigsHandler(IPluginResolver pluginResolve, IOsRecoveryProcessor osRecoveryProcessor, IMessageRouterManager messageRouterManager)
            : base(messageRouterManager)
        {
            this.PluginResolver = pluginResolve;
            this.OsRecoveryProcessor = osRecoveryProcessor;

        }

        /// <summary>
        /// Invokes the handler.
        /// </summary>
        /// <param name="message">The request message model.</param>
        public override void Invoke(BaseModel message)
        {
            Logger.Info("Request message received at Plugin.UICore for MessageID-" + message.MessageHeader.MessageID+ " and Command-" + message.MessageHeader.Command);

            try
            {
                BaseModel response = GetDefaultResponse(message);
                // Replaces whatever payload the default response carried, so the reply holds only
                // the keys added below.
                response.MessageHeader.Message = new Dictionary<string, object>();
                // The reply is sent with the Request message type.
                response.MetaData.MessageType = EMessageType.Request;

               var localPolicyManager = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IPolicyManager)) as IPolicyManager;
                // A single batched lookup using the list prepared by FeatureMappingHelper. The
                // call waits synchronously for the async result.
                featuresColletion = localPolicyManager.GetFeatureStateAsync(FeatureMappingHelper.PrepareRequiredFeaturesList(featureNames)).ConfigureAwait(false).GetAwaiter().GetResult();
                response.MessageHeader.Message.Add("SetUpMyPC", GetFeatureState(EFeatureName.MyComputerDrivers));
                // Because && short-circuits, the temporary admin session is checked only when the
                // HardwareScanTest feature is enabled.
                response.MessageHeader.Message.Add("TestHardware", GetFeatureState(EFeatureName.HardwareScanTest) && UiPluginHelper.IsTempAdminSessionValid(PluginResolver, message, TempAdminAccessPasscodePage.HardwareQuickTests));
                response.MessageHeader.Message.Add("CommonIssues", GetFeatureState(EFeatureName.CommonIssues));
                response.MessageHeader.Message.Add("OsRecovery", OsRecoveryProcessor.IsOsRecoverySupported());
                response.MessageHeader.Message.Add("SupportRequest", GetFeatureState(EFeatureName.OptimizeSupport));
                response.MessageHeader.Message.Add("GetSupport", GetFeatureState(EFeatureName.GetSupport));
                response.MessageHeader.Message.Add("Migration", GetFeatureState(EFeatureName.Migration));
                response.MessageHeader.Message.Add("Warranty", false);
                response.MessageHeader.Message.Add("IsOpenChatBotForManualSR", GetFeatureState(EFeatureName.ChatBotForManualCase));

                Logger.Info("returning the response for the request");
                MessageRouter.SendMessageToExternalClient(response);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occured at SupportGetConfigsHandler:  " + ex.Message);
                // Any failure ends here with an error ack instead of the feature reply. This
                // includes a duplicate key passed to Dictionary.Add.
                SendAckMessageOnErrorToExternalClient(message);
            }
        }
    
        /// <summary>
        /// Gets the feature state.
        /// </summary>
        /// <param name="featureName">The feature name.</param>
        private bool GetFeatureState(EFeatureName featureName)
        {
            // Reads from the collection fetched in the most recent Invoke call.
            return FeatureMappingHelper.GetFeatureState(featuresColletion, featureName);
        }
    }
}
