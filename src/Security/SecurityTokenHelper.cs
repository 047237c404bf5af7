/*
 * Sends a session token to a remote endpoint by POST. UpdateSecurityToken decrypts the endpoint
 * URL from configuration and reads install and device details from the central data store plugin.
 * GetServiceProviderKey picks an access key for the environment, and the REST client receives the
 * headers, body and client metadata. Any failure ends as a false return, whether it is thrown or
 * reported through the REST client's error output.
 */
using KeyCodeConverters = Torritix.DordeTor.Client.Utilities.KeyCodeConverters;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.RestFramework;
using Torritix.DordeTor.Client.SecurityHelper;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;

namespace Torritix.DordeTor.Client.Plugin.UICore.Security
{
    public class SecurityTokenHelper : ISecurityTokenHelper
    {
        private readonly IRestClient _restClient;
        private readonly IPluginResolver _pluginResolver;
        private readonly IConfigurationRoot _config;
        private readonly IEncryptionDecryption _encryptionDecryption;
        private readonly ILogger _logger = LogManager.GetLogger(typeof(SecurityTokenHelper));

        /// <summary>
        /// The four dependencies are stored as given and none is null-checked here, so a missing
        /// one only shows up inside UpdateSecurityToken's catch.
        /// </summary>
        public SecurityTokenHelper(IEncryptionDecryption encryptionDecryption, IConfigurationRoot config, IPluginResolver pluginResolver, IRestClient restClient)
        {
            _encryptionDecryption = encryptionDecryption;
            _config = config;
            _restClient = restClient;
            _pluginResolver = pluginResolver;
        }
        /// <summary>
        /// Returns true only when nothing throws and the REST client reports a null or empty error;
        /// the response text never affects the result. sessionKey becomes the body's ParamName and
        /// token its ParamValue.
        /// </summary>
        public bool UpdateSecurityToken(string token, string sessionKey)
        {
            try
            {
                // The configured URL is held encrypted and is decrypted with the access provider's
                // key on every call.
                string securityTokenUrl = _encryptionDecryption.DecryptString(_config["DordeTorSecurityUrl"], KeyCodeConverters.TorritixServerAccessProvider.AccessProviderKey, null);
                SecurityTokenRequest securityTokenRequest = new SecurityTokenRequest()
                {
                    ParamName = sessionKey,
                    ParamValue = token
                };

                // The store is looked up on each call; if the resolved plugin is not an
                // ICentralDataStore, the as-cast gives null and the null-conditional reads below
                // yield null.
                ICentralDataStore centralDataStore = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;

                InstallDetails installDetails = centralDataStore?.GetInstallDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                string serviceProviderKey = GetServiceProviderKey(installDetails?.Build);
                Dictionary<string, string> requestHeader = new Dictionary<string, string>()
                {
                    { "x-functions-key", serviceProviderKey },
                    { "SubClientType", "CONSUMER"}
                };

                string serviceTag = centralDataStore?.GetDeviceDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult()?.ServiceTag;
                // This metadata goes to PerformAction apart from the HTTP headers: SubClientType
                // here comes from the data store, while the header always sends CONSUMER.
                Dictionary<string, string> configuration = new()
                {
                    {"ClientVersion" , installDetails.Version},
                    {"SubClientType", centralDataStore?.GetSubClientTypeAsync().GetAsyncResult(false).ToString()},
                    {"DeviceID", serviceTag}
                };
                string result = _restClient.PerformAction<SecurityTokenRequest, string>(EHttpRestVerb.POST, securityTokenUrl, requestHeader, securityTokenRequest, configuration, out string error);
                if (result != null)
                {
                    _logger.Info(result.ToString());
                }
                return string.IsNullOrEmpty(error);
            }
            catch (Exception ex)
            {
                // Exceptions from decryption, plugin lookup or the POST are all logged by message
                // only and turned into false.
                _logger.Error("Exception occurred while getting Security Token: " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// UAT, PRODUCTION and SIT each map to their own card, and any other parsed value takes the
        /// default branch, which returns the same production card as PRODUCTION.
        /// </summary>
        private static string GetServiceProviderKey(string environmentType)
        {
            switch (EnumUtility<EEnvironmentType>.Parse(environmentType))
            {
                case EEnvironmentType.UAT:
                    return KeyCodeConverters.TorritixServerAccessProvider.Instance.UATSecurityTokenAccessCard;
                case EEnvironmentType.PRODUCTION:
                    return KeyCodeConverters.TorritixServerAccessProvider.Instance.PRODSecurityTokenAccessCard;
                case EEnvironmentType.SIT:
                    return KeyCodeConverters.TorritixServerAccessProvider.Instance.SITSecurityTokenAccessCard;
                default:
                    return KeyCodeConverters.TorritixServerAccessProvider.Instance.PRODSecurityTokenAccessCard;
            }
        }
    }
}
