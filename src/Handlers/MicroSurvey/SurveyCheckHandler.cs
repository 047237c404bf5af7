/*
 * Answers a survey-check request from the external client with a ShowSurvey flag saying whether
 * the micro survey should be displayed. Invoke builds a response tied to the incoming message,
 * asks PreCheckMicroSurveyOnCLose for the flag, adds it and sends the response through the message
 * router. That check reads an app setting and shared UIConstants state, and when the answer is
 * true it stores the current time as the survey timestamp. Any exception is logged and answered
 * with an error acknowledgement instead of the response.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.MicroSurvey
{
    /// <summary>
    /// To check Survey
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class SurveyCheckHandler : BaseHandler
    {
        /// <summary>
        /// Logger object
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(SurveyCheckHandler));

        /// <summary>
        /// UICore Processor Object
        /// </summary>
        private readonly IUICoreProcessor UICoreProcessor;

        /// <summary>
        /// Resolves the central data store plugin each time the survey check runs.
        /// </summary>
        private readonly IPluginResolver PluginResolver;

        /// <summary>
        /// Initializes a new instance of the <see cref="SurveyCheckHandler"/> class. 
        /// </summary>
        /// <param name="messageRouterManager"></param>
        /// <param name="uiCoreProcessor"></param>
        public SurveyCheckHandler(IMessageRouterManager messageRouterManager, IUICoreProcessor uiCoreProcessor, IPluginResolver pluginResolver) : base(messageRouterManager)
        {
            UICoreProcessor = uiCoreProcessor;
            PluginResolver = pluginResolver;
        }

        /// <summary>
        /// Handler function for SurveyCheckHandler
        /// </summary>
        /// <param name="message"></param>
        public override void Invoke(BaseModel message)
        {
            try
            {
                // Built first, so a failure in forming the response skips the check and its
                // timestamp write.
                var surveyCheckResponse = CreateResponseForSurveyCheck(message);

                var showMicroSurvey = PreCheckMicroSurveyOnCLose();

                surveyCheckResponse.MessageHeader.Message.Add("ShowSurvey", showMicroSurvey);
                MessageRouter.SendMessageToExternalClient(surveyCheckResponse);

                Logger.Info("Survey details shown to user" + showMicroSurvey.ToString());
            }
            catch (Exception ex)
            {
                // The client still gets an acknowledgement on error, but without a ShowSurvey
                // value.
                Logger.Error("Error while checking survey details" + ex.Message);
                SendAckMessageOnErrorToExternalClient(message);
            }
        }

        private bool PreCheckMicroSurveyOnCLose()
        {
            // The flag is true only when all five conditions hold: the IsCustomerClicked setting
            // parses as true, micro survey is enabled, some user activity is recorded, migration
            // feedback is not done, and the scan source is neither Chatbot nor EULA. The && chain
            // stops at the first false condition, so the later checks are skipped.
            var centralDataStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            //Check for all possibilities
            var showMicroSurvey = (centralDataStore.GetAppSettingsValueAsync(EAppSetting.IsCustomerClicked).ConfigureAwait(false).GetAwaiter().GetResult()).GetBoolValueFromString(false) && UICoreProcessor.IsMicroSurveyEnabled() && UIConstants.AnyUserActivityDone && !UIConstants.MigrationFeedbackDone && !IsTriggeredFromChatBotOrDtc();

            // Stores the current time, converted by ToUnixTimeStamp, as a string in the
            // MicroSurveyTimeStamp setting before the response is sent.
            if (showMicroSurvey)
            {
                centralDataStore.SaveAppSettingValueAsync(EAppSetting.MicroSurveyTimeStamp, DateTime.Now.ToUnixTimeStamp().ToString()).ConfigureAwait(false).GetAwaiter().GetResult();
            }

            Logger.Info("MicroSurvey shown to the user " + showMicroSurvey.ToString());

            return showMicroSurvey;
        }

        private static bool IsTriggeredFromChatBotOrDtc()
        {
            var isChatbotOrEulaSource = false;
            // For example, a scan started from Chatbot or EULA returns true, which suppresses the
            // survey; any other source, including None, returns false.
            if (UIConstants.SourceOfScan.Equals(EScanSource.Chatbot) || UIConstants.SourceOfScan.Equals(EScanSource.EULA))
            {
                isChatbotOrEulaSource = true;
            }
            return isChatbotOrEulaSource;
        }

        /// <summary>
		/// To construct response for Feedback Progress Check 
		/// </summary>
		/// <returns>Response node with Progress status attached as message </returns>
		private static BaseModel CreateResponseForSurveyCheck(BaseModel message)
        {
            var commandMapping = new CommandMapping
            {
                MessageID = UIAgentCommandMapping.SurveyCheckHandler.MessageID,
                Command = UIAgentCommandMapping.SurveyCheckHandler.Command
            };

            // Passes the request's MessageID and Command along with this handler's own mapping, so
            // the response is formed against the originating message.
            return UiPluginHelper.FormBaseModelReponseToUI(commandMapping, message.MessageHeader.MessageID, message.MessageHeader.Command);
        }
    }
}
