// Stand-in for the framework's driver processor contract (DriverProcessor): checks and starts driver scans and installs.
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.DriverUpdate;
using Torritix.DordeTor.Client.DriverProcessor.Model;

namespace Torritix.DordeTor.Client.DriverProcessor
{
    public interface IDriverProcessor
    {
        /// <summary>The drivers the UI last asked to install, until that install ends.</summary>
        List<DriverFile> DriverInstallList { get; set; }

        /// <summary>True when no operation holds the service.</summary>
        bool PrecheckForScan(ICentralDataStore centralDataStore, IAgent agent, EServiceType serviceType);

        /// <summary>True when no driver operation of the category is running.</summary>
        bool CanProcessRequest(ICentralDataStore centralDataStore, EDriverOperationCategory category);

        EDriverUpdateErrorCode TriggerScan(RequestDetails requestDetails, ICentralDataStore centralDataStore, IDriverManager driverManager, bool isSilent);

        EDriverUpdateErrorCode DownloadInstall(DriverInstallRequestParams requestParams, ICentralDataStore centralDataStore, IDriverManager driverManager, bool isSilent = true);

        /// <summary>The drivers found by the last scan.</summary>
        List<DriverScanDetails> GetDriverDetailsList(ICentralDataStore centralDataStore);

        /// <summary>A not-yet-started progress entry per driver.</summary>
        List<FileProgress> GetFileProgresses(List<DriverScanDetails> drivers);
    }
}
