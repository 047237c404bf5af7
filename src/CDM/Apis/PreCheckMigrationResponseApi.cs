/*
 * Turns a precheck migration response into a UI message and sends it through the message router to
 * the external client. Invoke tests the response data against four cases in a fixed order:
 * success, API error, network name, then application close status. The first case that matches
 * chooses the UI command and the message entries. If any step throws, the failure is logged and a
 * generic data migration error response is sent instead.
 */
using System;
using System.Runtime.Versioning;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;

namespace Torritix.DordeTor.Client.Plugin.UICore.CDM.Apis
{
	/// <summary>
	/// Class to handle PreCheckMigrationResponse API requests
	/// </summary>
	[SupportedOSPlatform("windows")]
	public class PreCheckMigrationResponseApi : BaseHandler
	{
		/// <summary>
		/// Get the logger instance refrence for writing logs
		/// </summary>
		private readonly ILogger Logger = LogManager.GetLogger(typeof(PreCheckMigrationResponseApi));
		/// <summary>
		/// Constructor for PreCheckMigrationResponse class
		/// </summary>
		/// <param name="messageRouterManager">Reference of IMessageRouterManager with which object will be initialized</param>
		public PreCheckMigrationResponseApi(IMessageRouterManager messageRouterManager) : base(messageRouterManager)
		{
		}

		/// <summary>
		/// Method to handle the invocation for the Response which needed to be sent to UI client for migration on success-> actions from precheck
		/// </summary>
		/// <param name="message">Message request for Invoke Method</param>
		public override void Invoke(MessageResponse message)
		{
			try
			{
				// One mapping object serves every case. Each case sets MessageID and Command
				// before FormBaseModelReponseToUI builds the outgoing model from it.
				var commandMapping = new CommandMapping();
				BaseModel PreCheckResponse= null;
				if (message.ResponseData != null)
				{
					// The as cast yields null for any other response type, and then none of the
					// cases below run.
					var responseData = message.ResponseData as PrecheckMigrationResponseData;
					if (responseData != null)
					{
						// Success alone is not enough here. A successful response whose category
						// is PreCheckConnectionFailed or TransferSpeedConnectionFailed falls
						// through to the later cases; for example, it reaches the error case if
						// ErrorType is Error.
						if (responseData.Success && responseData.ErrorCategory != ECdmErrorCategory.PreCheckConnectionFailed && responseData.ErrorCategory != ECdmErrorCategory.TransferSpeedConnectionFailed)
						{
							commandMapping.MessageID = UIAgentCommandMapping.PreCheckUIPrecheckStatusHandler.MessageID;
							commandMapping.Command = UIAgentCommandMapping.PreCheckUIPrecheckStatusHandler.Command;
							PreCheckResponse = UiPluginHelper.FormBaseModelReponseToUI(commandMapping);
							// This case carries only the status; it adds no message entries.
							PreCheckResponse.MessageHeader.Status = responseData.Status;
						}
						//handle api error here
						else if (responseData.ErrorType == EErrorType.ValidationFailure || responseData.ErrorType == EErrorType.Error)
						{
							commandMapping.MessageID = UIAgentCommandMapping.PreCheckUIPrecheckStatusHandler.MessageID;
							commandMapping.Command = UIAgentCommandMapping.PreCheckUIPrecheckStatusHandler.Command;
							PreCheckResponse = UiPluginHelper.FormBaseModelReponseToUI(commandMapping);
							PreCheckResponse.MessageHeader.Message.Add(ECdmReqMsg.Success.ToString(), responseData.Success);
							PreCheckResponse.MessageHeader.Message.Add(ECdmReqMsg.MigrationMethodType.ToString(), responseData.NetworkName);
							// Type is fixed to "Error" for both ValidationFailure and Error types,
							// and the error category name is sent as the error key.
							PreCheckResponse.MessageHeader.Message.Add(ECdmReqMsg.Type.ToString(), "Error");
							PreCheckResponse.MessageHeader.Message.Add(EErrorDetails.ErrorKey.ToString(), responseData.ErrorCategory.ToString());
							PreCheckResponse.MessageHeader.Message.Add(ECdmReqMsg.Code.ToString(), responseData.DisplayErrorCode);
							PreCheckResponse.MessageHeader.Status = responseData.Status;
							// The error message entry is added only when an application list is
							// present.
							if (responseData.ApplicationsList != null)
							{
								PreCheckResponse.MessageHeader.Message.Add(EErrorDetails.ErrorMessage.ToString(), responseData.ApplicationsList);
							}
						}
                        else if (responseData.Network != null)
                        {
							// This case is reached only when the response is neither a plain
							// success nor an error type. It routes to the network name handler,
							// with the network sent as the migration method type.
							commandMapping.MessageID = UIAgentCommandMapping.NetworkNameHandler.MessageID;
							commandMapping.Command= UIAgentCommandMapping.NetworkNameHandler.Command;
							PreCheckResponse = UiPluginHelper.FormBaseModelReponseToUI(commandMapping);
							PreCheckResponse.MessageHeader.Message.Add(ECdmReqMsg.MigrationMethodType.ToString(), responseData.Network);
						}
						/* Check status of all applicaton has been completed or not */
						else if (responseData.ErrorCategory == ECdmErrorCategory.ApplicationCloseStatusSuccess || responseData.ErrorCategory == ECdmErrorCategory.ApplicationCloseFailure)
						{
							commandMapping.MessageID = UIAgentCommandMapping.PreCheckUICloseApplicationsResponseHandler.MessageID;
							commandMapping.Command= UIAgentCommandMapping.PreCheckUICloseApplicationsResponseHandler.Command;
							PreCheckResponse = UiPluginHelper.FormBaseModelReponseToUI(commandMapping);
							// Unlike the error case, the application list is added here even when
							// it is null.
							PreCheckResponse.MessageHeader.Message.Add(EErrorDetails.ErrorKey.ToString(), responseData.ErrorCategory.ToString());
							PreCheckResponse.MessageHeader.Message.Add(EErrorDetails.ErrorMessage.ToString(), responseData.ApplicationsList);
							PreCheckResponse.MessageHeader.Status = responseData.Status;
                            // Only the two close categories reach this point, so Success is added
                            // just for ApplicationCloseFailure.
                            if (responseData.ErrorCategory!= ECdmErrorCategory.ApplicationCloseStatusSuccess)
							{
								PreCheckResponse.MessageHeader.Message.Add(ECdmReqMsg.Success.ToString(), responseData.Success);
							}
						}				
					}
					// This send runs for every non-null ResponseData, whichever case matched.
					MessageRouter.SendMessageToExternalClient(PreCheckResponse);
				}
			    // This is logged even when ResponseData is null and nothing was sent.
			    Logger.Info("Sucessfully send Precheck Reponse details message to UI");
			}
			catch (Exception ex)
			{
				Logger.Error("Failed to send Precheck Migration  response to UI " + ex.Message);
				// An exception from building or sending the response is replaced by a generic
				// error model, so the UI still gets a reply.
				var errorResponse = UiPluginHelper.HandleDataMigrationExceptionFormUI();
				MessageRouter.SendMessageToExternalClient(errorResponse);
			}
		}
	}
}
