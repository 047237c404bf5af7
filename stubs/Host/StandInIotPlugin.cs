// Stand-in for the host's IoT agent: not connected to a cloud; it keeps the remote command a test gives it and the scans readied for it, and the commands the plug-in reports back as not run.
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.Host
{
    public class StandInIotPlugin : IIotPlugin
    {
        private readonly List<string> _readyRequestIds = new List<string>();

        public event EventHandler<MessageResponse> ResponseEvent;

        /// <summary>The remote command waiting for the user's terms-and-conditions answer, and its parameters (none by default).</summary>
        public string PendingCommand { get; set; }
        public List<string> Parameters { get; set; } = new List<string>();

        /// <summary>The remote commands the plug-in reported back as not run (the UI was busy), in turn.</summary>
        public List<string> RefusedCommands { get; } = new List<string>();

        /// <summary>What the agent does when the cloud answers a request the plug-in registered: raises ResponseEvent with its id.</summary>
        public Task Respond(string requestId) => AgentResponder.Respond(this, () => ResponseEvent, new RequestDetails { RequestId = requestId }, null, null);

        public Task IotScanReadinessAsync(string requestId)
        {
            lock (_readyRequestIds)
            {
                _readyRequestIds.Add(requestId);
            }
            return Task.CompletedTask;
        }

        public Task<string> GetIotScanNameAsync() => Task.FromResult(PendingCommand);

        public Task<List<string>> GetParmsDetailsAsync() => Task.FromResult(Parameters.ToList());

        /// <summary>Accepted terms hand out the pending command; declined ones drop it.</summary>
        public Task<string> GetIotCmdNameOnTncSelectionAsync(bool isAccepted)
        {
            string command = isAccepted ? PendingCommand : null;
            if (!isAccepted)
            {
                PendingCommand = null;
            }
            return Task.FromResult(command);
        }

        public Task<string> GetPageNameOnNotificationClickAsync() => Task.FromResult(PendingCommand);

        /// <summary>The IoT scans readied are given up; nothing goes to a cloud from here.</summary>
        public Task CancelSoftwareScanAsync() => ClearReady();

        public Task HandleUICloseAsync() => ClearReady();

        /// <summary>The pending command is reported back as not run; its readied scans are given up.</summary>
        public Task SendErrorMessageBackToIot()
        {
            lock (_readyRequestIds)
            {
                RefusedCommands.Add(PendingCommand);
            }
            return ClearReady();
        }

        public Task SendErrorResponseforUnavailablePupAsync() => ClearReady();

        public Task SendDriverErrorDetailstoDTCAsync() => ClearReady();

        public Task SendIotHWRemediationStatusAsync(IotCaseCreationStatus status, string caseNumber) => Task.CompletedTask;

        /// <summary>Not connected to a cloud: the telemetry is not sent.</summary>
        public Task<bool> SendSystemRestoreD2CAsync(CommandResult commandResult) => Task.FromResult(false);

        private Task ClearReady()
        {
            lock (_readyRequestIds)
            {
                _readyRequestIds.Clear();
            }
            return Task.CompletedTask;
        }
    }
}
