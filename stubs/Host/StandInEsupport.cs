// Stand-in for the host's remote support (eSupport) service agent: keeps whether it was started or stopped.
using Torritix.DordeTor.Client.AgentContracts;

namespace Torritix.DordeTor.Client.Host
{
    public class StandInEsupport : IEsupport
    {
        public bool IsRunning { get; private set; }

        /// <summary>True when the call changed the state.</summary>
        public Task<bool> StartEsupportServiceAsync() => Task.FromResult(Set(true));

        public Task<bool> StopEsupportServiceAsync() => Task.FromResult(Set(false));

        private bool Set(bool running)
        {
            lock (this)
            {
                bool changed = IsRunning != running;
                IsRunning = running;
                return changed;
            }
        }
    }
}
