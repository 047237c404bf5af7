/*
 * Turns scan and DIY progress and error responses, which arrive as MessageResponse objects, into
 * BaseModel command messages for the UI and passes them to the message router. Each public entry
 * point first checks that the response data is SreResponseData. It then builds metadata marked as
 * coming from the data source with no acknowledgement, fills a MessageHeader whose ID, command,
 * progress and message dictionary depend on the scan name and command, and sends it. The error
 * path also renames quick and driver scans and can send the same response a second time as
 * FixUIStatus. It then records the error code with the run-all scan helper, replaces the shared
 * static diagnostic scan information and asks the UI plugin helper for the final message.
 */
using Torritix.DordeTor.Client.DiagsHelper;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers.RunAll;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.SoftwareDiagnostics
{
    /// <summary>
    /// All members are static and the class keeps no state apart from its logger; the platform
    /// attribute makes the platform analyzer flag calls from code not marked for Windows.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public static class SoftwareDiagsHelper
    {
        #region Member Variables
        /// <summary>
        /// ILogger instance to log information to the log files
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(SoftwareDiagsHelper));
        #endregion

        #region Public Methods
        /// <summary>
        /// method to handle UI progress messages
        /// </summary>
        /// <param name="message"></param>
        /// <param name="messageRouter"></param>
        public static void SendProgressMessageToUI(MessageResponse message, IMessageRouterManager messageRouter)
        {
            // Response data of any other type is dropped without a log line and nothing is sent.
            if (message.ResponseData is SreResponseData progressMessage)
            {
                Logger.Info($"Sending message {progressMessage.ScanName} -> {progressMessage.Command} to the UI");
                // Used only by the two command checks below, which ignore case; the scan name and
                // message ID checks in this method are case-sensitive.
                StringComparison stringComparisonType = StringComparison.InvariantCultureIgnoreCase;
                // Progress starts as total 100 plus the response's own percentage, e.g.
                // message.Progress of 40 gives {TOTALTASKPERCENT: 100, TASKPERCENT: 40}; the DIY
                // and scan-and-remediation branches below clear it again. The message ID is an
                // enum name derived from the request, which the software apps check below compares
                // against.
                BaseModel response = new BaseModel
                {
                    MetaData = new MetaData
                    {
                        AckRequired = false,
                        MessageType = EMessageType.command,
                        Target = EClientSource.UI,
                        Source = EClientSource.DataSource,
                        Version = "1.0.0"
                    },

                    MessageHeader = new MessageHeader
                    {
                        MessageID = HandlerUtilities.GetApiMessageIdFromRequestId(message).ToString(),
                        Command = progressMessage.Command,
                        Status = true,
                        Progress = new Dictionary<string, object>
                        {
                            { ESreResponseKeys.TOTALTASKPERCENT.ToString(), 100 },
                            { ESreResponseKeys.TASKPERCENT.ToString(), message.Progress }
                        }
                    }
                };

                // StartsWith is called on ScanName, so it must be set; the test is case-sensitive,
                // so a name such as "diy13" takes the non-DIY branch.
                if (progressMessage.ScanName.StartsWith("DIY"))
                {
                    // Clean files (DIY13), tune performance (DIY15) and security (DIY6) fill Message; any
                    // other DIY name leaves Message unset and sends only metadata and command.
                    PopulateDIYSummaryData(progressMessage, response);
                    // DIY updates carry their results in Message only, so the percentage
                    // dictionary built above is dropped.
                    response.MessageHeader.Progress = null;
                }
                else
                {
                    // Only the software apps scan splits by command; every other non-DIY scan gets
                    // the same six-key message as that scan's default branch.
                    if (response.MessageHeader.MessageID.Equals(EApiMessageId.SoftwareAppsScan.ToString()))
                    {
                        // Remediation updates send three keys: the current task, the reboot flag
                        // and the PUP name being handled.
                        if (response.MessageHeader.Command.Equals(ESreResponseKeys.remediation.ToString(), stringComparisonType))
                        {
                            response.MessageHeader.Message = new Dictionary<string, object>
                            {
                                { ESreResponseKeys.CURRENTTASK.ToString(), progressMessage.CurrentTask },
                                { ESreResponseKeys.RebootRequired.ToString(), progressMessage.RebootRequired },
                                { ESreResponseKeys.CURRENTPUPNAME.ToString(), progressMessage.CurrentPUPName }
                            };
                        }
                        else if (response.MessageHeader.Command.Equals(ESreResponseKeys.scanandremediation.ToString(), stringComparisonType))
                        {
                            // Both dictionaries are cleared, so the UI receives only the message
                            // ID, the command and Status true.
                            response.MessageHeader.Message = null;
                            response.MessageHeader.Progress = null;
                        }
                        else
                        {
                            response.MessageHeader.Message = new Dictionary<string, object>
                            {
                                { ESreResponseKeys.CURRENTTASK.ToString(), progressMessage.CurrentTask },
                                { ESreResponseKeys.ScanName.ToString(), progressMessage.ScanName },
                                { ESreResponseKeys.INFO.ToString(), progressMessage.Info },
                                { ESreResponseKeys.RebootRequired.ToString(), progressMessage.RebootRequired },
                                { ESreResponseKeys.ScanStage.ToString(), progressMessage.ScanStage },
                                { ESreResponseKeys.StageStatus.ToString(), progressMessage.StageStatus }
                            };
                        }
                    }
                    else
                    {
                        // Same six keys as the software apps default branch above.
                        response.MessageHeader.Message = new Dictionary<string, object>
                            {
                                { ESreResponseKeys.CURRENTTASK.ToString(), progressMessage.CurrentTask },
                                { ESreResponseKeys.ScanName.ToString(), progressMessage.ScanName },
                                { ESreResponseKeys.INFO.ToString(), progressMessage.Info },
                                { ESreResponseKeys.RebootRequired.ToString(), progressMessage.RebootRequired },
                                { ESreResponseKeys.ScanStage.ToString(), progressMessage.ScanStage },
                                { ESreResponseKeys.StageStatus.ToString(), progressMessage.StageStatus }
                            };
                    }

                }

                // Sent exactly once, whichever branch filled the header.
                messageRouter.SendMessageToExternalClient(response);
            }
        }

        /// <summary>
        /// Send the Optimize Network DIY status to the UI;
        /// known DIY failure codes are sent with the Error command
        /// </summary>
        /// <param name="message"></param>
        /// <param name="messageRouter"></param>
        public static void SendOptimizeNetworkDIYProgressMessageToUI(MessageResponse message, IMessageRouterManager messageRouter)
        {
            if (message.ResponseData is SreResponseData progressMessage)
            {
                // This header gets no Progress dictionary, unlike the general progress path.
                BaseModel response = new BaseModel
                {
                    MetaData = new MetaData
                    {
                        AckRequired = false,
                        MessageType = EMessageType.command,
                        Target = EClientSource.UI,
                        Source = EClientSource.DataSource,
                        Version = "1.0.0"
                    }
                };
                // serviceMessageContent and response are the same object, so the header set here
                // and the later command change through messageHeader all end up in the message
                // that is sent.
                BaseModel serviceMessageContent = response;

                serviceMessageContent.MessageHeader = new MessageHeader
                {
                    MessageID = UIPluginCommandTable.DIY1SuccessHandler.MessageID,
                    Command = progressMessage.Command,
                    Status = true
                };
                MessageHeader messageHeader = serviceMessageContent.MessageHeader;
                

                // Only the Info value is forwarded; scan results and percentages are not.
                messageHeader.Message = new Dictionary<string, object>
                {
                    { ESreResponseKeys.INFO.ToString(), progressMessage.Info }
                };
                // Example: Info "DIY002" sends Command "Error", while Info "DIY003" or a null Info
                // keeps the incoming command. The match is exact and case-sensitive.
                string commandKey = progressMessage.Info is "DIY001" or "DIY002" or "DIY1.7"
                    ? "Error"
                    : serviceMessageContent.MessageHeader.Command;
                messageHeader.Command = commandKey;
                // The log shows the incoming command, not the "Error" replacement.
                Logger.Info($"Sending message {serviceMessageContent.MessageHeader.MessageID} -> {progressMessage.Command} to the UI");
                messageRouter.SendMessageToExternalClient(serviceMessageContent);
            }
        }
        /// <summary>
        /// Sends DIY20 updates under a fixed message ID and command, carrying only Info; the
        /// incoming command is used only to filter out ScanUIStatus messages, and that comparison
        /// is exact and case-sensitive.
        /// </summary>
        public static void SendDIY20ProgressMessageToUI(MessageResponse message, IMessageRouterManager messageRouter)
        {
            SreResponseData progressMessage = message.ResponseData as SreResponseData;

            if (progressMessage != null && progressMessage.Command == "ScanUIStatus")
            {
                //return when internal messages get passed 
                return;
            }
            Logger.Debug("SendDIY20ProgressMessageToUI is called.");

            // When the response data is not SreResponseData, the debug line above is still written
            // but nothing is sent.
            if (progressMessage != null)
            {
                BaseModel response = new BaseModel
                {
                    MetaData = new MetaData
                    {
                        AckRequired = false,
                        MessageType = EMessageType.command,
                        Target = EClientSource.UI,
                        Source = EClientSource.DataSource,
                        Version = "1.0.0"
                    },

                    MessageHeader = new MessageHeader
                    {
                        MessageID = "DIY20",
                        Command = "TroubleshootNetwork",
                        Status = true,
                        Message = new Dictionary<string, object>
                            {
                                { ESreResponseKeys.INFO.ToString(), progressMessage.Info },
                            }
                    }
                };
                Logger.Info($"Sending message {response.MessageHeader.MessageID} -> {response.MessageHeader.Command} to the UI");
                messageRouter.SendMessageToExternalClient(response);
            }
        }

        /// <summary>
        /// To get error details and send the same to UI
        /// </summary>
        /// <param name="messageRouter"></param>
        /// <param name="initExtensionHelper"></param>
        /// <param name="pluginResolver"></param>
        /// <param name="message"></param>
        public static void SendErrorMessageToUI(IMessageRouterManager messageRouter, IInitExtensionHelper initExtensionHelper, IPluginResolver pluginResolver, MessageResponse message)
        {
            if (message.ResponseData is SreResponseData errorMessage)
            {
                // ErrorDetails is read here without a null check, so an error response must carry
                // it.
                Logger.Info($"Sending error message for {errorMessage.ScanName} -> {errorMessage.Command} " +
                    $"to the UI with error code : {message.ErrorDetails.Code} and message : {message.ErrorDetails.Description}");
                // Quick and driver scan errors are reported under the DordeTorScan name. This
                // renames the caller's response data in place, so the error code stored below is
                // also filed under that name.
                if (errorMessage.ScanName == ESoftwareScanType.QuickScan.ToString() || errorMessage.ScanName == ESoftwareScanType.DriverScan.ToString())
                {
                    errorMessage.ScanName = ESoftwareScanType.DordeTorScan.ToString();
                }

                // Built after the rename, so quick and driver scan errors go out with MessageID
                // "DordeTorScan".
                BaseModel response = CreateErrorResponse(message, errorMessage);
                messageRouter.SendMessageToExternalClient(response);

                // Example: a quick scan error with command "Start" leaves CreateErrorResponse as
                // MessageID "DordeTorScan" with Command "ScanUIStatus" and is sent; it then
                // matches here, so the same response object is changed to "FixUIStatus" and sent
                // again. DIY errors never match, because CreateErrorResponse gives them
                // TroubleshootNetwork or UITroubleshootComplete.
                if(IsSendErrorWithFixUIStatusAsCommand(response))
                {
                    response.MessageHeader.Command = "FixUIStatus";
                    messageRouter.SendMessageToExternalClient(response);
                }

                //  Send scan error code to ScanDriver UI - DordeTor Home View.
                IRunAllScanHelper runAllScanHelper = UIServiceContainer.InitializeDependencies.GetService<IRunAllScanHelper>();
                // The code is stored as a string under the scan name as it stands after the
                // rename.
                runAllScanHelper.SetScanErrorCode(errorMessage.ScanName, message.ErrorDetails.Code.ToString());

                // Replaces the shared static value with a new object whose only set part is the
                // alert status holding the error code, so anything stored there before is
                // discarded; this happens before the final message is requested.
                UIConstants.DiagnosticScanInformation = new DiagnosticScanInformation
                {
                    AlertFlowStatus = new AlertFlowStatus { TitleCode = message.ErrorDetails.Code, IsTitleBringsToNormal = false }
                };
                // Every valid error ends with a final InternalError message from the service
                // source, sent after the error message or messages above.
                UiPluginHelper.SendFinalMessageToUI(messageRouter, initExtensionHelper, pluginResolver, EOperationType.InternalError, EScanSource.Service);
            }
            else
            {
                // Nothing reaches the UI on this path.
                Logger.Error("Unable to send error message to the UI due to invalid response data");
            }
        }
        #endregion private Method
        /// <summary>
        /// create common error response
        /// </summary>
        /// <param name="message"></param>
        /// <param name="responseData"></param>
        /// <returns></returns>
        private static BaseModel CreateErrorResponse(MessageResponse message, SreResponseData responseData)
        {
            // Error responses always report Status false and 100 for both total and task progress,
            // and pass the caller's ErrorDetails object through unchanged. MessageID is the scan
            // name itself, not an API message ID.
            BaseModel response = new BaseModel
            {
                MetaData = new MetaData
                {
                    AckRequired = false,
                    MessageType = EMessageType.command,
                    Target = EClientSource.UI,
                    Source = EClientSource.DataSource,
                    Version = "1.0.0"
                },

                MessageHeader = new MessageHeader
                {
                    MessageID = responseData.ScanName,
                    Command = responseData.Command,
                    Status = false,
                    ErrorDetails = message.ErrorDetails,
                    Progress = new Dictionary<string, object>
                    {
                        { ESreResponseKeys.TOTALTASKPERCENT.ToString(), 100 },
                        { ESreResponseKeys.TASKPERCENT.ToString(), 100 }
                    }
                }
            };

            // Exact, case-sensitive match; any other command, e.g. "FixPup", is kept as it is.
            if (response.MessageHeader.Command.Equals("Start"))
            {
                response.MessageHeader.Command = "ScanUIStatus";
            }

            // Runs after the Start mapping and overrides the command for every DIY scan, so a DIY
            // "Start" error becomes TroubleshootNetwork for DIY20 and UITroubleshootComplete for
            // any other DIY name.
            if (responseData.ScanName.StartsWith("DIY"))
            {
                response.MessageHeader.Command = responseData.ScanName.Equals("DIY20") ? "TroubleshootNetwork" : "UITroubleshootComplete";
                // Every DIY error reports the same fixed Info code, whatever ErrorDetails holds.
                response.MessageHeader.Message = new Dictionary<string, object>
                    {
                        { ESreResponseKeys.INFO.ToString() , "DIY005" }
                    };
            }
            else
            {
                // Non-DIY scans get a fixed current-task marker instead of an Info code.
                response.MessageHeader.Message = new Dictionary<string, object>
                    {
                        { ESreResponseKeys.CURRENTTASK.ToString(), "SCANERROR" }
                    };
            }
            return response;
        }

        /// <summary>
        /// A common method for DIY scans to fetch scan result and send it to UI
        /// If a new scan is implemented, then the same should be added here
        /// </summary>
        /// <param name="sreResponseData"></param>
        /// <param name="response"></param>
        private static void PopulateDIYSummaryData(SreResponseData sreResponseData, BaseModel response)
        {
            // This TryParse overload is case-sensitive and needs an exact enum member name; a name
            // that matches no member leaves the header untouched, just like the default case.
            if (Enum.TryParse(sreResponseData.ScanName, out EApiMessageId apiMessageId))
            {
                switch (apiMessageId)
                {
                    // Each case accepts a descriptive enum name or a DIY name; from
                    // SendProgressMessageToUI only DIY-prefixed names reach this method, so the
                    // descriptive names match only for other callers.
                    case EApiMessageId.CleanHardDiskSpace or EApiMessageId.DIY13:
                        // Disk cleanup results: scanned and deleted file counts, scanned and
                        // recovered space, and their lists, plus the current task and Info.
                        response.MessageHeader.Message = new Dictionary<string, object>
                        {
                            { ESreResponseKeys.CURRENTTASK.ToString(), sreResponseData.CurrentTask },
                            { ESreResponseKeys.INFO.ToString(), sreResponseData.Info },
                            { ESreResponseKeys.SCANNEDFILES.ToString(), sreResponseData.ScannedFiles },
                            { ESreResponseKeys.DELETEDFILES.ToString(), sreResponseData.DeletedFiles },
                            { ESreResponseKeys.DELETEDFILESLIST.ToString(), sreResponseData.DeletedFilesList },
                            { ESreResponseKeys.SCANNEDSPACE.ToString(), sreResponseData.ScannedSpace },
                            { ESreResponseKeys.SPACERECOVERED.ToString(), sreResponseData.SpaceRecovered },
                            { ESreResponseKeys.SPACERECOVEREDLIST.ToString(), sreResponseData.SpaceRecoveredList }
                        };
                        break;
                    case EApiMessageId.OptimizeStartup or EApiMessageId.DIY15:
                        // Startup optimization results: how many optimizations were available and
                        // done, the list of those done, and Info; there is no current-task key
                        // here.
                        response.MessageHeader.Message = new Dictionary<string, object>
                        {
                            { ESreResponseKeys.INFO.ToString(), sreResponseData.Info },
                            { ESreResponseKeys.OPTIMIZATIONSAVAILABLE.ToString(), sreResponseData.OptimizationsAvailable },
                            { ESreResponseKeys.OPTIMIZATIONSDONE.ToString(), sreResponseData.OptimizationsDone },
                            { ESreResponseKeys.OPTIMIZATIONSDONELIST.ToString(), sreResponseData.OptimizationsDoneList }
                        };
                        break;
                    case EApiMessageId.AntiVirus or EApiMessageId.DIY6:
                        // Antivirus results: detected and removed counts for viruses and spyware,
                        // the reboot flag, the current task and Info.
                        response.MessageHeader.Message = new Dictionary<string, object>
                        {
                            { ESreResponseKeys.CURRENTTASK.ToString(), sreResponseData.CurrentTask },
                            { ESreResponseKeys.RebootRequired.ToString(), sreResponseData.RebootRequired },
                            { ESreResponseKeys.VIRUSFOUND.ToString(), sreResponseData.VirusDetected },
                            { ESreResponseKeys.VIRUSREMOVED.ToString(), sreResponseData.VirusDeleted },
                            { ESreResponseKeys.SPYWAREFOUND.ToString(), sreResponseData.SpywareDetected },
                            { ESreResponseKeys.SPYWAREREMOVED.ToString(), sreResponseData.SpywareDeleted },
                            { ESreResponseKeys.INFO.ToString(), sreResponseData.Info }
                        };
                        break;
                    default:
                        // Leaves Message as it was.
                        return;
                }
            }
        }

        /// <summary>
        /// Check for error messageHeader
        /// and determine fixUI command send
        /// fixUI for remediation to get display on UI
        /// </summary>
        /// <param name="errorMessage"></param>
        /// <returns>true</returns>
        private static bool IsSendErrorWithFixUIStatusAsCommand(BaseModel errorMessage)
        {
            // Both comparisons are exact and case-sensitive; since this runs on the output of
            // CreateErrorResponse, an incoming "Start" command already reads "ScanUIStatus" here.
            return (errorMessage.MessageHeader.Command.Equals("ScanUIStatus") || errorMessage.MessageHeader.Command.Equals("FixPup"));
        }
    }
}
