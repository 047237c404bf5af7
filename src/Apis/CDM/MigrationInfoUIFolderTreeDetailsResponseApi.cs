/*
 * Forwards folder-tree results for a migration to the UI, either as an error report or as the tree
 * itself. Invoke builds the folder-tree response mapping and then branches on the payload's
 * failure code. A non-zero code copies the failure code, description and error category. A zero
 * code hands the response to AddFolderTreeDetails, which guarantees a FolderTreeDetails entry. A
 * null payload sends nothing, and exceptions are answered with the shared data-migration exception
 * response.
 */
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.Apis.CDM
{
    /// <summary>
    /// Class that entertains UI request for Folder Tree Details.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class MigrationInfoUIFolderTreeDetailsResponseApi : BaseHandler
    {
        /// <summary>
        /// Logger Reference
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(MigrationInfoUIFolderTreeDetailsResponseApi));

        /// <summary>
        /// Parameterized constructor to connect objects of a class with message router.
        /// </summary>/// <param name="messageRouterManager">Message router manager reference</param>
        public MigrationInfoUIFolderTreeDetailsResponseApi(IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {
        }

        /// <summary>
        /// Method to handle the MigrateInfoSelect FolderTreeDetails.
        /// </summary>
        /// <param name="message">UI Response message.</param>
        public override void Invoke(MessageResponse message)
        {
            try
            {
                BaseModel response = null;
                if (message.ResponseData != null)
                {
                    response = UiPluginHelper.FormBaseModelReponseToUI(new CommandMapping()
                    {
                        MessageID = UIAgentCommandMapping.FolderTreeDetailsResponse.MessageID,
                        Command = UIAgentCommandMapping.FolderTreeDetailsResponse.Command
                    });

                    // A payload of another type makes this null, so reading FailureCode below
                    // throws and the catch sends the exception response.
                    FolderTreeDetailsList folderTreeDetails = message.ResponseData as FolderTreeDetailsList;
                    // Convert.ToInt32 accepts a numeric string or a boxed number. A null value
                    // converts to 0 and so takes the success branch. A non-numeric string throws
                    // FormatException and ends in the catch.
                    if (Convert.ToInt32(folderTreeDetails.FailureCode) != 0)
                    {
                        // On failure the tree itself is omitted, and the UI gets only these three
                        // error fields.
                        response.MessageHeader.Message.Add(ECdmRequestMessage.FailureCode.ToString(), folderTreeDetails.FailureCode);
                        response.MessageHeader.Message.Add(ECdmRequestMessage.Description.ToString(), folderTreeDetails.Description);
                        response.MessageHeader.Message.Add(EErrorDetails.ErrorCategory.ToString(), folderTreeDetails.ErrorCategory);
                    }
                    else
                    {
                        // The helper adds to the same response object and returns it, so the
                        // reassignment keeps the reference unchanged.
                        response = AddFolderTreeDetails(response, folderTreeDetails);
                    }

                    MessageRouter.SendMessageToExternalClient(response);
                }

                Logger.Info("Sucessfully send MigrationInfo folder tree details message to UI");
            }
            catch (Exception exception)
            {
                Logger.Error("Failed to send Migrationinfo Folder Tree Details response to UI " + exception.Message);
                BaseModel createExceptionResponseForCDM = UiPluginHelper.HandleDataMigrationExceptionFormUI();
                MessageRouter.SendMessageToExternalClient(createExceptionResponseForCDM);
            }
        }

        /// <summary>
        /// Add folder tree details to the response
        /// </summary>
        /// <param name="response">Response</param>
        /// <param name="folderTreeDetails">FolderTreeDetailsList</param>
        /// <returns>BaseModel</returns>
        private static BaseModel AddFolderTreeDetails(BaseModel response, FolderTreeDetailsList folderTreeDetails)
        {
            // Exactly one FolderTreeDetails entry is added in either branch, so the UI always
            // finds that key on the success path.
            if (folderTreeDetails.FolderTreeDetails != null)
            {
                response.MessageHeader.Message.Add(ECdmRequestMessage.FolderTreeDetails.ToString(), folderTreeDetails.FolderTreeDetails);
            }
            else
            {
                // A null tree is sent as a one-element list holding the name of the
                // NonUserCreatedFolder member. The UI therefore receives that marker string
                // instead of null.
                response.MessageHeader.Message.Add(ECdmRequestMessage.FolderTreeDetails.ToString(), new List<string>() { ECdmRequestMessage.NonUserCreatedFolder.ToString() });
            }

            return response;
        }
    }
}
