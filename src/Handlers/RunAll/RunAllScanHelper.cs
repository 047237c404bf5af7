/*
 * Runs a batch of diagnostic tile scans one after another for a single run-all request.
 * InitializeRunAll reads the requested component names, keeps the allowed ones in runAllScanList,
 * acknowledges the UI and starts the first tile. RunScanBasedOnTileInfo marks each tile InProgress
 * and sends it to the hardware, software or message-router path. The RunAllStepCompleted event
 * drives the rest: UiPluginHelper_RunAllStepCompleted marks the current tile Completed, advances
 * scanCounter and starts the next tile, or calls FlushState after the last tile or on
 * cancellation. The static UiPluginHelper.IsRunAllTriggered flag stays set for the whole run, and
 * FlushState clears it along with the stored request, counter and error codes.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.DordeTor.Client.Plugin.UICore.HardwareDiagnostics;
using System.Text.Json;
using Torritix.DordeTor.Client.Plugin.UICore.SoftwareDiagnostics;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.RunAll
{
    [SupportedOSPlatform("windows")]
    public class RunAllScanHelper : IRunAllScanHelper
    {
        /// <summary>
        /// Resolved again from the plugin resolver on every read, so it is null whenever the
        /// resolver returns no ICentralDataStore.
        /// </summary>
        public ICentralDataStore? CentralDataStore { get { return _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore; } }
        private readonly ILogger logger = LogManager.GetLogger(typeof(RunAllScanHelper));
        /// <summary>
        /// Tiles accepted for the current run, with their scan status. scanCounter indexes into its
        /// enumeration through ElementAt, and keys are only rebuilt in ProcessScanList and emptied
        /// in FlushState, while status changes go through the indexer.
        /// </summary>
        private readonly Dictionary<EUiTileName, ETileScanStatus> runAllScanList = new Dictionary<EUiTileName, ETileScanStatus>();
        /// <summary>
        /// Passcode page chosen from the scan source. It is set only when the request carries a
        /// PassCode, and otherwise it keeps its value from an earlier run.
        /// </summary>
        private TempAdminAccessPasscodePage pageName;
        /// <summary>
        /// Request that started the current run. CreateBaseModelRequest copies its parent-window
        /// and scan-source fields into every tile request, and FlushState sets it back to null.
        /// </summary>
        private BaseModel? _runAllmessage;
        /// <summary>
        /// Position of the tile now scanning within runAllScanList; ProcessScanList and FlushState
        /// reset it to zero.
        /// </summary>
        private int scanCounter = 0;
        private readonly IPluginResolver _pluginResolver;
        private readonly IHardwareDiagsProcessor _hardwareDiagsProcessor;
        private readonly ISoftwareDiagsInvokeProcessor _softwareDiagsInvokeProcessor;
        private readonly IMessageRouterManager _messageRouter;
        /// <summary>
        /// Names of the accepted tiles in run order, exposed through GetCurrentScanList.
        /// </summary>
        private readonly List<string> queuedTileNames = new List<string>();
        private readonly IInitExtensionHelper _initExtensionHelper;
        private readonly IUICoreProcessor _uiCoreProcessor;
        /// <summary>
        /// Passcode from the request. It is added to PCIDevice and DriverPack requests when the
        /// temporary admin session feature is on.
        /// </summary>
        private string passCode = string.Empty;
        /// <summary>
        /// Set when the request Type is Full. It selects FullScan instead of QuickScan for
        /// DriverPack, and FlushState clears it.
        /// </summary>
        private bool _fullScanRequested = false;
        /// <summary>
        /// Maps a scan name to its error description for the current run; it is cleared at the
        /// start of each run and in FlushState.
        /// </summary>
        private readonly Dictionary<string, string> scanerrorcode = new();        


        public RunAllScanHelper(IMessageRouterManager messageRouterManager, IPluginResolver pluginResolver, ISoftwareDiagsInvokeProcessor softwareDiagsInvokeProcessor,
            IHardwareDiagsProcessor hardwareDiagsProcessor, IInitExtensionHelper initExtensionHelper, IUICoreProcessor uiCoreProcessor)
        {
            _pluginResolver = pluginResolver;
            _messageRouter = messageRouterManager;
            _hardwareDiagsProcessor = hardwareDiagsProcessor;
            _softwareDiagsInvokeProcessor = softwareDiagsInvokeProcessor;
            _initExtensionHelper = initExtensionHelper;
            _uiCoreProcessor = uiCoreProcessor;
        }


        /// <summary>
        /// parse the BaseModel request and convert it to List for further processing .
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private static List<string> ParseComponentFieldFromList(BaseModel message)
        {
            // A message without a Component entry yields an empty list, so the run gets no tiles.
            List<string> rescomponentsData = new List<string>();
            if (message.MessageHeader.Message != null &&
                message.MessageHeader.Message.TryGetValue("Component", out var msgComponentRes))
            {
                // The stored value is a plain object, so it is serialized back to JSON and read as
                // a list of strings; for example, a JSON array ["SoftwareScan","TipsForYou"]
                // becomes a two-item list.
                rescomponentsData =
                    JsonSerializer.Deserialize<List<string>>(JsonSerializer.Serialize(msgComponentRes), options: null);
            }
            return rescomponentsData;
        }

        /// <summary>
        /// Converting the componentsRes data from string to EUiTileName
        /// </summary>
        /// <param name="componentsRes"></param>
        /// <returns></returns>
        private static EUiTileName GetCurrentEUiTileName(string componentsRes)
        {
            EUiTileName currentTileUi = EUiTileName.Undefined;
            // A name that matches no EUiTileName member stays Undefined, and SetrunAllScanList
            // skips it. The match is case-sensitive, and a numeric string also parses.
            if (Enum.TryParse<EUiTileName>(componentsRes, out var res))
            {
                currentTileUi = res;
            }
            return currentTileUi;
        }
        /// <summary>
        /// method to get runAllScanList
        /// </summary>
        /// <param name="rescomponentsData"></param>
        private void SetrunAllScanList(List<string> rescomponentsData)
        {
            // Runs first so that pageName reflects this request before the two feature checks
            // below use it. It reads _runAllmessage, which InitializeRunAll assigns before calling
            // ProcessScanList.
            GetPassCodeAndPageNameValues();
            runAllScanList.Clear();
            foreach (var res in rescomponentsData)
            {
                var currentTileUi = GetCurrentEUiTileName(res);                         
                bool isTileAllowed = false;

                // PCIDevice and DriverPack are added only when the temporary admin session check
                // allows them, through the isTileAllowed branch below. SoftwareScan,
                // ServiceHistory and TipsForYou are always added, and any other name is skipped.
                switch (currentTileUi)
                {
                    case EUiTileName.PCIDevice:
                        isTileAllowed = _uiCoreProcessor.IsFeatureEnabledDuringTemporaryAdminSession(EFeatureName.PCIDevice, ELaunchContext.RunAll, _runAllmessage, pageName);
                        break;
                    case EUiTileName.DriverPack:
                        isTileAllowed = _uiCoreProcessor.IsFeatureEnabledDuringTemporaryAdminSession(EFeatureName.DriverUpdate, ELaunchContext.RunAll, _runAllmessage, pageName);
                        break;
                    case EUiTileName.SoftwareScan:
                        runAllScanList.Add(EUiTileName.SoftwareScan, ETileScanStatus.Initial);
                        break;
                    case EUiTileName.ServiceHistory:
                        runAllScanList.Add(EUiTileName.ServiceHistory, ETileScanStatus.Initial);
                        break;
                    case EUiTileName.TipsForYou:
                        runAllScanList.Add(EUiTileName.TipsForYou, ETileScanStatus.Initial);
                        break;
                    default:
                        break;
                }
                // isTileAllowed stays false for the three tiles added directly, so this log reads
                // false for them even though they are queued.
                logger.Info($"Tile : {currentTileUi} | isAdminSession  : {isTileAllowed}");
                if (isTileAllowed)
                {                    
                    runAllScanList.Add(currentTileUi, ETileScanStatus.Initial);
                }
            }
        }
        /// <summary>
        /// method to initiate the RunAll scan.
        /// </summary>
        /// <param name="message"></param>
        public void InitializeRunAll(BaseModel message)
        {
            // Declared outside the try so that the catch block can report errors for whatever
            // tiles were requested.
            List<string> uiScanList = new List<string>();
            try
            {
                var centralDataStore = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
                // A run-all already in progress keeps its state; the new request is only refused.
                if (UiPluginHelper.IsRunAllTriggered)
                {
                    SendAckBackToUI(message, false);
                    logger.Info("DordeTor is busy with the other jobs. So, Unable to start the RunAll scan");
                    var _busyIotPlugin = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IIotPlugin)) as IIotPlugin;
                    _busyIotPlugin?.SendErrorMessageBackToIot();
                    return;
                }
                // Stored before ProcessScanList because GetPassCodeAndPageNameValues reads the
                // passcode and scan source from this field.
                _runAllmessage = message;
                UiPluginHelper.IsRunAllCancelled = false;
                // Returns the raw requested names, not only the accepted ones, and the error paths
                // below report against this list.
                uiScanList = ProcessScanList(message);

                if (UiPluginHelper.IsSystemStateFree(_pluginResolver, EOperationType.NONE))
                {
                    SendAckBackToUI(message, true);
                    // Removing before adding keeps exactly one subscription even if an earlier run
                    // left the handler attached, since delegates to the same method on the same
                    // instance compare equal.
                    UiPluginHelper.RunAllStepCompleted -= new UiPluginHelper.OnRunAllStepCompleted(UiPluginHelper_RunAllStepCompleted);
                    UiPluginHelper.RunAllStepCompleted += new UiPluginHelper.OnRunAllStepCompleted(UiPluginHelper_RunAllStepCompleted);
                    UiPluginHelper.IsRunAllTriggered = true;
                    _runAllmessage = message;
                    // A missing Type counts as Default. Only Full, in any letter case, requests a
                    // full driver scan; anything else leaves the quick scan.
                    if ((message.MessageHeader.Message.TryGetValue("Type", out object scanType) ? scanType.ToString() : "Default").EqualsIgnoreCase("Full"))
                    {
                        _fullScanRequested = true;
                    }

                    // Records the start of this run as a Unix timestamp before the first tile is
                    // dispatched.
                    centralDataStore!.SaveAppSettingValueAsync(EAppSetting.LastScanTime, DateTime.Now.ToUnixTimeStamp().ToString());
                    // With no accepted tiles, ElementAt throws here, and the catch block sends a
                    // failed acknowledgement and error codes for the requested names.
                    logger.Info($"Initiating scan for the tile: {runAllScanList.ElementAt(scanCounter).Key}");
                    logger.Debug($"Scan Counter Value: {scanCounter}");
                    // Starts only the first tile; later tiles start from
                    // UiPluginHelper_RunAllStepCompleted as each step reports completion.
                    RunScanBasedOnTileInfo();

                }
                else
                {
                    // The system is busy, so the request is refused, error codes are filled for
                    // every requested name, and FlushState sends the final message.
                    SendAckBackToUI(message, false);
                    logger.Info("DordeTor is busy with the other jobs. So, Unable to start the RunAll scan");
                    SendErrorResponseBackToUI(uiScanList);
                    var _agentIotPlugin = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IIotPlugin)) as IIotPlugin;

                    _agentIotPlugin?.SendErrorMessageBackToIot();
                }

            }
            catch (Exception ex)
            {
                SendAckBackToUI(message, false);
                logger.Error($"An internal error occurred while initiating the RunAll scan: {ex.Message}");
                SendErrorResponseBackToUI(uiScanList);
                var _agentIotPlugin = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IIotPlugin)) as IIotPlugin;

                _agentIotPlugin?.SendErrorMessageBackToIot();


            }
        }
        /// <summary>
        /// method to Sending feedback as an ack.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="isSuccess"></param>
        private void SendAckBackToUI(BaseModel message, bool isSuccess)
        {
            // The reply is built from the incoming request, and Status carries acceptance or
            // refusal.
            BaseModel responseToSend = BaseHandler.GetDefaultResponse(message);
            responseToSend.MessageHeader.Status = isSuccess;
            _messageRouter.SendMessageToExternalClient(responseToSend);
        }

        /// <summary>
        /// method to prepare the RunAll scan list
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private List<string> ProcessScanList(BaseModel message)
        {
            // SetrunAllScanList rebuilds the accepted tiles. Then the error codes and counter from
            // any earlier run are reset, and queuedTileNames is refilled in the same order as
            // runAllScanList.
            List<string> uiScanList = ParseComponentFieldFromList(message);
            SetrunAllScanList(uiScanList);
            GetScanErrorCode().Clear();

            scanCounter = 0;
            queuedTileNames.Clear();
            foreach (var item in runAllScanList)
            {
                queuedTileNames.Add(item.Key.ToString());
            }
            return uiScanList;
        }
        public List<string> GetCurrentScanList()
        {
            // Returns the field itself, so the caller sees the list as later runs rebuild it.
            return queuedTileNames;
        }
        public void SetScanErrorCode(string scanname, string errordesc)
        {
            logger.Info($"scan name is {scanname} and {errordesc} error...");
            // A HardwareScan error is kept only when DriverPack is part of this run, and every
            // other scan name is kept. For example, with only SoftwareScan queued, a HardwareScan
            // error is dropped while a SoftwareScan error is stored. TryAdd keeps the first
            // description recorded for each name.
            if (!scanname.EqualsAnyIgnoreCase("HardwareScan") ||
                (scanname.EqualsAnyIgnoreCase("HardwareScan") && runAllScanList.ContainsKey(EUiTileName.DriverPack)))
                scanerrorcode.TryAdd(scanname, errordesc);
        }
        public Dictionary<string, string> GetScanErrorCode()
        {
            return scanerrorcode;
        }

        private void GetPassCodeAndPageNameValues()
        {
            // Without a PassCode key, passCode and pageName keep whatever they held before.
            if (_runAllmessage?.MessageHeader?.Message?.ContainsKey("PassCode") != true)
                return;

            passCode = _runAllmessage?.MessageHeader?.Message?["PassCode"]?.ToString()!;
            var scanSource = UiPluginHelper.GetScansource(_runAllmessage!);
            // OneTouchDiagnose requests use the AutoDiag passcode page, and every other source
            // uses RunAll.
            pageName = scanSource == EScanSource.OneTouchDiagnose ? TempAdminAccessPasscodePage.AutoDiag : TempAdminAccessPasscodePage.RunAll;
            logger.Info($"Retrieved passCode for pageName :{pageName}");
        }

        private void SendMessageForEnablingTileToUI(EUiTileName tileName)
        {
            // Tells the UI which tile is starting; TotalTileCount and CurrentTile are always sent
            // as 0.
            BaseModel runItModel = new BaseModel()
            {
                MetaData = new()
                {
                    Source = EClientSource.DordeTorGUI,
                    Target = EClientSource.DordeTorUI,
                    Version = "1.0.0.0",
                    MessageType = EMessageType.UIFeedback,
                    AckRequired = false
                },
                MessageHeader = new()
                {
                    MessageID = "InitTile",
                    Command = "EnableUI",
                    Status = true,
                    Message = new()
                }
            };
            runItModel.MessageHeader.Message.Add("TileName", tileName.ToString());
            runItModel.MessageHeader.Message.Add("TotalTileCount", "0");
            runItModel!.MessageHeader.Message.Add("CurrentTile", "0");
            // EndTile names the last tile of the run and falls back to this tile when
            // runAllScanList is empty; with SoftwareScan and TipsForYou queued, both messages
            // carry TipsForYou.
            runItModel.MessageHeader.Message.Add(ERunAllKeys.EndTile.ToString(), runAllScanList.Count > 0 ? runAllScanList.Last().Key.ToString() : tileName.ToString());
            _messageRouter.SendMessageToExternalClient(runItModel);
        }
        private BaseModel CreateBaseModelRequest(EApiMessageId messageId, EApiCommand command)
        {
            logger.Info($"Creating scan request for {messageId} -> {command} ");
            BaseModel reqModel = new BaseModel();
            reqModel.MetaData = new()
            {
                Source = EClientSource.DordeTorUI,
                Target = EClientSource.DordeTorGUI,
                Version = "1.0.0.0",
                MessageType = EMessageType.UIFeedback,
                AckRequired = false,
                SessionSignature = _messageRouter.GetClientSession(EClientSource.DordeTorUI)
            };
            reqModel.MessageHeader = new()
            {
                MessageID = messageId.ToString(),
                Command = command.ToString(),
                Status = true,
                Message = new()
            };
            // Every tile request carries the parent process, window handle, chatbot flag and scan
            // source from the run-all message. This needs _runAllmessage to be set, which holds
            // only between InitializeRunAll and FlushState.
            reqModel.MessageHeader.Message.Add("ParentPID", DictionaryUtility.GetDictionaryKeyValue(_runAllmessage!.MessageHeader.Message!, "ParentPID"));
            reqModel.MessageHeader.Message.Add("ParentWindowHandle", DictionaryUtility.GetDictionaryKeyValue(_runAllmessage!.MessageHeader.Message!, "ParentWindowHandle"));
            reqModel.MessageHeader.Message.Add("ChatBot", DictionaryUtility.GetDictionaryKeyBooleanValue(_runAllmessage.MessageHeader.Message!, "ChatBot"));
            reqModel.MessageHeader.Message.Add("ScanSource", UiPluginHelper.GetScansource(_runAllmessage));
            return reqModel;
        }

        private void FlushState(bool isFinalResponseToBeSent = true)
        {
            // The scan source comes from _runAllmessage, so it is read before that field is
            // cleared below.
            var scanSource = UiPluginHelper.GetScansource(_runAllmessage!);
            UiPluginHelper.IsRunAllTriggered = false;
            // The final message goes out before the error codes are cleared further down.
            if (isFinalResponseToBeSent)
            {
                UiPluginHelper.SendFinalMessageToUI(_messageRouter, _initExtensionHelper, _pluginResolver, EOperationType.NONE, scanSource, true);
            }
            runAllScanList.Clear();
            _runAllmessage = null;
            // Unsubscribing stops later step events from reaching this instance until the next run
            // subscribes again.
            UiPluginHelper.RunAllStepCompleted -= new UiPluginHelper.OnRunAllStepCompleted(UiPluginHelper_RunAllStepCompleted);
            GetScanErrorCode().Clear();
            scanCounter = 0;
            _fullScanRequested = false;
        }


        private void UiPluginHelper_RunAllStepCompleted(bool isContinue, EOperationType operationType)
        {
            // A false isContinue or a set cancellation flag ends the run at once through
            // FlushState, which still sends the final message.
            if (isContinue && !UiPluginHelper.IsRunAllCancelled)
            {
                var item = runAllScanList.ElementAt(scanCounter);
                // Only a tile that RunScanBasedOnTileInfo marked InProgress is advanced; an event
                // that arrives while the current tile has any other status is ignored.
                if (item.Value == ETileScanStatus.InProgress)
                {
                    logger.Info($"Completed scan for the tile: {item.Key}");
                    runAllScanList[item.Key] = ETileScanStatus.Completed;
                    scanCounter++;
                    logger.Debug($"Scan Counter Value: {scanCounter}");
                    // With two tiles, the first event moves scanCounter from 0 to 1 and starts the
                    // second tile. The next event moves it to 2, which equals Count, so FlushState
                    // ends the run.
                    if (scanCounter < runAllScanList.Count)
                    {
                        logger.Info($"Initiating scan for the tile: {runAllScanList.ElementAt(scanCounter).Key}");
                        RunScanBasedOnTileInfo();
                    }
                    else
                    {
                        logger.Info("Scan completed for all the tiles");
                        FlushState();
                    }
                }
            }
            else
            {
                logger.Info("RunAll scan process has been cancelled or stopped by the user");
                FlushState();
            }
        }
        private void RunScanBasedOnTileInfo()
        {
            try
            {
                // Each case marks its tile InProgress before dispatching it, which lets the
                // completion handler accept the next step event for that tile.
                var currentTile = runAllScanList.ElementAt(scanCounter).Key;
                switch (currentTile)
                {
                    case EUiTileName.PCIDevice:
                        runAllScanList[EUiTileName.PCIDevice] = ETileScanStatus.InProgress;
                        SendMessageForEnablingTileToUI(EUiTileName.PCIDevice);
                        BaseModel reqModelhw = CreateBaseModelRequest(EApiMessageId.HardwareDiagnosticsDownloadAndExecute, EApiCommand.Invoke);
                        // PassCode is attached only when the temporary admin session feature is
                        // enabled. PCIDevice goes through the message router, not through the
                        // diagnostics processors.
                        if (UiPluginHelper.IsTemporaryAdminSessionFeatureEnabled(_pluginResolver))
                        {
                            reqModelhw.MessageHeader.Message!.Add("PassCode", passCode);
                        }
                        _messageRouter.ProcessExternalRequest(reqModelhw);
                        break;
                    case EUiTileName.DriverPack:
                        runAllScanList[EUiTileName.DriverPack] = ETileScanStatus.InProgress;
                        SendMessageForEnablingTileToUI(EUiTileName.DriverPack);
                        // DriverPack picks FullScan or QuickScan from _fullScanRequested and
                        // passes isAutoDiag as true when the scan source is OneTouchDiagnose.
                        BaseModel reqModelScan = CreateBaseModelRequest(EApiMessageId.DriversScanV2, _fullScanRequested ? EApiCommand.FullScan : EApiCommand.QuickScan);
                        bool isAutoDiag = UiPluginHelper.GetScansource(_runAllmessage) == EScanSource.OneTouchDiagnose ? true : false;
                        if (UiPluginHelper.IsTemporaryAdminSessionFeatureEnabled(_pluginResolver))
                        {
                            reqModelScan.MessageHeader.Message!.Add("PassCode", passCode);
                        }
                        _hardwareDiagsProcessor.ProcessRequest(reqModelScan,isAutoDiag);
                        break;
                    case EUiTileName.SoftwareScan:
                        runAllScanList[EUiTileName.SoftwareScan] = ETileScanStatus.InProgress;
                        SendMessageForEnablingTileToUI(EUiTileName.SoftwareScan);
                        // SoftwareScan, ServiceHistory and TipsForYou all go through the software
                        // diagnostics processor and differ only in message ID.
                        BaseModel reqModelSoftware = CreateBaseModelRequest(EApiMessageId.SoftwareAppsDetectionServices, EApiCommand.Invoke);
                        _softwareDiagsInvokeProcessor.HandlerInvokeProcessor(reqModelSoftware);
                        break;
                    case EUiTileName.ServiceHistory:
                        runAllScanList[EUiTileName.ServiceHistory] = ETileScanStatus.InProgress;
                        SendMessageForEnablingTileToUI(EUiTileName.ServiceHistory);
                        BaseModel reqModelServicehistory = CreateBaseModelRequest(EApiMessageId.GetMessage, EApiCommand.Invoke);
                        _softwareDiagsInvokeProcessor.HandlerInvokeProcessor(reqModelServicehistory);
                        break;
                    case EUiTileName.TipsForYou:
                        runAllScanList[EUiTileName.TipsForYou] = ETileScanStatus.InProgress;
                        SendMessageForEnablingTileToUI(EUiTileName.TipsForYou);
                        BaseModel reqModelusertips = CreateBaseModelRequest(EApiMessageId.TipsForYouGetMessage, EApiCommand.Invoke);
                        _softwareDiagsInvokeProcessor.HandlerInvokeProcessor(reqModelusertips);
                        break;
                }
            }
            catch (Exception ex)
            {
                // A failure while starting any tile ends the whole run, and FlushState still sends
                // the final message.
                logger.Error($"An internal error occurred while initiating scan for the {runAllScanList.ElementAt(scanCounter).Key} tile : {ex.Message}");
                FlushState();
            }
        }

        private void SendErrorResponseBackToUI(List<string> uiScanList)
        {
            // Every requested name gets the same code. PCIDevice is recorded under DRIVERS,
            // TipsForYou under SERVICE_ADVISOR, and any other name under itself.
            if (uiScanList.Count > 0)
            {
                foreach (var res in uiScanList)
                {
                    if (res == EUiTileName.PCIDevice.ToString())
                    {
                        scanerrorcode.Add(EOperationType.DRIVERS.ToString(), "3030");
                    }
                    else if (res == EUiTileName.TipsForYou.ToString())
                    {
                        scanerrorcode.Add(EOperationType.SERVICE_ADVISOR.ToString(), "3030");
                    }
                    else
                    {
                        scanerrorcode.Add(res, "3030");
                    }
                }
            }
            // Runs even for an empty list, so on this path the final message is sent and the run
            // state reset.
            FlushState();
        }

    }



}
