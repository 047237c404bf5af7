using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.Plugin.UICore.Security;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.SystemInformation;
using Torritix.DordeTor.Client.SystemInformation.API;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.Utilities.Contracts;
using Microsoft.Extensions.DependencyInjection;
using System.Reflection;
using System.Runtime.Versioning;
using System.Text.Json;

namespace Torritix.DordeTor.Client.Plugin.UICore
{
    /// <summary>
    /// Utility class for required Launch Aguments
    /// </summary>
    [SupportedOSPlatform("windows")]
    public static class LaunchAguments
    {
        /// <summary>
        /// Logger
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(LaunchAguments));

        /// <summary>
        /// This method gets the Local machine information
        /// </summary>
        /// <returns>launch aguments as string</returns>
        public static string GetLaunchArguments(EClientSource requiredSource, string port, string certificateThumbprint, string session)
        {
            // Builds the JSON launch settings for the UI. It returns an "Error: ..." string
            // instead of JSON when the token update fails or any step throws, so callers must
            // check for that prefix.
            Logger.Info("Inside GetLaunchArguments");
            string strLaunchArguments;
            try
            {
                var pluginResolver = UIPlugin.DependencyContainer.GetService<IPluginResolver>();
                // A missing UseSecurityToken setting converts to false, so the session is then
                // passed through unchanged.
                var securityTokenFeatureAvailable = Convert.ToBoolean(UIServiceContainer.ApplicationConfiguration["UseSecurityToken"]);

                LaunchArgs launchArgs = new LaunchArgs
                {
                    WSPort = port,
                    CertificatePath = certificateThumbprint,
                    IsUIRunning = false,
                    RequiredAppxVersion = "4.5.0.0",
                    CanShowUserInterface = true,
                    IsScheduleScanInProgress = false,
                };

                if (securityTokenFeatureAvailable)
                {
                    var securityTokenHelper = UIPlugin.DependencyContainer.GetService<ISecurityTokenHelper>();
                    var newSessionSignature = Guid.NewGuid().ToString();
                    // With tokens enabled, a fresh signature replaces the caller's session. The UI
                    // receives only the new value, and any failure to store it stops the launch.
                    if (true == securityTokenHelper.UpdateSecurityToken(session, newSessionSignature))
                    {
                        launchArgs.SessionSignature = newSessionSignature;
                    }
                    else
                    {
                        return "Error: API Call Error";
                    }
                }
                else
                {
                    launchArgs.SessionSignature = session;
                }

                //By default considering that there is no incompatibility between the installed client version
                //and the UI version.
                launchArgs.VersionMismatch = false.ToString();
                // Get central data store (till then service will be initialized)

                var centralDataStore = pluginResolver.GetInternalPlugin(
                                            UIPlugin.UIAgent,
                                            typeof(ICentralDataStore)) as ICentralDataStore;

                launchArgs.Language = centralDataStore.GetAppSettingsValueAsync(EAppSetting.CurrentLanguageCode).ConfigureAwait(false).GetAwaiter().GetResult();
                var deviceDetails = GetDeviceDetailsInformation(centralDataStore);
                launchArgs.Platform = deviceDetails != null ? deviceDetails.Platform : string.Empty;

                var privacyPolicy = centralDataStore.GetAppSettingsValueAsync(EAppSetting.AgreedPrivacyPolicy)
                    .ConfigureAwait(false).GetAwaiter().GetResult();
                // An absent privacy value is treated as agreed (true). Any other value that is not
                // a boolean makes Convert throw, and that ends in the error string.
                launchArgs.PrivacySetting = string.IsNullOrEmpty(privacyPolicy) ? true : Convert.ToBoolean(privacyPolicy);

                var installDetails = centralDataStore.GetInstallDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                // When install details are missing, the version falls back to this assembly's own
                // version.
                launchArgs.Version = installDetails != null ? installDetails.Version : System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

                // Call GetSubClientTypeAsync() only once and then store it in a variable and use it whenever needed to avoid dependency with ASTA.
                var subClientType = centralDataStore.GetSubClientTypeAsync().GetAsyncResult();

                // IsConsumer comes from the install project type, while CanShowUserInterface and
                // IsScanInProgress use the sub-client type. The two can differ.
                launchArgs.IsConsumer = installDetails?.ProjectType == EProjectType.Consumer;

                //To prevent the crash while loading progressbar, we are sending the commondata path in UI launch arguments.
                launchArgs.InstallDir = installDetails != null ? installDetails.InstallDir : string.Empty;
                // When device details are null, the locale defaults to en-US and the other fields
                // default to empty.
                launchArgs.OSLocale = deviceDetails != null ? deviceDetails.OSLocale : "en-US";
                launchArgs.CommonAppDataPath = installDetails != null ? installDetails.ProgramDataDir : string.Empty;

                launchArgs.ClientSource = requiredSource;
                // Consumer clients always show the UI. Other clients depend on the policy and user
                // group checks.
                launchArgs.CanShowUserInterface = subClientType == EProjectType.Consumer
                    || CanShowUserInterface(centralDataStore, UIPlugin.DependencyContainer.GetService<IServiceWindowLauncher>());

                launchArgs.ProjectType = subClientType.ToString();
                launchArgs.IsScanInProgress = subClientType != EProjectType.Consumer && GetScanProgressState(centralDataStore);

                var registrationDetails = centralDataStore.GetRegistrationDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                var optedPolicy = centralDataStore.GetPreferenceValueAsync(EPreference.DordeTorUI).ConfigureAwait(false).GetAwaiter().GetResult();

                // Registration counts as complete only when both the UI preference and a
                // registration id are present.
                launchArgs.IsRegistrationComplete = !string.IsNullOrEmpty(optedPolicy) && !string.IsNullOrEmpty(registrationDetails?.RegistrationId);
                strLaunchArguments = JsonSerializer.Serialize(launchArgs);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred while getting Launch Arguments: " + ex.Message);
                strLaunchArguments = "Error: invalid Request";
            }
            // Only the length is logged at debug level, since the JSON includes the session signature.
            Logger.Debug("GetLaunchArguments value length: " + strLaunchArguments.Length);
            return strLaunchArguments;
        }


