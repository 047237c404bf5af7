// Stand-in for the framework's driver processor (DriverProcessor): checks the app state, hands scans and installs to the driver manager and reads scan results from the data store.
using System.Globalization;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.DriverUpdate;
using Torritix.DordeTor.Client.DriverProcessor.Model;
using Torritix.DordeTor.Client.Logger;

namespace Torritix.DordeTor.Client.DriverProcessor
{
    public class DriverProcessor : IDriverProcessor
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(DriverProcessor));

        private static readonly Dictionary<EDriverOperationCategory, EOperationType[]> CategoryOperations = new Dictionary<EDriverOperationCategory, EOperationType[]>
        {
            [EDriverOperationCategory.Scan] = new[] { EOperationType.DriverScan, EOperationType.DriverInstall, EOperationType.DriverDownload },
            [EDriverOperationCategory.DriverInstall] = new[] { EOperationType.DriverScan, EOperationType.DriverInstall, EOperationType.DriverDownload },
        };

        public List<DriverFile> DriverInstallList { get; set; } = new List<DriverFile>();

        public bool PrecheckForScan(ICentralDataStore centralDataStore, IAgent agent, EServiceType serviceType)
        {
            bool ready = !centralDataStore.GetCurrentAppStateAsync().GetAwaiter().GetResult().Any(state => state.IsServiceBusy);
            Logger.Info($"Driver request precheck for {serviceType}: ready = {ready}");
            return ready;
        }

        public bool CanProcessRequest(ICentralDataStore centralDataStore, EDriverOperationCategory category)
        {
            var conflicting = CategoryOperations[category];
            return !centralDataStore.GetCurrentAppStateAsync().GetAwaiter().GetResult().Any(state => conflicting.Contains(state.OperationType));
        }

        public EDriverUpdateErrorCode TriggerScan(RequestDetails requestDetails, ICentralDataStore centralDataStore, IDriverManager driverManager, bool isSilent)
        {
            Logger.Info($"Driver scan {requestDetails.RequestId} handed to the driver manager (silent: {isSilent}).");
            driverManager.ScanAsync(requestDetails, isSilent);
            return default; // no error: progress follows through the driver manager's events
        }

        public EDriverUpdateErrorCode DownloadInstall(DriverInstallRequestParams requestParams, ICentralDataStore centralDataStore, IDriverManager driverManager, bool isSilent = true)
        {
            Logger.Info($"Driver install {requestParams.RequestDetails?.RequestId} handed to the driver manager (silent: {isSilent}).");
            // The install list is emptied as the install ends: once the driver manager reports every driver of this
            // request done (before its final message).
            EventHandler<MessageResponse> onProgress = null;
            onProgress = (sender, response) =>
            {
                var drivers = (response?.ResponseData as DriverUpdateProgressResponse)?.DriverInstallInfo?.AllDriversProgress;
                if (response.RequestDetails?.FirstOrDefault()?.RequestId == requestParams.RequestDetails?.RequestId && drivers?.All(d => d.PercentCompleted == 100) == true)
                {
                    driverManager.DriverProgressChangedEvent -= onProgress;
                    DriverInstallList = new List<DriverFile>();
                }
            };
            driverManager.DriverProgressChangedEvent += onProgress;
            driverManager.DownloadInstallAsync(requestParams.RequestDetails, requestParams.DriverInstallData, isSilent);
            return default; // no error: progress follows through the driver manager's events
        }

        public List<DriverScanDetails> GetDriverDetailsList(ICentralDataStore centralDataStore)
        {
            return centralDataStore.GetLastScanDriverDetailsAsync().GetAwaiter().GetResult() ?? new List<DriverScanDetails>();
        }

        public List<FileProgress> GetFileProgresses(List<DriverScanDetails> drivers)
        {
            // Sizes are stored in bytes and shown in MB, e.g. 5,242,880 gives 5.
            return drivers.Select(driver => new FileProgress
            {
                DriverId = driver.DriverId,
                DriverTitle = driver.DriverTitle,
                FileName = driver.FileName,
                FileUniqueId = driver.FileUniqueId,
                DownloadedMB = "0",
                TotalFileSize = Convert.ToSingle(Math.Round(Convert.ToDouble(driver.DriverSize, CultureInfo.InvariantCulture) / 1024 / 1024, 2)),
            }).ToList();
        }
    }
}
