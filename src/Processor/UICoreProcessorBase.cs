/*
 * Holds the dependencies and helpers shared by UI core processors. Plugin-backed properties fetch
 * the central data store, policy manager, driver manager and warranty plugins from the resolver on
 * every access. The helpers block synchronously on async plugin calls to write or clear a random
 * Run As Admin seed in the registry, rank antivirus availability from policy features, detect a
 * China locale and persist that flag, and combine a feature's policy state with temporary admin
 * validity. Derived classes must supply all three dependencies through the protected constructor.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.Utilities.Contracts;
using System;
using System.Management;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Linq;

namespace Torritix.DordeTor.Client.Plugin.UICore.Processor
{
    [SupportedOSPlatform("windows")]
    public abstract class UICoreProcessorBase
    {

        #region Protected Members
        /// <summary>
        /// These are set once by the protected constructor and shared with derived processors;
        /// _pluginResolver backs every plugin property below.
        /// </summary>
        protected readonly IServiceWindowLauncher _serviceWindowLauncher;
        protected readonly IRegistryUtility _registryUtility;
        protected readonly IPluginResolver _pluginResolver;
        #endregion

        #region Private Members
        private readonly ILogger Logger = LogManager.GetLogger(typeof(UICoreProcessorBase));
        /// <summary>
        /// This is the value name and key path under which the Run As Admin seed is written,
        /// cleared for admins and permission-restricted; only SaveSeedValueForNonAdminUser uses
        /// them.
        /// </summary>
        private const string RegKeyName = "RegKey";
        private const string TempAdminProfileRegistryPath = "SOFTWARE\\TORRITIX\\DordeTorAgent\\Profile";
        #endregion

        #region Public Properties
        /// <summary>
        /// Each get resolves the plugin anew and casts with as, so a resolver result of another
        /// type yields null rather than an exception.
        /// </summary>
        public ICentralDataStore CentralDataStorePlugin
        {
            get
            {
                return _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            }
        }

        public IPolicyManager PolicyManagerPlugin
        {
            get
            {
                return _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IPolicyManager)) as IPolicyManager;
            }
        }

        public IDriverManager DriverManagerPlugin
        {
            get
            {
                return _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IDriverManager)) as IDriverManager;
            }
        }

        public IWarranty Warranty
        {
            get
            {
                return _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IWarranty)) as IWarranty;
            }
        }

        #endregion
        protected UICoreProcessorBase(IRegistryUtility registryUtility, IServiceWindowLauncher serviceWindowLauncher, IPluginResolver pluginResolver)
        {
            _registryUtility = registryUtility;
            _serviceWindowLauncher = serviceWindowLauncher;
            _pluginResolver = pluginResolver;
        }

        /// <summary>
        /// Saves seed valueif the logged on user is not admin.
        /// </summary>
        internal void SaveSeedValueForNonAdminUser()
        {
            // Every failure in this method is logged and swallowed, so callers never see an
            // exception and may be left with no seed written.
            try
            {
                Logger.Info(">> " + nameof(SaveSeedValueForNonAdminUser));
                var policyManager = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IPolicyManager)) as IPolicyManager;
                if (policyManager == null)
                {
                    Logger.Info("PolicyManager instance is null");
                    return;
                }

                // When the feature is off, the method returns before the admin check, so any seed
                // already stored is neither cleared nor replaced.
                if (!policyManager.GetFeatureStateAsync(EFeatureName.RunAsAdmin, ELaunchContext.AppLaunch).ConfigureAwait(false).GetAwaiter().GetResult())
                {
                    Logger.Info("Run As Admin feature is not enabled, hence no need to write SeedValue in registry.");
                    return;
                }
                // For an admin user, an existing non-empty value is overwritten with an empty
                // string rather than deleted, and no new seed is made.
                if (this._serviceWindowLauncher.CheckAdminPrivilegesForCurrentUser())
                {
                    if (!string.IsNullOrEmpty(this._registryUtility.GetPropertyValue(RegKeyName, TempAdminProfileRegistryPath)))
                    {
                        this._registryUtility.SetPropertyValue(RegKeyName, string.Empty, TempAdminProfileRegistryPath);
                    }
                    Logger.Info("Logged on user is Admin, Run As Admin feature is not required.");
                }
                else
                {
                    // Sixteen bytes come from a cryptographic generator. BitConverter.ToString
                    // renders them as upper-case hex pairs joined by hyphens, for example
                    // 0x0A,0xFF gives "0A-FF", so the seed is 47 characters: 32 hex digits and 15
                    // hyphens.
                    var rng = RandomNumberGenerator.Create();
                    Byte[] randomNumber = new Byte[16];
                    rng.GetBytes(randomNumber);
                    string seedValue = BitConverter.ToString(randomNumber);

                    Logger.Info("Trying to save SeedValue for Run As Admin feature in registry.");
                    this._registryUtility.SetPropertyValue(RegKeyName, seedValue, TempAdminProfileRegistryPath);
                    Logger.Info("SeedValue is saved successfully for Run As Admin feature.");
                    Logger.Debug("<< " + nameof(SaveSeedValueForNonAdminUser));
                    // The permission change runs only after the new seed has been written.
                    this._registryUtility.DisableRegistryKeyPermissionsForNonAdmin(TempAdminProfileRegistryPath);
                }

            }
            catch (Exception e)
            {
                Logger.Error("Exception in saving SeedValue for Run As Admin feature " + e.Message);
            }

        }
             
        /// <summary>
        /// Returns int based on conditions
        /// </summary>
        /// <returns>Gets the Ani Virus feature check</returns>
        protected int GetAniVirusFeatureCheck()
        {
            // The checks run in priority order and the first match wins. If SecureAV is on, the
            // result is NotApplicable whatever the others say. If SecureAV is off and download is
            // on, the result is Enabled. If only navigate is on, it is Disabled. If all three are
            // off, it is NotApplicable.
            if (PolicyManagerPlugin.GetFeatureStateAsync(EFeatureName.SecureAV,
                ELaunchContext.AppLaunch)
                .ConfigureAwait(false).GetAwaiter().GetResult())
            {
                return (int)EAvailabilityFeature.NotApplicable;
            }
            if (PolicyManagerPlugin.GetFeatureStateAsync(EFeatureName.SecureAvDownload,
                ELaunchContext.AppLaunch)
                .ConfigureAwait(false).GetAwaiter().GetResult())
            {
                return (int)EAvailabilityFeature.Enabled;
            }
            if (PolicyManagerPlugin.GetFeatureStateAsync(EFeatureName.SecureAvNavigate,
                ELaunchContext.AppLaunch)
                .ConfigureAwait(false).GetAwaiter().GetResult())
            {
                return (int)EAvailabilityFeature.Disabled;
            }
            return (int)EAvailabilityFeature.NotApplicable;
        }

        /// <summary>
        /// Check user is in China or not
        /// </summary>
        /// <returns>True if it is in China else False</returns>
        protected bool IsChinaCountry()
        {
            bool isChinaCountry = false;
            try
            {
                string osCountryCode = string.Empty;
                using (ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
                using (ManagementObjectCollection managementObjects = managementObjectSearcher.Get())
                {
                    // The country code is taken from the first OS object and cut at the first '|',
                    // so "86|x" gives "86", and a value without '|' is kept whole. A null
                    // CountryCode throws, and the method returns false without saving.
                    if (managementObjects.Count > 0)
                    {
                        osCountryCode = managementObjects?.Cast<ManagementBaseObject>().First()[nameof(OSCaption.CountryCode)].ToString().Split('|')[0];
                    }
                    else
                    {
                        Logger.Error("Not able to get country code as os collection details are empty");
                    }
                    // Either signal alone is enough: the code "86", or a local standard time zone
                    // name matching the English or Chinese spelling.
                    if (osCountryCode.Equals("86") || TimeZoneInfo.Local.StandardName.Equals("China Standard Time")
                        || TimeZoneInfo.Local.StandardName.Equals("中国标准时间"))
                    {
                        isChinaCountry = true;
                    }
                    Logger.Info($"Updating value of {nameof(EAppSetting.IsChinaCountry)} to {isChinaCountry}");
                    // The flag is saved to the data store on each successful query, false as well
                    // as true, so this check also has a side effect.
                    CentralDataStorePlugin.SaveAppSettingValueAsync(EAppSetting.IsChinaCountry, isChinaCountry.ToString(), false).ConfigureAwait(false).GetAwaiter().GetResult();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured while checking for china country : " + ex.Message);
            }
            return isChinaCountry;
        }

        /// <summary>
        /// Method to get the feature validtity used in temporary admin session
        /// </summary>
        /// <param name="featureName">Feature name for which feature to be checked whether valid or not.</param>
        /// <param name="launchContext">Launch Context for which the feature status needs to be checked.</param>
        /// <param name="message">Message containing UI parameters.</param>
        /// <param name="tempAdminAccessPasscodePage">Temp admin access pass code page.</param>
        /// <returns>True if the passcode entered properly is a success else Failure.</returns>
        protected bool IsFeatureValidTemporaryAdminSession(EFeatureName featureName, ELaunchContext launchContext, BaseModel message, TempAdminAccessPasscodePage tempAdminAccessPasscodePage)
        {
            bool isFeatureValid = PolicyManagerPlugin.GetFeatureStateAsync(featureName, launchContext).GetAsyncResult();

            // The session counts as valid if the passcode session is valid or the IT admin allows
            // the preference. Because || short-circuits, the preference check is skipped when the
            // session is already valid. For example, feature on, session invalid and preference
            // allowed gives true.
            bool IsTempAdminSessionValid = UiPluginHelper.IsTempAdminSessionValid(_pluginResolver,message,tempAdminAccessPasscodePage) || UiPluginHelper.IsPreferenceAllowedByItAdmin(_pluginResolver, featureName.ToString());

            isFeatureValid &= IsTempAdminSessionValid;
            Logger.Info($"{featureName} enabled: {isFeatureValid}, Temp Admin session valid: {IsTempAdminSessionValid}");
            return isFeatureValid; 
        }
    }
}
