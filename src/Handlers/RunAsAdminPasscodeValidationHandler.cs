/*
 * Checks a time-based one-time passcode sent for the run-as-admin feature and reports the result.
 * The secret comes from a registry value. The entered code is compared against TOTPs with
 * 60-second steps, SHA-512 and six digits. A feed record with CODE200 or CODE201 is then
 * generated, and an acknowledgement carrying the same code and the policy's validity in hours is
 * sent when the request asks for one. A missing passcode or an empty secret ends the check early
 * with a negative acknowledgement and no feed record.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.Utilities.Contracts;
using Torritix.Services.DordeTor.OneTimePasswordGenerator;
using Torritix.DordeTor.Client.ServiceRegistry;
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;
using System.Text;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers
{
    [SupportedOSPlatform(Platform.Windows)]
    public class RunAsAdminPasscodeValidationHandler : BaseHandler
    {
        private readonly ILogger _logger = LogManager.GetLogger(typeof(RunAsAdminPasscodeValidationHandler));
        private readonly IMessageRouterManager _messageRouterManager;
        private readonly IRegistryUtility _registryUtility;
        private readonly IPluginResolver _pluginResolver;

        public RunAsAdminPasscodeValidationHandler(IPluginResolver pluginResolver, IMessageRouterManager messageRouterManager, IRegistryUtility registryUtility) : base(messageRouterManager)
        {
            _messageRouterManager = messageRouterManager;
            _registryUtility = registryUtility;
            _pluginResolver = pluginResolver;
        }

        public override void Invoke(BaseModel message)
        {
            try
            {
                _logger.Info($"Received message for MessageID - {message.MessageHeader.MessageID} and Command - {message.MessageHeader.Command}");
                // Starts false so that each early exit below reports an invalid passcode.
                bool isValidPasscode = false;
                // A key that is present with a null value is treated the same as a missing key.
                if (!message.MessageHeader.Message.TryGetValue("PassCode", out object passCode) || passCode == null)
                {
                    _logger.Error($"PassCode not present in the MessageHeader.");
                    SendAckMessage(message, isValidPasscode);
                    return;
                }

                string totpSecret = _registryUtility.GetPropertyValue("RegKey", "SOFTWARE\\TORRITIX\\DordeTorAgent\\Profile");
                if (string.IsNullOrEmpty(totpSecret))
                {
                    _logger.Error($"RegKey is Empty | TOTP generation can't be continued for Run As Admin feature.");
                    SendAckMessage(message, isValidPasscode);
                    return;
                }

                // The registry string's ASCII bytes are used directly as the TOTP key, and any
                // character outside ASCII is replaced by '?' before use.
                byte[] regKeyBytes = Encoding.ASCII.GetBytes(totpSecret);
                // The entered value is compared as text. A code sent as the number 12345 instead
                // of the string "012345" becomes "12345" and cannot match a six-digit code.
                string enteredPasscode = passCode.ToString();

                Totp totpObj = new(regKeyBytes, timeStep: 60, OtpHashMode.Sha512, totpSize: 6);
                isValidPasscode = totpObj.IsTotpMatchingAnyPreviousOtps(secondOtp: enteredPasscode, allowedTotpGap: 1);

                _logger.Info($"Validate temporary admin access passcode status - {isValidPasscode}");

                // The feed record is written before the acknowledgement and only on this path,
                // never on the two early exits.
                UiPluginHelper.GenerateRunAsAdminClickFeedData(_pluginResolver, TempAdminAccessPasscodePage.PasscodeConfiguration, isValidPasscode ? "CODE200" : "CODE201", message);

                SendAckMessage(message, isValidPasscode);
            }
            catch (Exception ex)
            {
                _logger.Error($"Exception in RunAsAdminPasscodeValidationHandler Invoke method : {ex.Message}");
                // Unlike SendAckMessage, this ignores AckRequired, so an exception always sends a
                // negative acknowledgement.
                _messageRouterManager.SendMessageToExternalClient(ConstructAckResponseMessage(message, false));
            }
        }

        private void SendAckMessage(BaseModel message, bool isValidPasscode)
        {
            // When the request did not ask for an acknowledgement, nothing is sent and the result
            // is only logged and recorded in the feed.
            if (message.MetaData.AckRequired)
            {
                _messageRouterManager.SendMessageToExternalClient(ConstructAckResponseMessage(message, isValidPasscode));
            }
        }

        private BaseModel ConstructAckResponseMessage(BaseModel request, bool isValidPasscode)
        {
            _logger.Info($"Forming Ack message for MessageID - {request.MessageHeader.MessageID} and Command - {request.MessageHeader.Command}");
            // The policy value is fetched and blocked on for every acknowledgement, valid or not,
            // and is passed on as an object without conversion.
            var policyManager = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IPolicyManager)) as IPolicyManager;
            object totpValidityinHours = policyManager.GetFeatureSettingsAsync(EFeatureSettingKeys.ValidityInHours, ELaunchContext.UI).ConfigureAwait(false).GetAwaiter().GetResult();

            var responsePacket = new BaseModel
            {
                MetaData = new MetaData
                {
                    Source = request.MetaData.Target,
                    Target = request.MetaData.Source,
                    SequenceNumber = request.MetaData.SequenceNumber,
                    Version = request.MetaData.Version,
                    MessageType = EMessageType.Notification,
                    AckRequired = false,
                    SessionSignature = request.MetaData.SessionSignature
                },
                MessageHeader = new MessageHeader
                {
                    MessageID = request.MessageHeader.MessageID,
                    Command = request.MessageHeader.Command,
                    Status = true,
                    Message = new Dictionary<string, object>(),
                    Progress = new Dictionary<string, object>()
                }
            };
            // The header Status above is always true; the passcode outcome travels only in this
            // Message entry.
            responsePacket.MessageHeader.Message.Add("Status", isValidPasscode ? "CODE200" : "CODE201");
            responsePacket.MessageHeader.Message.Add("Timeout", totpValidityinHours);
            return responsePacket;
        }
    }
}
