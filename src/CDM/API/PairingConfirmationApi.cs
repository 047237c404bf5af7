using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.DataMigration;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using System;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.CDM.API
{
    /// <summary>
    /// Class that sends pairing verification and confirmation responses to UI.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class PairingConfirmationApi : BaseHandler
    {
        /// <summary>
        /// Logger Reference
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(PairingConfirmationApi));

        /// <summary>
        /// Parameterized constructor to connect objects of a class with message router.
        /// </summary>
        /// <param name="messageRouter">Message router manager reference</param>
        public PairingConfirmationApi(IMessageRouterManager messageRouter) : base(messageRouter)
        {
        }

        /// <summary>
        /// Method to handle the pairing response.
        /// </summary>
        /// <param name="message">Response message.</param>
        public override void Invoke(MessageResponse message)
        {
            // If the payload matches neither type, this empty BaseModel is sent as it is.
            var warrantyResult = new BaseModel();
            try
            {
                PairingVerificationCodeRequestData orginalRequestdata = message.ResponseData as PairingVerificationCodeRequestData;
                // Both casts are tried because the same handler receives either a verification
                // code request or a pairing confirmation.
                PairingConfirmationData result = message.ResponseData as PairingConfirmationData;

                if (orginalRequestdata != null)
                {
                    warrantyResult = UiPluginHelper.FormBaseModelReponseToUI(new CommandMapping
                    {
                        MessageID = UIAgentCommandMapping.PairingUICDMVerificationCodeRequest.MessageID,
                        Command = UIAgentCommandMapping.PairingUICDMVerificationCodeRequest.Command
                    });

                    // The indexer is used rather than Add, so keys that are already present get
                    // overwritten instead of throwing.
                    warrantyResult.MessageHeader.Message[ECdmRequestMessage.ValidationRegEx.ToString()] = orginalRequestdata.ValidationRegEx;
                    warrantyResult.MessageHeader.Message[ECdmRequestMessage.VerificationCodeLength.ToString()] = orginalRequestdata.VerificationCodeLength;
                }

                // response data validation
                if (result != null)
                {
                    // Any nonzero failure code is answered under the verification code request
                    // command, with the status set to false, rather than under the confirmation
                    // command.
                    if (result.FailureCode != 0)
                    {
                        warrantyResult = UiPluginHelper.FormBaseModelReponseToUI(new CommandMapping
                        {
                            MessageID = UIAgentCommandMapping.PairingUICDMVerificationCodeRequest.MessageID,
                            Command = UIAgentCommandMapping.PairingUICDMVerificationCodeRequest.Command
                        });
                        warrantyResult.MessageHeader.Status = false;
                        warrantyResult.MessageHeader.Message[ECdmRequestMessage.FailureCode.ToString()] = result.FailureCode;
                        warrantyResult.MessageHeader.Message[ECdmRequestMessage.Component.ToString()] = result.Component;
                        warrantyResult.MessageHeader.Message[ECdmRequestMessage.Details.ToString()] = result.Details;
                        // Add is used here, unlike the indexer writes above, so this throws if the
                        // key is already present and the UI gets the generic error response
                        // instead.
                        warrantyResult.MessageHeader.Message.Add(EErrorDetails.ErrorCategory.ToString(), result.ErrorCategory);
                    }
                    else
                    {
                        // Success is answered under the pairing confirmation command, with the
                        // paired PC's model, hostname and retry delay.
                        warrantyResult = UiPluginHelper.FormBaseModelReponseToUI(new CommandMapping
                        {
                            MessageID = UIAgentCommandMapping.PairingUICDMPairingConfirmationRequest.MessageID,
                            Command = UIAgentCommandMapping.PairingUICDMPairingConfirmationRequest.Command
                        });
                        warrantyResult.MessageHeader.Message[ECdmRequestMessage.NewPC.ToString()] = result.NewPC;
                        warrantyResult.MessageHeader.Message[ECdmRequestMessage.PairingStatus.ToString()] = result.PairingStatus;
                        warrantyResult.MessageHeader.Message[ECdmRequestMessage.RetryDelayInSeconds.ToString()] = result.RetryDelayInSeconds;
                        warrantyResult.MessageHeader.Message[ECdmRequestMessage.ModelOfPairedPC.ToString()] = result.ModelOfPairedPC;
                        warrantyResult.MessageHeader.Message[ECdmRequestMessage.HostnameOfPairedPC.ToString()] = result.HostnameOfPairedPC;
                    }
                }
                // Exactly one message is sent per call, built from whichever payload type matched.
                MessageRouter.SendMessageToExternalClient(warrantyResult);
            }
            catch (Exception exception)
            {
                Logger.Error("Failed to send  Pairing response to UI-" + exception.Message);
                BaseModel createExceptionResponseForCDM = UiPluginHelper.HandleDataMigrationExceptionFormUI();
                MessageRouter.SendMessageToExternalClient(createExceptionResponseForCDM);
            }
        }
    }
}
