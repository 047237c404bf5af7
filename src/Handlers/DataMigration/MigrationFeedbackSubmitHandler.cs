/*
 * Saves a user's star rating and free-text feedback for a data migration into the newest survey
 * JSON file. Invoke sends an acknowledgement if one is required, then reads StarRating and
 * Description from the message's dictionary payload, using "NA" and an empty string when a key is
 * missing. It then sets the global UIConstants.MigrationFeedbackDone flag and calls WritetoJson.
 * WritetoJson finds the Survey folder under the install's ProgramData directory and takes the file
 * with the latest creation time. It deserializes that file as a ViewSummaryInfoDetails, fills in
 * Rating and Feedback, and writes it back. Any failure is logged and answered with the
 * data-migration error message built by UiPluginHelper.
 */
using MigrationReportSummary = Torritix.DordeTor.Client.DomainModel.MigrationReportSummary;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Text.Json;
using System.Text.RegularExpressions;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using static Torritix.DordeTor.Client.DomainModel.BaseModel;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.DataMigration
{
    [SupportedOSPlatform("windows")]
    public partial class MigrationFeedbackSubmitHandler : BaseHandler
    {

        #region Private Members
        private readonly IPluginResolver PluginResolver;
        private readonly ILogger Logger = LogManager.GetLogger(
            typeof(MigrationFeedbackSubmitHandler));


       #endregion
        public MigrationFeedbackSubmitHandler(IMessageRouterManager messageRouterManager, IPluginResolver pluginResolver) : base(messageRouterManager)
        {
            this.PluginResolver = pluginResolver;
        }

        public override void Invoke(BaseModel message)
        {
            try
            {
                this.Logger.Info($"Data Migration: Feedback Message request received from source: {message.MetaData.Source}");
                if (message.MetaData.AckRequired)
                {
                    SendAckMessageToExternalClient(message);
                    this.Logger.Info($"Acknowledge send for Message: {message.MessageHeader.MessageID} and Command: {message.MessageHeader.Command}");
                }

                // The payload is treated as a string-keyed dictionary. A value that is present is
                // turned into text with ToString, so a null value throws and ends in the catch
                // block.
                string rating = ((IDictionary<string, object>)message.MessageHeader.Message).ContainsKey(EMigrationFeedback.StarRating.ToString()) ? ((IDictionary<string, object>)message.MessageHeader.Message)[EMigrationFeedback.StarRating.ToString()].ToString() : "NA";
                string feedback = ((IDictionary<string, object>)message.MessageHeader.Message).ContainsKey(EMigrationFeedback.Description.ToString()) ? ((IDictionary<string, object>)message.MessageHeader.Message)[EMigrationFeedback.Description.ToString()].ToString() : string.Empty;

                if (rating != null || feedback != null)
                {
                    UIConstants.MigrationFeedbackDone = true;
                }
                WritetoJson(rating, feedback);
            }
            catch (Exception ex)
            {
                Logger.Error($"Error occurred while processing migration Feedback request : {ex.Message}");
                // Errors from reading the payload and from writing the file both end here. The UI
                // then gets the shared data-migration exception message instead of an error ack.
                BaseModel response = UiPluginHelper.HandleDataMigrationExceptionFormUI();
                MessageRouter.SendMessageToExternalClient(response);
            }
        }

        private void WritetoJson(string rating, string feedback)
        {
           // Waits synchronously on the async data-store call. ConfigureAwait(false) keeps the
           // continuation off the caller's context.
           var installDetails = (PluginResolver.GetInternalPlugin(UIPlugin.UIAgent,
                    typeof(ICentralDataStore)) as ICentralDataStore).GetInstallDetailsAsync().ConfigureAwait(false)
            .GetAwaiter().GetResult();

          var surveyFolder = Path.Combine(installDetails.ProgramDataDir, "logs", "Survey");
          // Tabs, line feeds and carriage returns are removed outright, not replaced with spaces,
          // so "good\nwork" becomes "goodwork".
          var singleLineFeedback = FeedbackRegex().Replace(feedback, string.Empty);
            // If the Survey folder does not exist, nothing is written and the feedback is dropped
            // without an error.
            if (Directory.Exists(surveyFolder))
            {
                DirectoryInfo dir = new DirectoryInfo(surveyFolder);
                // The newest file is chosen by creation time, not by name or last write time.
                var latestJsonFile = dir.GetFiles().OrderByDescending(p => p.CreationTime).FirstOrDefault();
                var contents = File.ReadAllText(latestJsonFile?.FullName);
                MigrationReportSummary.ViewSummaryInfoDetails viewsummaryinfoTojson = JsonSerializer.Deserialize<MigrationReportSummary.ViewSummaryInfoDetails>(contents);
                    viewsummaryinfoTojson.Rating = rating.ToString();
                    viewsummaryinfoTojson.Feedback = singleLineFeedback.ToString();
                    // The file is emptied first. JsonFileWriter then writes the updated object
                    // back to the same path, built from the folder and the file name.
                    File.WriteAllText(latestJsonFile.FullName, string.Empty);
                JsonFileWriter.WriteJsonFileData(Path.Combine(surveyFolder, latestJsonFile.Name), viewsummaryinfoTojson);
                   
            }
        }

        /// <summary>
        /// A source-generated regex that matches a single tab, LF or CR character.
        /// </summary>
        [GeneratedRegex("\\t|\\n|\\r")]
        private static partial Regex FeedbackRegex();

    }
}
