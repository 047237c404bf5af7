/*
 * Turns migration progress events from the agent into UI messages. Invoke matches the payload
 * against four event data types. Each match calls a Construct method, which sets the command for
 * that event on a shared CommandMapping, builds the base model and adds the event's fields. Invoke
 * then sends the resulting model through the router. Exceptions are logged and answered with the
 * data migration error model.
 */
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.DataMigration;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using System;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.CDM.Apis
{
    /// <summary>
    /// <see cref="MigrationStatusApi"/> class is responsible to post an event generated i.e. migration status back to ui.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class MigrationStatusApi : BaseHandler
    {
        private readonly ILogger Logger = LogManager.GetLogger(typeof(MigrationStatusApi));

        /// <summary>
        /// initializes MigrationStatusApi of <see cref="MigrationStatusApi" />
        /// </summary>
        /// <param name="messageRouterManager">used to send the received message from agent to UI.Since messagerouter publishes the message to all listeners.In this case UI is listening to message</param>
        public MigrationStatusApi(IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {

        }

        /// <summary>
        /// Method to publish the message to UI
        /// </summary>
        /// <param name="message"></param>
        public override void Invoke(MessageResponse message)
        {
            try
            {
                CommandMapping commandMapping = new CommandMapping();
                BaseModel baseModel = null;

                // Each `as` gives null unless the payload is of that type, so usually at most one
                // of these four is set.
                MigrationEstimatedTimeResponseData migrationEstimatedTimeResponseData = message.ResponseData as MigrationEstimatedTimeResponseData;
                MigrationStartData migrationStartData = message.ResponseData as MigrationStartData;
                MigrationStatusData migrationStatusData = message.ResponseData as MigrationStatusData;
                MigrationCompleteOnTargetData migrationCompleteOnTargetData = message.ResponseData as MigrationCompleteOnTargetData;

                if (message.ResponseData != null)
                {
                    // The checks are separate ifs, not else-ifs, and each one assigns baseModel.
                    // If a payload matched more than one type, the model from the last match would
                    // be the one sent.
                    if (migrationEstimatedTimeResponseData != null)
                    {
                        baseModel = ConstructMigrationEstimatedTimeResponse(commandMapping, migrationEstimatedTimeResponseData);
                    }
                    if (migrationStartData != null)
                    {
                        baseModel = ConstructMigrationStartResponse(commandMapping, migrationStartData);
                    }
                    if (migrationStatusData != null)
                    {
                        baseModel = ConstructMigrationStatusResponse(message, commandMapping, migrationStatusData);
                    }
                    if (migrationCompleteOnTargetData != null)
                    {
                        baseModel = ConstructMigrationCompleteOnTargetResponse(commandMapping, migrationCompleteOnTargetData);
                    }
                }
                // baseModel is still null when ResponseData is null or matches none of the four
                // types, and that null is passed to the router as it is.
                MessageRouter.SendMessageToExternalClient(baseModel);
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to send Migration Status response to UI " + ex.Message);
                // The fallback model is built fresh, so nothing from a half-built event model
                // reaches the UI.
                BaseModel baseModel = UiPluginHelper.HandleDataMigrationExceptionFormUI();
                MessageRouter.SendMessageToExternalClient(baseModel);
            }
        }

        /// <summary>
        /// Constructs Migration estimated response
        /// </summary>
        /// <param name="commandMapping">commandMapping</param>
        /// <param name="migrationEstimatedTimeResponseData">migrationEstimatedTimeResponseData</param>
        private BaseModel ConstructMigrationEstimatedTimeResponse(CommandMapping commandMapping, MigrationEstimatedTimeResponseData migrationEstimatedTimeResponseData)
        {
            // This writes into the CommandMapping that Invoke passed in, and
            // FormBaseModelReponseToUI reads it on the next line. The mapping's fields decide
            // which UI command the model carries.
            commandMapping.MessageID = UIAgentCommandMapping.MigrationEstimatedTimeResponse.MessageID;
            commandMapping.Command = UIAgentCommandMapping.MigrationEstimatedTimeResponse.Command;
            BaseModel baseModel = UiPluginHelper.FormBaseModelReponseToUI(commandMapping);
            // Only AverageTransferSpeed is forwarded, under the EstimatedDetails key; no other
            // field of the estimate data is sent.
            baseModel.MessageHeader.Message.Add(ECdmRequestMessage.EstimatedDetails.ToString(), migrationEstimatedTimeResponseData.AverageTransferSpeed);
            // The message is actually sent later, in Invoke, so this line is logged before the
            // send and also when that send fails.
            Logger.Info("Sucessfully sent Migration EstimatedTimeResponse message to UI");
            return baseModel;
        }

        /// <summary>
        /// Constructs Migration start response
        /// </summary>
        /// <param name="commandMapping">commandMapping</param>
        /// <param name="migrationStartData">migrationStartData</param>
        private BaseModel ConstructMigrationStartResponse(CommandMapping commandMapping, MigrationStartData migrationStartData)
        {
            commandMapping.MessageID = UIAgentCommandMapping.MigrationUIStart.MessageID;
            commandMapping.Command = UIAgentCommandMapping.MigrationUIStart.Command;
            BaseModel baseModel = UiPluginHelper.FormBaseModelReponseToUI(commandMapping);
            // The error-list key is present only when the list is non-null, so the UI has to treat
            // a missing key as "no start errors".
            if(migrationStartData.MigrationStartErrorList != null)
            {
                // The key is a string literal rather than an enum name, unlike the other entries.
                baseModel.MessageHeader.Message.Add("MigrationStartErrorList", migrationStartData.MigrationStartErrorList);
            }
            baseModel.MessageHeader.Message.Add(ECdmRequestMessage.MigrationCategory.ToString(), migrationStartData.MigrationCategory);
            // The start message is marked as an event; the estimated-time and status messages keep
            // the message type set by FormBaseModelReponseToUI.
            baseModel.MetaData.MessageType = EMessageType.Event;
            Logger.Info("Sucessfully sent Migration Start message to UI");
            return baseModel;
        }

        /// <summary>
        /// Constructs Migration status response
        /// </summary>
        /// <param name="message">message</param>
        /// <param name="commandMapping">commandMapping</param>
        /// <param name="migrationStatusData">migrationStatusData</param>
        private BaseModel ConstructMigrationStatusResponse(MessageResponse message, CommandMapping commandMapping, MigrationStatusData migrationStatusData)
        {
            commandMapping.MessageID = UIAgentCommandMapping.MigrationStatus.MessageID;
            commandMapping.Command = UIAgentCommandMapping.MigrationStatus.Command;
            BaseModel baseModel = UiPluginHelper.FormBaseModelReponseToUI(commandMapping);
            // Progress is reported against a fixed maximum of 100. For example, a message.Progress
            // of 42 reaches the UI as CurrValue 42 and MaxValue 100. The Progress dictionary must
            // already exist after FormBaseModelReponseToUI.
            baseModel.MessageHeader.Progress.Add("CurrValue", message.Progress);
            baseModel.MessageHeader.Progress.Add("MaxValue", 100);
            // These three entries copy the status data as is; the setting and common-file progress
            // values are not scaled against MaxValue.
            baseModel.MessageHeader.Message.Add(ECdmRequestMessage.MigrationId.ToString(), migrationStatusData.MigrationId);
            baseModel.MessageHeader.Message.Add(ECdmRequestMessage.SettingMigrationProgress.ToString(), migrationStatusData.SettingMigrationProgress);
            baseModel.MessageHeader.Message.Add(ECdmRequestMessage.CommonFileProgress.ToString(), migrationStatusData.CommonFileProgress);
            Logger.Info("Sucessfully sent Migration Status message to UI");
            return baseModel;
        }

        /// <summary>
        /// Constructs Migration complete on target response
        /// </summary>
        /// <param name="commandMapping">commandMapping</param>
        /// <param name="migrationCompleteOnTargetData">migrationCompleteOnTargetData</param>
        private BaseModel ConstructMigrationCompleteOnTargetResponse(CommandMapping commandMapping, MigrationCompleteOnTargetData migrationCompleteOnTargetData)
        {
            commandMapping.MessageID = UIAgentCommandMapping.MigrationCompleteOnTarget.MessageID;
            commandMapping.Command = UIAgentCommandMapping.MigrationCompleteOnTarget.Command;
            BaseModel baseModel = UiPluginHelper.FormBaseModelReponseToUI(commandMapping);
            // When completion data is attached, the whole Progress section is removed from the
            // header. Otherwise the default Progress from FormBaseModelReponseToUI stays. The
            // completion data itself is not copied into the message.
            if (migrationCompleteOnTargetData.ResponseDataForMigrationComplete != null)
            {
                baseModel.MessageHeader.Progress = null;
            }
            // The completion Result goes to the UI under the IsSuccess key.
            baseModel.MessageHeader.Message.Add(ECdmRequestMessage.IsSuccess.ToString(), migrationCompleteOnTargetData.Result);
            Logger.Info("Sucessfully sent Migration CompleteOnTarget message to UI");
            return baseModel;
        }
    }
}