        /// <summary>
        /// Method to get the processing state of the scan
        /// </summary>
        /// <remarks>
        /// True if current schedule source is not user and the service is busy
        /// </remarks>
        /// <returns>True if the schedule scan is in progress</returns>
        private static bool GetScanProgressState(ICentralDataStore centralDataStore)
        {
            // Only the first app state entry is examined. A busy service counts as a scan in
            // progress only when it is owned by a non-user source.
            var appState = centralDataStore.GetCurrentAppStateAsync()
                                                .ConfigureAwait(false).GetAwaiter().GetResult();

            if (appState == null || appState.Count == 0)
            {
                return false;
            }

            Logger.Info($"IsServiceBusy : {appState[0].IsServiceBusy} , ScanSource : {appState[0].CurrentOwner} ");

            return appState[0].IsServiceBusy &&
                    (appState[0].CurrentOwner == EScanSource.SARM ||
                    appState[0].CurrentOwner == EScanSource.BAAgent ||
                    appState[0].CurrentOwner == EScanSource.Schedule ||
                     appState[0].CurrentOwner == EScanSource.Service);
        }

        /// <summary>
        /// Gets the type of the client source.
        /// </summary>
        /// <param name="clientRequest">The client request.</param>
        /// <returns></returns>
        public static EClientSource GetClientSource(ClientRequest clientRequest)
        {
            // Defaults to UI when the request, its arguments, the key or a parseable value is
            // missing. Parsing is case-sensitive and also accepts numeric strings.
            EClientSource clientSource = EClientSource.UI;
            if (clientRequest == null || clientRequest.RequestArguments == null)
            {
                return clientSource;
            }

            Arguments argument = null;

            if (clientRequest.RequestArguments.Count > 0)
            {
                argument = clientRequest.RequestArguments.Find(x => x.Key == "ClientSource");
            }

            if (argument != null)
            {
                EClientSource value;

                clientSource = Enum.TryParse(argument.Value, out value) ? value : clientSource;
            }
            return clientSource;
        }

        /// <summary>
        /// To determine the Privacy policy and ClientUI status for which checks the
        /// Client setting in the Registry key, previously the SAClientVisible setting will be set from SARM
        /// as per the Commercial policy.
        /// </summary>
        /// <param name="centralDataStore">Central data store to read the preferences from</param>
        /// <param name="serviceWindowLauncher">Launcher used to check the privileges of the current user</param>
        /// <returns>Returns True or False</returns>
        public static bool CanShowUserInterface(ICentralDataStore centralDataStore, IServiceWindowLauncher serviceWindowLauncher)
        {
            // Get the value for DisableSDUI property specified in the Policies
            string policyInfo =
                centralDataStore.GetPreferenceValueAsync(EPreference.DordeTorUI)
                    .ConfigureAwait(false).GetAwaiter().GetResult();

            // Return true if SAClientVisible = 1
            if (!string.IsNullOrEmpty(policyInfo) && Convert.ToBoolean(ExtensionUtility.GetBoolValueFromString(policyInfo.ToLowerInvariant().Trim(), false)))
            {
                // Check the EnabledUserGroup policy
                string usersGroup = centralDataStore.GetPreferenceValueAsync(EPreference.EnabledUserGroup)
                .ConfigureAwait(false).GetAwaiter().GetResult();
                // An empty group, or ALLUSERS in any case with surrounding spaces, lets every user
                // see the UI. Any other value limits it to admins.
                if (string.IsNullOrEmpty(usersGroup) || (usersGroup.ToUpperInvariant().Trim().Equals("ALLUSERS")))
                {
                    return true;
                }

                // Check if the current user is in the privileged group
                return serviceWindowLauncher.CheckAdminPrivilegesForCurrentUser();
            }
            // Reached when the preference is empty or parses to false.
            Logger.Debug("CanShowUserInterface is False");
            return false;
        }

        /// <summary>
        /// Method to get the platform information from the central data store and refresh the same
        /// </summary>
        /// <returns>Device details</returns>
        private static DeviceDetails GetDeviceDetailsInformation(ICentralDataStore centralDataStore)
        {
            // A null result from the store makes the locale check throw. That is caught and
            // logged, and null is returned, which the caller handles.
            DeviceDetails deviceDetails = centralDataStore.GetDeviceDetailsAsync()
                                            .ConfigureAwait(false).GetAwaiter().GetResult();

            try
            {
                //OSLocale  - Values are in the format "en-US"
                //CountryCode - Values are in format - GB
                string locale = SystemLocaleInformation.GetLanguage();
                // The store is written only when the locale or the country differs, which avoids a
                // write on every launch. The save is not awaited.
                string countryCode = CountryCode.GetCountryCode();

                //Update Central data store if it is different as local system
                if (!(deviceDetails.OSLocale == locale && deviceDetails.CountryCode == countryCode))
                {
                    deviceDetails.OSLocale = locale;
                    deviceDetails.CountryCode = countryCode;
                    centralDataStore.SaveDeviceDetailsAsync(deviceDetails);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred while saving Device Details: " + ex.Message);
            }

            return deviceDetails;
        }
    }
}
