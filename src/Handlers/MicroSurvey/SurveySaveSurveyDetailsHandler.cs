using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using System.Globalization;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.MicroSurvey
{
    /// <summary>
    /// To Save Survey Details
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class SurveySaveSurveyDetailsHandler : BaseHandler
    {
        private readonly IPluginResolver _pluginResolver;
        private readonly ILogger Logger = LogManager.GetLogger(typeof(SurveySaveSurveyDetailsHandler));

        /// <summary>
        /// Initializes a new instance of the <see cref="SurveySaveSurveyDetailsHandler"/> class.
        /// </summary>
        /// <param name="messageRouterManager"></param>
        public SurveySaveSurveyDetailsHandler(IMessageRouterManager messageRouterManager, IPluginResolver pluginResolver) : base(messageRouterManager)
        {
            _pluginResolver = pluginResolver;
        }

        public override void Invoke(BaseModel message)
        {
            try
            {
                var centralDataStore = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;

                // All three keys must be present; a missing key or a null value throws and goes to
                // the catch, where no ack is sent.
                var sessionId = message.MessageHeader.Message[nameof(EMicroSurveyDataJson.SessionId)].ToString();
                var rating = message.MessageHeader.Message[nameof(EMicroSurveyDataJson.Rating)].ToString();
                var feedback = message.MessageHeader.Message[nameof(EMicroSurveyDataJson.Feedback)].ToString();

                // Setting as false before update to avoid single update for non-customer clicked user operations
                centralDataStore.SaveAppSettingValueAsync(EAppSetting.IsCustomerClicked, "false").ConfigureAwait(false).GetAwaiter().GetResult();

                // An empty rating means the survey was dismissed: IsCustomerClicked stays false
                // and no JSON file is written, but click feedback is still uploaded.
                if (!string.IsNullOrEmpty(rating))
                {
                    //saving customer clicked value as true
                    centralDataStore.SaveAppSettingValueAsync(EAppSetting.IsCustomerClicked, "true").ConfigureAwait(false).GetAwaiter().GetResult();

                    // Save microsurvey details to json file.
                    WriteMicroSurveyDetailstoJson(rating, feedback, sessionId, centralDataStore);

                    //Updating MicroSurveyTimeStamp
                    centralDataStore.SaveAppSettingValueAsync(EAppSetting.MicroSurveyTimeStamp, DateTime.Now.ToUnixTimeStamp().ToString()).ConfigureAwait(false).GetAwaiter().GetResult();
                }
                var fileUpload = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IFileUpload)) as IFileUpload;
                // The upload runs on both paths, and the ack is only sent once it finishes without
                // throwing.
                fileUpload.UploadClickFeedAsync(EUploadType.ClickFeed).ConfigureAwait(false).GetAwaiter().GetResult();
                SendAckMessageToExternalClient(message);
            }
            catch (Exception ex)
            {
                Logger.Error("Error while saving survey details" + ex.Message);
            }
        }

        /// <summary>
        /// To write MicroSurvey details into JSON file.
        /// </summary>
        /// <param name="rating">The rating provided by the user for microsurvey.</param>
        /// <param name="feedback">The feedback provided by the user in microsurvey.</param>
        /// <param name="sessionId">The session ID of the application.</param>
        /// <param name="centralDataStore">The central datastore containing system and application information.</param>
        private void WriteMicroSurveyDetailstoJson(string rating, string feedback, string sessionId, ICentralDataStore centralDataStore)
        {
            try
            {
                Logger.Debug("Writting details to JSON");
                var deviceDetails = centralDataStore.GetDeviceDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();

                var microSurveyDetails = new MicroSurveyDetails
                {
                    Version = "1.0",
                    SessionId = sessionId,
                    ServiceTag = deviceDetails.ServiceTag,
                    Rating = rating,
                    Feedback = feedback,
                    Date_UTC = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
                    SurveyType = "SAActivity",
                    SurveySource = "MicroSurvey",
                };

                var jsonData = new Dictionary<string, string>()
                    {
                        { EMicroSurveyDataJson.Version.ToString(), microSurveyDetails.Version },
                        { EMicroSurveyDataJson.SessionId.ToString(), microSurveyDetails.SessionId },
                        { EMicroSurveyDataJson.ServiceTag.ToString(), microSurveyDetails.ServiceTag },
                        { EMicroSurveyDataJson.Rating.ToString(), microSurveyDetails.Rating },
                        { EMicroSurveyDataJson.Feedback.ToString(), microSurveyDetails.Feedback },
                        { EMicroSurveyDataJson.Date_UTC.ToString(), microSurveyDetails.Date_UTC },
                        { EMicroSurveyDataJson.SurveyType.ToString(), microSurveyDetails.SurveyType },
                        { EMicroSurveyDataJson.SurveySource.ToString(), microSurveyDetails.SurveySource },
                    };

                // A microsecond timestamp makes each name unique per device, e.g.
                // Survey_ABC1234_2024-01-02-03-04-05-123456.json.
                var jsonFileName = "Survey_" + microSurveyDetails.ServiceTag + "_" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-ffffff", CultureInfo.InvariantCulture) + ".json";

                // Read ProgramData directory from installdetails
                var installDetails = centralDataStore.GetInstallDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                string programDataDir = installDetails.ProgramDataDir;

                // Build the directory path for JSON files
                string jsonDirectory = Path.Combine(programDataDir, "logs", "Survey");
                // Ensure that the directory exists before writing the file
                if (!Directory.Exists(jsonDirectory))
                {
                    // CreateDirectory also creates any missing parent folders under the
                    // ProgramData directory.
                    Directory.CreateDirectory(jsonDirectory);
                }

                // Create Json file and write the data in the path
                JsonFileWriter.WriteJsonFileData(Path.Combine(jsonDirectory, jsonFileName), jsonData);
                
            }
            catch (Exception e)
            {
                // Write failures are only logged, so the caller still updates the timestamp and
                // uploads feedback.
                Logger.Error($"Exception occurred in the method {nameof(WriteMicroSurveyDetailstoJson)}: {e.Message}");
            }
        }
    }
}
