/*
 * Answers a Security GetPup request from the UI with the PUP groups that can be fixed. The
 * response body is replaced with a new dictionary, and the groups come from the central data
 * store, either the safelisted groups or the current PUP details depending on the GetSafelistedPup
 * flag. For an IoT-local scan source, the groups are narrowed to those selected through the IoT
 * plugin. Otherwise all groups are returned under FixesAvailable. Errors are only logged, so in
 * that case the UI receives no reply.
 */
using System.Runtime.Versioning;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers;
using Torritix.DordeTor.Client.ServiceRegistry;
namespace Torritix.DordeTor.Client.Plugin.UICore.SoftwareDiagnostics.Handler
{
    [SupportedOSPlatform("windows")]
    internal class SecurityGetPupHandler : BaseHandler
    {
        /// <summary>
        /// Used to look up the central data store and the IoT plugin as internal plugins on each
        /// call.
        /// </summary>
        private readonly IPluginResolver PluginResolver;
        /// <summary>
        /// Used only to build the init-extension payload when the response is turned into a
        /// home-page redirect.
        /// </summary>
        private readonly IInitExtensionHelper InitExtensionHelper;
        private readonly ILogger logger = LogManager.GetLogger(typeof(SecurityGetPupHandler));
        public SecurityGetPupHandler(IPluginResolver pluginResolver, IMessageRouterManager messageRouterManager, IInitExtensionHelper initExtensionHelper) : base(messageRouterManager)
        {
            PluginResolver = pluginResolver;
            InitExtensionHelper = initExtensionHelper;
        }

        public override void Invoke(BaseModel message)
        {
            try
            {
                logger.Info( $"Processing {message.MessageHeader.MessageID} -> {message.MessageHeader.Command} message from the UI");
                BaseModel response = GetDefaultResponse(message);
                // Replaces the response body so that nothing from the default response's
                // dictionary is carried into the reply.
                response.MessageHeader.Message = new Dictionary<string, object>();
                ICentralDataStore centralDataStore = (PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore)!;
                bool getSafelistedPups = false;
                if (message.MessageHeader.Message != null && message.MessageHeader.Message.TryGetValue("GetSafelistedPup", out object value))
                {
                    // Convert.ToBoolean accepts "True" or "false" in any case. Any other text,
                    // such as "1", throws a FormatException, which the outer catch only logs.
                    getSafelistedPups = Convert.ToBoolean(value.ToString());
                }
                List<PupGroup> pupGroups;
                if (getSafelistedPups)
                {
                    pupGroups = centralDataStore.GetAntiVirusSafeListedPupDetailsAsync()
                    .ConfigureAwait(false).GetAwaiter().GetResult();
                }
                else
                {
                    pupGroups = centralDataStore.GetAntiVirusPupDetailsAsync(true)
                    .ConfigureAwait(false).GetAwaiter().GetResult();
                }
                // Checks the scan source of the incoming message, not the shared static value set
                // by the fix handler.
                if (UiPluginHelper.GetScansource(message) == EScanSource.IOTLocal)
                {
                    response = GetPupGroupsFromIot(response, pupGroups);
                }
                else
                {
                    PupFixAvailable pupFixAvailable = new()
                    {
                        Group = pupGroups
                    };
                    response.MessageHeader.Message.Add("FixesAvailable", pupFixAvailable);
                }
                // A response with FixesAvailable goes straight to the client. Without it, the
                // reply is turned into a Redirect to the home page.
                if (response.MessageHeader.Message.ContainsKey("FixesAvailable"))
                {
                    MessageRouter.SendMessageToExternalClient(response);
                }
                else
                {
                    // The init-extension message is built here so that its body can be sent to the
                    // home page as the redirect's Data entry.
                    BaseModel nextExtensionMsg = InitExtensionHelper.ConstructInitExtensionMessage(MessageRouter, null, false, null);
                    response.MessageHeader.Message.Add(ERedirectToPage.Page.ToString(), EPage.HomePage);
                    response.MessageHeader.Message.Add(ERedirectToPage.Data.ToString(), nextExtensionMsg.MessageHeader.Message);
                    response.MessageHeader.MessageID = "UIHomePage";
                    response.MessageHeader.Command = "Redirect";
                    MessageRouter.SendMessageToExternalClient(response);
                }
            }
            catch (Exception e)
            {
                // Only logged: no error response is sent, unlike the fix handler.
                logger.Error($"Internal error occurred while processing {message.MessageHeader.MessageID} -> {message.MessageHeader.Command} message : {e.Message}");
            }
        }

        /// <summary>
        /// Keeps only the groups whose Name appears in the IoT plugin's selection. For example,
        /// groups [A, B, C] with a selection [B, D] reply with [B]. If there are no groups, no
        /// selection, or no match, the reply carries an empty group list and the IoT plugin is told
        /// that no PUP is available. Either way, FixesAvailable is added.
        /// </summary>
        private BaseModel GetPupGroupsFromIot(BaseModel response, List<PupGroup>? pupGroups)
        {
            // Resolved before the checks but used only in the fallback path. The null-forgiving
            // call there throws if the plugin is missing.
            IIotPlugin? iotPlugin = (PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IIotPlugin)) as IIotPlugin);
            if (pupGroups != null && pupGroups.Count > 0)
            {
                var selectedpups = GetPupDetailsFromIot();
                if ((selectedpups != null && selectedpups.Count > 0) && pupGroups.FindAll(x => selectedpups.Contains(x.Name)).Count > 0)
                {
                    pupGroups = pupGroups.FindAll(x => selectedpups.Contains(x.Name));
                    PupFixAvailable pupFixAvailable = new()
                    {
                        Group = pupGroups
                    };
                    response.MessageHeader.Message.Add("FixesAvailable", pupFixAvailable);
                    return response;
                }
            }
            pupGroups?.Clear();
            pupGroups = new List<PupGroup>();
            var pupFix = new PupFixAvailable()
            {
                Group = new List<PupGroup>()
            };
            response.MessageHeader.Message.Add("FixesAvailable", pupFix);
            // Not awaited, so the response is returned without waiting for the IoT error report to
            // finish.
            iotPlugin!.SendErrorResponseforUnavailablePupAsync();
            return response;
        }
        /// <summary>
        /// Blocks until the IoT plugin returns its selected group names, and returns null or an
        /// empty list when nothing is selected.
        /// </summary>
        private List<string>? GetPupDetailsFromIot()
        {
            var iotPlugin = (PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IIotPlugin)) as IIotPlugin)!;
            return iotPlugin.GetParmsDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
        }
    }
}
