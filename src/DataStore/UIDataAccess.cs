/*
 * Reads and writes UI data in a local database file through one unit of work created in the
 * constructor: key/value app settings and an OS recovery settings record. Each method opens a
 * transaction, does its repository work and commits. On any exception it logs, rolls back and
 * returns a fallback value instead of throwing. OS recovery details are copied between the domain
 * model and the stored row with CopyTo, in both directions.
 */
using Torritix.DordeTor.Client.AutoObjectMapper;
using Torritix.DordeTor.Client.DataStore;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.Utilities;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.DataStore
{
    [SupportedOSPlatform("windows")]
    public class UIDataAccess : IUIDataAccess
    {
        private readonly ILogger Logger = LogManager.GetLogger(typeof(UIDataAccess));
        /// <summary>
        /// DataStore Database file path
        /// </summary>
        private readonly string dbFilePath = @"UIDataStore.db";
        /// <summary>
        /// The setter is public, so the instance can be replaced after construction, and every
        /// method works on whichever unit of work is current.
        /// </summary>
        public IUnitOfWork<UIDataAccess> UnitOfWork { get; set; }
        public UIDataAccess()
        {
            UnitOfWork = new UnitOfWork<UIDataAccess>(dbFilePath, false);
        }

        public string GetAppSettingValue(string appSetting)
        {
            AppSettings appSettingRow = null;
            string result = string.Empty;
            try
            {
                UnitOfWork.BeginTransaction();
                // If Read() returns null, the ?. operator yields null here and the method returns
                // the empty string. The key is matched with ==, so it is case-sensitive, unlike
                // the ignore-case match in SaveAppSettingValue.
                appSettingRow = UnitOfWork.Repository<AppSettings>().Read()?.FirstOrDefault(x => x.Key == appSetting);
                UnitOfWork.CommitTransaction();
                if (null != appSettingRow)
                {
                    result = appSettingRow.Value;
                }
            }
            catch (Exception ex)
            {
                // A failure returns the empty string, which is the same result as a missing key,
                // so callers cannot tell the two apart.
                Logger.Error("Exception occured in GetAppSettingValues: " + ex.Message);
                UnitOfWork.RollbackTransaction();
            }
            Logger.Debug($"AppSetting key: {appSetting}, Value: {result}");
            return result;
        }
        
       public bool SaveOsRecoverySettings(OsRecoveryDetails osRecoveryDetails)
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // The delete is committed in its own transaction before the null check. A null
                // argument still runs this delete and then returns true without creating anything.
                UnitOfWork.Repository<OsRecoverySettings>().Delete(null);
                UnitOfWork.CommitTransaction();
                if (null == osRecoveryDetails)
                {
                    return true;
                }
                OsRecoverySettings osRecoverySettings = new OsRecoverySettings();
                osRecoveryDetails.CopyTo(osRecoverySettings);
                UnitOfWork.BeginTransaction();
                // The insert is a second, separate transaction. If it fails, only this transaction
                // is rolled back and the delete above stays committed.
                UnitOfWork.Repository<OsRecoverySettings>().Create(osRecoverySettings);
                UnitOfWork.CommitTransaction();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error($"An exception occured While saving OsRecovery  details : {ex.Message}");
                UnitOfWork.RollbackTransaction();
            }
            // Reached only through the catch block; every successful path has already returned
            // true.
            return false;
        }
        public OsRecoveryDetails GetOsRecoverySettings()
        {
            OsRecoveryDetails osRecoveryDetails = null;
            try
            {
                UnitOfWork.BeginTransaction();
                // Only the first row returned by the read is used; any further rows are ignored.
                var storedSettings = UnitOfWork.Repository<OsRecoverySettings>().Read()?.FirstOrDefault();
                UnitOfWork.CommitTransaction();
                if (null != storedSettings)
                {
                    osRecoveryDetails = new OsRecoveryDetails();
                    storedSettings.CopyTo(osRecoveryDetails);
                    return osRecoveryDetails;
                }
            }
            catch (Exception ex)
            {
                // The result is null both when no row is stored and when the read fails.
                osRecoveryDetails = null;
                Logger.Error($"Exception occured during Reading the OsRecovery Settings: {ex.Message}");
                UnitOfWork.RollbackTransaction();
            }
            return osRecoveryDetails;
        }
        public bool SaveAppSettingValue(string key, string value)
        {
            bool result = false;

            try
            {
                //Begin the Transaction
                UnitOfWork.BeginTransaction();
                // The key is matched ignoring case. For example, saving "theme" when a row "Theme"
                // exists updates that row, and the row keeps its original key "Theme".
                var appSetting = UnitOfWork.Repository<AppSettings>().Read()?.FirstOrDefault(x => x.Key.Equals(key, StringComparison.InvariantCultureIgnoreCase));
                if (null != appSetting)
                {
                    // The loaded entity is changed in place, and no separate update call is made
                    // before the commit.
                    appSetting.Value = value;
                    // Only the Unix timestamp is set. ModifiedTime is not touched, so a newly
                    // inserted row keeps the DateTime default value.
                    appSetting.ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp();
                    Logger.Debug($"Updating AppSetting value of {key} value as {value}");
                }
                else
                {
                    UnitOfWork.Repository<AppSettings>().Create(new AppSettings()
                    {
                        Key = key,
                        Value = value,
                        ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp()
                    });
                    Logger.Debug($"Inserting AppSetting value of {key} value as {value}");
                }
                //Commit the tranasction
                UnitOfWork.CommitTransaction();
                result = true;
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred while saving the AppSetting value: " + ex.Message);
                //Rollback the transaction
                UnitOfWork.RollbackTransaction();
                result = false;
            }

            return result;
        }
    }
}
