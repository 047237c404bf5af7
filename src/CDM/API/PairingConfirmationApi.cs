/*
 * Reports pairing progress to the UI for two kinds of router payload: a verification-code request
 * and a pairing confirmation. Invoke tries both casts on the same ResponseData and fills the
 * response from whichever matches. A verification-code request yields the validation pattern and
 * code length. A confirmation yields either error fields or the paired PC details. The resulting
 * BaseModel is sent in every case that does not throw, and exceptions are answered with the shared
 * data-migration exception response.
 */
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
            // Starts as an empty BaseModel. When ResponseData matches neither payload type, this
            // bare model is what gets sent.
            var pairingResponse = new BaseModel();
            try
            {
                // Both as-casts run against the same object. A payload that matches neither type
                // leaves both null and skips both branches below.
                PairingVerificationCodeRequestData orginalRequestdata = message.ResponseData as PairingVerificationCodeRequestData;
                PairingConfirmationData confirmationData = message.ResponseData as PairingConfirmationData;

                if (orginalRequestdata != null)
                {
                    pairingResponse = UiPluginHelper.FormBaseModelReponseToUI(new CommandMapping
                    {
                        MessageID = UIAgentCommandMapping.PairingUICDMVerificationCodeRequest.MessageID,
                        Command = UIAgentCommandMapping.PairingUICDMVerificationCodeRequest.Command
                    });

                    // Only these two fields are added to the verification-code response. No status
                    // or failure fields are set on this path.
                    pairingResponse.MessageHeader.Message[ECdmRequestMessage.ValidationRegEx.ToString()] = orginalRequestdata.ValidationRegEx;
                    pairingResponse.MessageHeader.Message[ECdmRequestMessage.VerificationCodeLength.ToString()] = orginalRequestdata.VerificationCodeLength;
                }

                // response data validation
                if (confirmationData != null)
                {
                    // A non-zero FailureCode, for example 5, is reported under the
                    // verification-code mapping rather than the confirmation mapping, with Status
                    // false. Zero takes the success branch under the confirmation mapping.
                    if (confirmationData.FailureCode != 0)
                    {
                        pairingResponse = UiPluginHelper.FormBaseModelReponseToUI(new CommandMapping
                        {
                            MessageID = UIAgentCommandMapping.PairingUICDMVerificationCodeRequest.MessageID,
                            Command = UIAgentCommandMapping.PairingUICDMVerificationCodeRequest.Command
                        });
                        // Status false is set only here. The success and verification-code paths
                        // keep whatever Status the helper assigned.
                        pairingResponse.MessageHeader.Status = false;
                        pairingResponse.MessageHeader.Message[ECdmRequestMessage.FailureCode.ToString()] = confirmationData.FailureCode;
                        pairingResponse.MessageHeader.Message[ECdmRequestMessage.Component.ToString()] = confirmationData.Component;
                        pairingResponse.MessageHeader.Message[ECdmRequestMessage.Details.ToString()] = confirmationData.Details;
                        pairingResponse.MessageHeader.Message.Add(EErrorDetails.ErrorCategory.ToString(), confirmationData.ErrorCategory);
                    }
                    else
                    {
                        pairingResponse = UiPluginHelper.FormBaseModelReponseToUI(new CommandMapping
                        {
                            MessageID = UIAgentCommandMapping.PairingUICDMPairingConfirmationRequest.MessageID,
                            Command = UIAgentCommandMapping.PairingUICDMPairingConfirmationRequest.Command
                        });
                        // A successful confirmation carries the new-PC flag, pairing status, retry
                        // delay in seconds, and the paired PC's model and hostname. No failure
                        // fields are set on this path.
                        pairingResponse.MessageHeader.Message[ECdmRequestMessage.NewPC.ToString()] = confirmationData.NewPC;
                        pairingResponse.MessageHeader.Message[ECdmRequestMessage.PairingStatus.ToString()] = confirmationData.PairingStatus;
                        pairingResponse.MessageHeader.Message[ECdmRequestMessage.RetryDelayInSeconds.ToString()] = confirmationData.RetryDelayInSeconds;
                        pairingResponse.MessageHeader.Message[ECdmRequestMessage.ModelOfPairedPC.ToString()] = confirmationData.ModelOfPairedPC;
                        pairingResponse.MessageHeader.Message[ECdmRequestMessage.HostnameOfPairedPC.ToString()] = confirmationData.HostnameOfPairedPC;
                    }
                }
                MessageRouter.SendMessageToExternalClient(pairingResponse);
            }
            catch (Exception exception)
            {
                // If building or sending inside the try throws, the UI receives this generic
                // exception response in place of any pairing data.
                Logger.Error("Failed to send  Pairing response to UI-" + exception.Message);
                BaseModel createExceptionResponseForCDM = UiPluginHelper.HandleDataMigrationExceptionFormUI();
                MessageRouter.SendMessageToExternalClient(createExceptionResponseForCDM);
            }
        }
    }
}
