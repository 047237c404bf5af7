using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.DriverUpdate;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Torritix.DordeTor.Client.Plugin.UICore.History
{
    /// <summary>
    /// Class to get the HistoryDetails
    /// </summary>
    public interface IHistoryDetailsHelper
    {
        /// <summary>
        /// To get the cleaning junk files history details.
        /// </summary>
        /// <param name="startDate">startDate</param>
        /// <param name="endDate">endDate</param>
        /// <returns>List of scan results</returns>
        List<ScanResult> GetCleanFilesHistory(DateTime startDate, DateTime endDate);

        /// <summary>
        /// To get the optimize network history details.
        /// </summary>
        /// <param name="startDate">startDate</param>
        /// <param name="endDate">endDate</param>
        /// <returns>List of scan results</returns>
        List<ScanResult> GetOptimizeNetworkHistory(DateTime startDate, DateTime endDate);

        /// <summary>
        /// To get the tune performance history details.
        /// </summary>
        /// <param name="startDate">startDate</param>
        /// <param name="endDate">endDate</param>
        /// <returns>List of scan results</returns>
        List<ScanResult> GetTunePerformanceHistory(DateTime startDate, DateTime endDate);

        /// <summary>
        /// To get the anti virus scan history details.
        /// </summary>
        /// <param name="startDate">startDate</param>
        /// <param name="endDate">endDate</param>
        /// <returns>List of scan results</returns>
        List<ScanResult> GetAntiVirusScanHistory(DateTime startDate, DateTime endDate);

        /// <summary>
        /// Method to fetch the DND scan details.
        /// </summary>
        /// <param name="startDate">startDate</param>
        /// <param name="endDate">endDate</param>
        /// <returns>List of DND scan results</returns>
        List<DnDHistory> GetDNDScanDetails(DateTime startDate, DateTime endDate);

        /// <summary>
        /// Method to fetch the DND installation result.
        /// </summary>
        /// <param name="startDate">startDate</param>
        /// <param name="endDate">endDate</param>
        /// <returns>List of DND installation results</returns>
        List<DnDHistory> GetDNDInstallationDetails(DateTime startDate, DateTime endDate);

        /// <summary>
        /// Method to fetch the BSoD details
        /// </summary>
        /// <param name="startDate">startDate</param>
        /// <param name="endDate">endDate</param>
        /// <returns>List of BSoD results</returns>
        List<BsodAlertDetails> GetBSoDDetailsHistory(DateTime startDate, DateTime endDate);

        /// <summary>
        /// Method to fetch the hardware test details
        /// </summary>
        /// <param name="startDate">startDate</param>
        /// <param name="endDate">endDate</param>
        /// <returns>List of hardware details</returns>
        List<HardwareTestHistory> GetHardwareTestHistoryDetails(DateTime startDate, DateTime endDate);

        /// <summary>
        /// Method to fetch the SR details
        /// </summary>
        /// <param name="startDate">startDate</param>
        /// <param name="endDate">endDate</param>
        /// <returns></returns>
        List<CaseDetails> GetCaseDetailsHistory(DateTime startDate, DateTime endDate);

        /// <summary>
        /// Method to fetch the Add-On notification detials
        /// </summary>
        /// <param name="startDate">startDate</param>
        /// <param name="endDate">endDate</param>
        /// <returns></returns>
        List<TakeOverNotifications> GetAddOnNotificationDetails(DateTime startDate, DateTime endDate);
        /// <summary>
        /// To get the Data Migration history details.
        /// </summary>
        /// <param name="startDate">startDate</param>
        /// <param name="endDate">endDate</param>
        /// <returns>List of scan results</returns>
        List<MigrationResult> GetDataMigrationHistory(DateTime startDate, DateTime endDate);

        /// <summary>
        /// Method to fetch the drivers details.
        /// </summary>
        /// <param name="driversDetails">driversDetails</param>
        /// <returns>List of drivers</returns>
        List<DriverScanDetails> CommercialDriverList(List<DriverScanDetails> driversDetails);

        /// <summary>
        /// Get the last clean files details
        /// </summary>
        /// <returns>List of scan results</returns>
        List<ScanResult> GetLastCleanFilesDetails();

        /// <summary>
        /// Get the last tune performance details
        /// </summary>
        /// <returns>List of scan results</returns>
        List<ScanResult> GetLastTunePerformanceDetails();

        /// <summary>
        /// Get the last anti virus scan details.
        /// </summary>
        /// <returns>List of scan results</returns>
        List<ScanResult> GetLastAntiVirusScanDetails();
    }
}
