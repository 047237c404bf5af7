/*
 * Handles the UI's continue-compatibility command. After an optional acknowledgement, it reads the
 * error category the UI sent and fetches the current compatibility status from the data migration
 * plugin. It marks the matching error entry as Processed, and if any entry still shows Failure, it
 * sends the whole error list back to the UI as a status details message. The plugin call is waited
 * on synchronously. The Processed mark is applied to the fetched object, and that same object is
 * what gets sent.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.DataMigration;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers
{
    [SupportedOSPlatform("windows")]
    public class CompatibilityUIContinueCompatibilityHandler : BaseHandler
    {
        private readonly ILogger Logger = LogManager.GetLogger(typeof(CompatibilityUIContinueCompatibilityHandler));
        private readonly IPluginResolver PluginResolver;

        public CompatibilityUIContinueCompatibilityHandler(IMessageRouterManager messageRouterManager, IPluginResolver pluginResolver) : base(messageRouterManager)
        {
            PluginResolver = pluginResolver;
        }

        /// <summary>
        /// Invoke the ContinueCompatibility Handler
        /// </summary>
        /// <param name="message"></param>
        public override void Invoke(BaseModel message)
        {
            try
            {
                Logger.Info($"ContinueCompatibility: {message.MessageHeader.MessageID} {message.MessageHeader.Command}");
                
                //Send the Acknowledge as latest response needs data that update backend db details
                if (message.MetaData.AckRequired)
                {
                    base.SendAckMessageToExternalClient(message);
                    Logger.Info($"Acknowledge send for Message: {message.MessageHeader.MessageID} and Command: {message.MessageHeader.Command}");
                }
                // The indexer throws if the message has no error category entry, and ToString
                // throws if its value is null. Both cases go to the catch and produce the
                // exception response.
                string errorCategory = message.MessageHeader.Message[EErrorDetails.ErrorCategory.ToString()].ToString();
                CompatibilityStatusDetails compatibilityStatusDetails = FetchCompatibilityStatusDetails();
                UpdateProcessedMessages(errorCategory, compatibilityStatusDetails);
                if (compatibilityStatusDetails.CompatibilityErrorList != null && compatibilityStatusDetails.CompatibilityErrorList.Count > 0)
                {
                    // A reply is sent only if some entry still shows Failure after marking. For
                    // example, a list whose only Failure entry matches the UI's category becomes
                    // Processed, and nothing is sent.
                    if (compatibilityStatusDetails.CompatibilityErrorList.Where(k => k.DisplayStatus == ECdmDisplayStatus.Failure).ToList().Count > 0)
                    {
                        ConstructResponseAndSend(compatibilityStatusDetails);
                    }
                }
                    
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while sending Continue Compatibilty message to UI :" + ex.Message);
                BaseModel handleExceptionResponse = UiPluginHelper.HandleDataMigrationExceptionFormUI();
                base.MessageRouter.SendMessageToExternalClient(handleExceptionResponse);
            }
        }

        private CompatibilityStatusDetails FetchCompatibilityStatusDetails()
        {
            IDataMigration dataMigrationService = PluginResolver.GetExternalPlugin(UIPlugin.UIAgent, typeof(IDataMigration), EServiceType.DataMigration) as IDataMigration;
            // This blocks the calling thread until the plugin task finishes; GetResult rethrows
            // the task's original exception into Invoke's catch.
            return dataMigrationService.FetchCompatibilityStatusDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
        }

        private void ConstructResponseAndSend(CompatibilityStatusDetails compatibilityStatusDetails)
        {
            List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
            if (compatibilityStatusDetails.CompatibilityErrorList != null && compatibilityStatusDetails.CompatibilityErrorList.Count > 0)
            {
                // The list starts empty. If the error list were empty, Find below would return a
                // default pair whose Value is null, and null would be added to the message.
                parameters = FetchCompatibilityErrorList(compatibilityStatusDetails, parameters);
            }               
            BaseModel response = UiPluginHelper.FormBaseModelReponseToUI(new CommandMapping() { MessageID = UIAgentCommandMapping.CompatibilityUIStatusDetails.MessageID, Command = UIAgentCommandMapping.CompatibilityUIStatusDetails.Command });
            response.MessageHeader.Message.Add("CompatibilityErrorList", parameters.Find(x => x.Key == "CompatibilityErrorList").Value);
            base.MessageRouter.SendMessageToExternalClient(response);
            Logger.Info("Sucessfully sent Compatibility Status details to UI");
        }

        /// <summary>
        /// Fetch the CompatibilityErrorList
        /// </summary>
        /// <param name="_compatibilityStatusDetails"></param>
        /// <param name="_parameterList"></param>
        /// <returns></returns>        
        private List<KeyValuePair<string, object>> FetchCompatibilityErrorList(CompatibilityStatusDetails _compatibilityStatusDetails, List<KeyValuePair<string, object>> _parameterList)
        {
            var compatibilityErrors = _compatibilityStatusDetails.CompatibilityErrorList;
            // ToDictionary throws on a duplicate or null ErrorCategory, and that exception reaches
            // Invoke's catch.
            Dictionary<string, CompatibilityErrorList> errorList = compatibilityErrors.ToDictionary(x => x.ErrorCategory);

            if (errorList != null)
            {
                // Only an entry whose category equals the name EErrorDetails.ErrorCategory is
                // marked here, which is separate from the UI-supplied category marked in Invoke.
                if (errorList.ContainsKey(EErrorDetails.ErrorCategory.ToString()))
                {
                    string errorCategory = errorList[EErrorDetails.ErrorCategory.ToString()].ErrorCategory;
                    UpdateProcessedMessages(errorCategory, _compatibilityStatusDetails);
                }
            }
            // The whole list is sent, including entries already marked Processed.
            _parameterList.Add(new KeyValuePair<string, object>("CompatibilityErrorList", compatibilityErrors));
            return _parameterList;
        }

        private void UpdateProcessedMessages(string errorCategory, CompatibilityStatusDetails compatibilityStatusDetails)
        {
            try
            {
                // An empty category leaves every entry unchanged. Find marks only the first entry
                // that matches, comparing with current-culture rules and ignoring case.
                if (errorCategory != string.Empty)
                {
                    CompatibilityErrorList compatibilityErrorList = compatibilityStatusDetails.CompatibilityErrorList.Find(i => i.ErrorCategory.Equals(errorCategory, StringComparison.CurrentCultureIgnoreCase));
                    if (compatibilityErrorList != null)
                    {
                        Logger.Debug("Changing the Compatibility Status Details Display Status as Processed");
                        compatibilityErrorList.DisplayStatus = ECdmDisplayStatus.Processed;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so Invoke goes on to the Failure check even if
                // marking failed.
                Logger.Error("Error occurred while updating processed message :" + ex.Message);
            }
        }

    }
}
