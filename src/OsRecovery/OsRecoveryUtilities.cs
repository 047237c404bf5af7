/*
 * Holds state and helpers shared by the OS recovery handlers of the UI plugin. Mutable static
 * properties carry the file version, size, progress, stage and launch context between calls. Two
 * static tables drive the responses. One maps API message ids to command mappings so error
 * callbacks can be built for a request. The other maps each recovery stage to the button and title
 * keys used to build header details. Builder methods create the callback BaseModel and its driver,
 * progress and header payloads. The installer method validates the plugin file's certificate, runs
 * it silently, and stores a setup failure in the UI app settings when the result code is 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.Utilities.Contracts;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.Plugin.UICore.DataStore;
using Torritix.DordeTor.Client.SecurityHelper;
using Torritix.DordeTor.Client.Logger;
using Microsoft.Extensions.DependencyInjection;
namespace Torritix.DordeTor.Client.Plugin.UICore.OsRecovery
{
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    internal static class OsRecoveryUtilities
    {

        /// <summary>
        /// The logger is created for OsRecoveryServiceStartProcessor, so entries from these helpers
        /// are logged under that type.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(OsRecoveryServiceStartProcessor));

        /// <summary>
        /// OSRecovery UI Version
        /// </summary>
        internal static string OSRecoveryFileVersion { get; set; } = "";

        /// <summary>
        /// OSRecovery UI File Size
        /// </summary>
        internal static string OSRecoveryFileSize { get; set; } = "";

        /// <summary>
        /// OsRecovery Progress Bar Status
        /// </summary>
        internal static bool IsOSRecoveryViewProgress { get; set; } = false;

        /// <summary>
        /// scan context of osrecovery
        /// </summary>
        internal static ELaunchContext OSRecoveryScanContext { get; set; } = ELaunchContext.ProductUI;

        /// <summary>
        /// Stage Of OsRecovery Back end
        /// </summary>
        internal static EOsRecoveryStage OsRecoveryStage { get; set; } = EOsRecoveryStage.Start;

        /// <summary>
        /// partition progress percentage
        /// </summary>
        internal static int PartitionProgress { get; set; } = 0;

        /// <summary>
        /// Install Progress count value
        /// </summary>
        internal static int InstallProgressCount { get; set; } = 4;
        internal static readonly string OSRecoveryPluginID = "4d0c52dc-a509-4597-a975-12363acb0e29";

        /// <summary>
        /// Sets MessageId Mapping Values for OSRecovery Plugin and their respective Command Mapping Table
        /// </summary>
        internal static Dictionary<EApiMessageId, CommandMapping> MessageMapping
        {
            get
            {
                // Returns the shared dictionary itself, not a copy, so a change made through it is
                // seen by every later lookup, including SendErrorRespose.
                return messageMapping;
            }
        }
        /// <summary>
        /// Only these five ids are mapped. SendErrorRespose sends an error callback only for them,
        /// and for any other id it just removes job details.
        /// </summary>
        private static Dictionary<EApiMessageId, CommandMapping> messageMapping = new()
        {
            { EApiMessageId.OsRecoveryInit, UIPluginCommandTable.OsRecoveryInitialization },
            { EApiMessageId.OsRecoveryTroubleShootScan, UIPluginCommandTable.OsRecoveryTroubleShoot },
            { EApiMessageId.OsRecoverySpaceCheck, UIPluginCommandTable.OsRecoverySpaceCheck },
            { EApiMessageId.OsRecoveryApplySnapShot, UIPluginCommandTable.OsRecoveryApplySnapShot },
            { EApiMessageId.OsRecoveryGetRestorePoints, UIPluginCommandTable.OsRecoveryRestorePoints }
        };

        /// <summary>
        /// Returns the shared stage table itself. Indexing it with a stage that has no entry throws
        /// KeyNotFoundException, so callers need TryGetValue for such stages.
        /// </summary>
        internal static Dictionary<EOsRecoveryStage, Tuple<string, string, bool, bool, string, string, string>> HeaderDetailsList
        {
            get
            {
                return headerDetailsList;
            }
        }
        /// <summary>
        /// Tuple layout, as read by FormHeaderDetails: primary label, secondary label, primary
        /// state, secondary state, title, first subtitle, second subtitle. For example, Scanning
        /// gives primary "Install" with state false, secondary "Cancel" with state true, title
        /// "H1_1002", subtitle "H2_1002", and an empty second subtitle.
        /// </summary>
        private static Dictionary<EOsRecoveryStage, Tuple<string, string, bool, bool, string, string, string>> headerDetailsList = new()
        {
            {EOsRecoveryStage.Start, new Tuple<string, string, bool, bool, string, string, string>("Install","Back",true,true,"H1_1001","H2_1008", "H3_1004")},
            {EOsRecoveryStage.Partitioning, new Tuple<string, string, bool, bool, string, string, string>("Install","Back",false,false,"H1_1007","H2_1001", "")},
            {EOsRecoveryStage.Scanning, new Tuple<string, string, bool, bool, string, string, string>("Install","Cancel",false,true,"H1_1002","H2_1002", "")},
            {EOsRecoveryStage.Downloading, new Tuple<string, string, bool, bool, string, string, string>("Install","Cancel",false,true,"H1_1002","H2_1003", "")},
            {EOsRecoveryStage.Installing, new Tuple<string, string, bool, bool, string, string, string>("Install","Cancel",false,false,"H1_1002","H2_1004", "")},
            {EOsRecoveryStage.Completed, new Tuple<string, string, bool, bool, string, string, string>("Home","None",true,false,"H1_1003","H2_1009", "H3_1003")},
            {EOsRecoveryStage.Failed, new Tuple<string, string, bool, bool, string, string, string>("GotIt","None",true,false,"H1_1004","H2_1007", "")},
            {EOsRecoveryStage.PartitionFailed, new Tuple<string, string, bool, bool, string, string, string>("GotIt","None",true,false,"H1_1004","H2_1005", "H3_1001")},
            {EOsRecoveryStage.Reboot, new Tuple<string, string, bool, bool, string, string, string>("RestartNow","RestartLater",true,true,"H1_1005","H2_1006", "")},
            {EOsRecoveryStage.Cancelled, new Tuple<string, string, bool, bool, string, string, string>("GotIt","None",true,false,"H1_1006","H2_1010", "H3_1002")},
        };

        /// <summary>
        /// Sets Error in UI for an OSRecovery Command received by Plugin 
        /// </summary>
        internal static void SendErrorRespose(IMessageRouterManager messageRouterManager, EApiMessageId apiMessageId, string errorNumber, string description)
        {
            // The message id selects the command name used for the callback. An id missing from
            // MessageMapping sends nothing to the UI.
            if (MessageMapping.TryGetValue(apiMessageId, out CommandMapping commandMapping))
            {
                BaseModel errorBasemodel = FormBaseModelReponseToUI(commandMapping.Command);

                if (errorBasemodel != null)
                {
                    // A false status together with ErrorDetails marks this callback as a failure
                    // for the UI, unlike the default true set in FormBaseModelReponseToUI.
                    errorBasemodel.MessageHeader.Status = false;
                    errorBasemodel.MessageHeader.ErrorDetails = new ErrorDetails()
                    {
                        ErrorNumber = errorNumber,
                        Description = description
                    };
                    messageRouterManager.SendMessageToExternalClient(errorBasemodel);
                }
            }
            // Runs whether or not a message was sent. It passes a null job id, so the cleanup is
            // keyed only by the API id.
            HandlerUtilities.RemoveJobDetailsOnCompletion(null, apiMessageId);
        }

        /// <summary>
        /// Creates BasiecModel for an OSRecovery Command received by Plugin 
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        internal static BaseModel FormBasicOsRecoveryInitResponse(string command)
        {
            // Builds the starting state for an initialization reply. Header, driver and progress
            // are present but null, internet status is true, operation status is "NotInitiated",
            // completed is false, and the stage is "Start".
            BaseModel basicOsRecoveryInitResponse = FormBaseModelReponseToUI(command);
            basicOsRecoveryInitResponse.MessageHeader.Status = true;
            // Replaces the empty dictionary from FormBaseModelReponseToUI. Add would throw on a
            // duplicate key, so each key appears only once here.
            basicOsRecoveryInitResponse.MessageHeader.Message = new Dictionary<string, object>();

            //Header Details
            basicOsRecoveryInitResponse.MessageHeader.Message.Add(EOsRecoveryMessage.HeaderDetails.ToString(), null);

            //driver details
            basicOsRecoveryInitResponse.MessageHeader.Message.Add(EOsRecoveryMessage.Driver.ToString(), null);

            //Install Progress
            basicOsRecoveryInitResponse.MessageHeader.Message.Add(EOsRecoveryMessage.InstallProgress.ToString(), null);

            // A constant true; this method makes no connectivity check.
            basicOsRecoveryInitResponse.MessageHeader.Message.Add(EOsRecoveryMessage.InternetStatus.ToString(), true);

            //OperationalStatus
            basicOsRecoveryInitResponse.MessageHeader.Message.Add(EOsRecoveryMessage.OperationStatus.ToString(), "NotInitiated");

            //OperationCompleted
            basicOsRecoveryInitResponse.MessageHeader.Message.Add(EOsRecoveryMessage.OperationCompleted.ToString(), false);

            //OperationState
            basicOsRecoveryInitResponse.MessageHeader.Message.Add(EOsRecoveryMessage.OperationStage.ToString(), "Start");

            return basicOsRecoveryInitResponse;
        }


        /// <summary>
        /// Form Driver Details to project to UI when Install or other progress related changes happen at Back end
        /// </summary>
        /// <param name="FileSize"></param>
        /// <param name="Version"></param>
        /// <param name="driverStatus"></param>
        /// <returns></returns>
        internal static Driver FormDriverDetails(string FileSize, string Version, EDriverStatus driverStatus)
        {
            // The driver name is fixed. Status is the enum member's name as text, so the UI
            // receives a string rather than a number.
            return new Driver()
            {
                Name = "DordeTor OS Recovery",
                FileSize = FileSize,
                Version = Version,
                Status = driverStatus.ToString()
            };
        }

        /// <summary>
        /// Form Progress Details to project to UI when Install or other progress related changes happen at Back end
        /// </summary>
        /// <param name="currValue"></param>
        /// <param name="maxValue"></param>
        /// <param name="currentItemSize"></param>
        /// <param name="totalItemSize"></param>
        /// <param name="currentStep"></param>
        /// <param name="totalSteps"></param>
        /// <returns></returns>
        internal static InstallProgress FormProgressDetails(long currValue, long maxValue, string currentItemSize, string totalItemSize,
            string currentStep, string totalSteps = "4")
        {
            // TotalSteps defaults to "4" as a string. It is independent of InstallProgressCount,
            // even though both start at 4.
            return new InstallProgress()
            {
                CurrValue = currValue,
                MaxValue = maxValue,
                CurrentItemSize = currentItemSize,
                TotalItemSize = totalItemSize,
                CurrentStep = currentStep,
                TotalSteps = totalSteps
            };
        }

        /// <summary>
        /// Form Header Details to project to UI for the current stage
        /// </summary>
        /// <param name="headerDetails"></param>
        /// <returns></returns>
        internal static HeaderDetails FormHeaderDetails(Tuple<string, string, bool, bool, string, string, string> headerDetails)
        {
            // Copies the tuple positions one to one into the header fields, in the order
            // documented at the stage table.
            return new HeaderDetails()
            {
                PrimaryButtonLabel = headerDetails.Item1,
                SecondaryButtonLabel = headerDetails.Item2,
                PrimaryButtonState = headerDetails.Item3,
                SecondaryButtonState = headerDetails.Item4,
                Title = headerDetails.Item5,
                SubTitle1 = headerDetails.Item6,
                SubTitle2 = headerDetails.Item7
            };
        }

        /// <summary>
        /// Form FreeSpace To be projected to UI
        /// </summary>
        /// <returns></returns>
        internal static double GetFreeSpaceFromDrive()
        {
            // Holds the free-space result, which stays 0 when anything below throws.
            double freeSpace;
            try
            {
                // Measures the drive holding the Windows system directory, which need not be C:
                // so the variable is named systemDrive.
                string drivename = Path.GetPathRoot(Environment.SystemDirectory);
                // Path.GetPathRoot returns the root of the system directory path, for example
                // "C:\\", which is what DriveInfo expects.
                DriveInfo systemDrive = new DriveInfo(drivename);
                // TotalFreeSpace is the drive's whole free space, ignoring any per-user quota. The
                // byte count is passed to BytesToSize with KB and GB unit arguments before being
                // returned.
                freeSpace = Convert.ToDouble(systemDrive.TotalFreeSpace).BytesToSize(ExtensionUtility.SizeUnits.KB, ExtensionUtility.SizeUnits.GB);
            }
            catch (Exception ex)
            {
                // Any failure yields 0, which the caller cannot tell apart from a full drive.
                freeSpace = 0;
                Logger.Error("Exception occurred while Processing GetFreeSpace: " + ex.Message);
            }
            return freeSpace;
        }

        /// <summary>
        /// Create a Basemodel to report Back to UI
        /// </summary>
        /// <returns></returns>
        internal static BaseModel FormBaseModelReponseToUI(string command)
        {
            // Builds a callback that goes from External to SAUIPlugIn with no acknowledgement, a
            // fixed MessageID "OsRecovery", and the caller's command. Empty Progress and Message
            // dictionaries let callers add entries without null checks.
            return new BaseModel()
            {
                MetaData = new MetaData()
                {
                    AckRequired = false,
                    MessageType = EMessageType.Callback,
                    Target = EClientSource.SAUIPlugIn,
                    Source = EClientSource.External,
                    Version = "1.0.0"
                },

                MessageHeader = new MessageHeader()
                {
                    MessageID = "OsRecovery",
                    Command = command,
                    Status = true,
                    Progress = new Dictionary<string, object>(),
                    Message = new Dictionary<string, object>()
                }
            };
        }




        /// <summary>
        /// Install/Update OSRecovery plugin
        /// </summary>
        internal static int InstallOSRecoveryPlugin()
        {
            // Services are taken straight from the plugin's dependency container. The data store
            // and install-directory reads below sit outside the try, so their exceptions reach the
            // caller instead of being logged here.
            var pluginResolver = UIPlugin.DependencyContainer.GetService<IPluginResolver>();
            Logger.Info("Install OSRecovery Plugin started");
            var centralDataStore = pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            var agentInstallDir = centralDataStore.GetInstallDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult().InstallDir;

            // Starts at 1 and stays 1 when the certificate check fails or an exception occurs
            // before StartProcess returns. That value triggers the failure setting saved below.
            int returncode = 1;
            // The installer runs without UI and without an automatic restart.
            string arguments = "/silent /norestart";
            try
            {
                var certUtility = UIPlugin.DependencyContainer.GetService<ICertificateUtility>();
                string downloadedFile = FolderPath.GetExecutableFilePath(EFeaurePath.OSR_UIPLUGIN, agentInstallDir);
                // The certificate is checked before anything is executed. A failed check skips the
                // launch entirely.
                if (!certUtility.ValidateFileCertificate(downloadedFile, null))
                {
                    Logger.Error("OSRecoveryPlugin certificate validation failed. Not proceeding further");
                }
                else
                {
                    var serviceWindowLauncher = UIPlugin.DependencyContainer.GetService<IServiceWindowLauncher>();
                    // The process is started through the service window launcher, and its exit
                    // code becomes the method's result.
                    returncode = serviceWindowLauncher.StartProcess(downloadedFile, arguments, true, null, null);
                    // Codes 0 and 3010 pass silently, 1641 is accepted without an error log, and
                    // every other code is logged as a failure.
                    switch (returncode)
                    {
                        case 0:
                        case 3010:
                            break;
                        default:
                            if (returncode != 1641)
                            {
                                Logger.Error($"OSRecoveryPlugin install/upgrade failed with error code: {returncode}");
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error Occured installing/updating OSRecovery Plugin. " + ex.Message);
            }
            //If the install/update process returned failure, then store the setup status as failure in appsettings.
            //So the UI will get Setup status failure in InitializationComplete.
            if (returncode == 1)
            {
                var uiDatastore = UIPlugin.DependencyContainer.GetService<IUIDataAccess>();
                // The value is saved under the OsRecoverySetUpStatus key, where the initialization
                // flow reads it to report the failure to the UI.
                uiDatastore.SaveAppSettingValue(EUiAppsetting.OsRecoverySetUpStatus.ToString(), EOsRecoverySetupReq.PluginInstallFailure.ToString());
            }
            Logger.Info($"Install OSRecovery Plugin Ended with exit code {returncode}");
            // The raw exit code is returned unchanged, so callers see 3010 or 1641 as well as 0.
            return returncode;
        }

    }
}
