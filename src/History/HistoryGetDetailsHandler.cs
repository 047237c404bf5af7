/*
 * Answers a UI request for history details within a date range. Invoke parses StartDate and
 * EndDate from the request header, and AddHistoryDetails gathers entries from every history source
 * of the injected helper into one list of objects. That list is sent to the external client under
 * the "Details" key of a response built by CreateResponseForHistoryDetails. Any failure along the
 * way, including a missing or malformed date, ends in an error acknowledgement instead of a
 * response.
 */
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.DomainModel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using static Torritix.DordeTor.Client.Plugin.UICore.Handlers.History.DriveDetails;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.History
{
    /// <summary>
    /// Windows-only handler that answers history detail requests and has no state of its own beyond
    /// the helper.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class HistoryGetDetailsHandler : BaseHandler
    {
        private readonly ILogger Logger = LogManager.GetLogger(typeof(HistoryGetDetailsHandler));
        private readonly IHistoryDetailsHelper _historyDetails;
        /// <summary>
        /// HistoryGetDetailsHandler parameterized constructor
        /// </summary>
        /// <param name="historyDetails"></param>
        /// <param name="messageRouterManager"></param>
        public HistoryGetDetailsHandler(IHistoryDetailsHelper historyDetails, IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {
            this._historyDetails = historyDetails;
        }
        public override void Invoke(BaseModel message)
        {
            try
            {
                // The response is built before the dates are parsed, so a bad date still discards
                // it and falls through to the error acknowledgement.
                var response = CreateResponseForHistoryDetails(message);
                Logger.Info("Started processing History Details request");
                // A missing key becomes an empty string, which ParseExact rejects with a
                // FormatException. The text must match month/day/four-digit-year, an unpadded
                // hour, two-digit minutes and seconds, and AM or PM.
                DateTime startDate = DateTime.ParseExact(message.MessageHeader.Message.TryGetValue("StartDate", out object sdate) ? Convert.ToString(sdate) : string.Empty, "MM/dd/yyyy h:mm:ss tt", CultureInfo.InvariantCulture);
                DateTime endDate = DateTime.ParseExact(message.MessageHeader.Message.TryGetValue("EndDate", out object edate) ? Convert.ToString(edate) : string.Empty, "MM/dd/yyyy h:mm:ss tt", CultureInfo.InvariantCulture);
                // The list is copied with ToList before it goes into the message dictionary.
                response.MessageHeader.Message.Add("Details", AddHistoryDetails(startDate, endDate).ToList());
                this.MessageRouter.SendMessageToExternalClient(response);
                Logger.Info($"Response sent to UI for MessageID-{message.MessageHeader.MessageID} and Command-{message.MessageHeader.Command}");
            }
            catch (Exception ex)
            {
                // Every exception in the handler, including parse and conversion failures, is
                // logged here and answered with an error acknowledgement.
                Logger.Error("Exception occured at GetWarrantyInformation:  " + ex.Message);

                base.SendAckMessageOnErrorToExternalClient(message);
            }
        }
        /// <summary>
        /// AddHistoryDetails
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        private List<object> AddHistoryDetails(DateTime startDate, DateTime endDate)
        {
            // Entries are appended category by category, so the order in the list follows the
            // order of these calls.
            List<object> list = new();
            // A source that returns null contributes nothing instead of throwing in AddRange.
            list.AddRange(_historyDetails.GetCleanFilesHistory(startDate, endDate) ?? new List<ScanResult>());
            list.AddRange(_historyDetails.GetTunePerformanceHistory(startDate, endDate) ?? new List<ScanResult>());
            list.AddRange(_historyDetails.GetOptimizeNetworkHistory(startDate, endDate) ?? new List<ScanResult>());
            list.AddRange(_historyDetails.GetAntiVirusScanHistory(startDate, endDate) ?? new List<ScanResult>());
            list.AddRange(_historyDetails.GetDNDScanDetails(startDate, endDate) ?? new List<DnDHistory>());
            list.AddRange(_historyDetails.GetDNDInstallationDetails(startDate, endDate) ?? new List<DnDHistory>());
            list.AddRange(_historyDetails.GetBSoDDetailsHistory(startDate, endDate) ?? new List<BsodAlertDetails>());
            list.AddRange(_historyDetails.GetHardwareTestHistoryDetails(startDate, endDate) ?? new List<HardwareTestHistory>());
            list.AddRange(_historyDetails.GetCaseDetailsHistory(startDate, endDate) ?? new List<CaseDetails>());
            list.AddRange(_historyDetails.GetAddOnNotificationDetails(startDate, endDate) ?? new List<TakeOverNotifications>());
            list.AddRange(GetMigrationDetailsHistory(startDate, endDate));
            // Null elements inside any source's list are dropped, so the UI never receives null
            // entries.
            list.RemoveAll(item => (item == null));
            return list;
        }
        /// <summary>
        /// CreateResponseForHistoryDetails
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private static BaseModel CreateResponseForHistoryDetails(BaseModel message)
        {
            // The reply takes its MessageID and Command from the ViewHisoryHandler mapping, and
            // the request's own MessageID and Command are passed along with them.
            return UiPluginHelper.FormBaseModelReponseToUI(new CommandMapping
            {
                MessageID = UIAgentCommandMapping.ViewHisoryHandler.MessageID,
                Command = UIAgentCommandMapping.ViewHisoryHandler.Command,
            }, message.MessageHeader.MessageID, message.MessageHeader.Command);
        }
        private List<MigrationResult> GetMigrationDetailsHistory(DateTime startDate, DateTime endDate)
        {
            // A null result is replaced by an empty list, so the null test below never finds null.
            List<MigrationResult> list = _historyDetails.GetDataMigrationHistory(startDate, endDate) ?? new List<MigrationResult>();
            // Each DataTransferred value is read as a byte count through Convert.ToInt64, which
            // throws on non-numeric text. It is then rewritten as SizeSuffix's Size followed by
            // its Suffix.
            list?.ToList().ForEach(s =>
            {
                var value = DriveInformation.SizeSuffix(Convert.ToInt64(s.DataTransferred), 2);
                s.DataTransferred = value.Size + value.Suffix;
            });
            // An empty list is returned at once, skipping the second conversion.
            if (list == null || list?.Count == 0)
            {
                return list;
            }
            // AlreadyExistingDataInBytes goes through the same conversion into a size-and-suffix
            // string.
            list.ToList().ForEach(s =>
            {
                var value = DriveInformation.SizeSuffix(Convert.ToInt64(s.AlreadyExistingDataInBytes), 2);
                s.AlreadyExistingDataInBytes = value.Size + value.Suffix;
            });
            return list;
        }
    }
}
