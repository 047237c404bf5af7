// Stand-in for the framework's hardware diagnostics progress data (DomainModel).
using Torritix.DordeTor.Client.AgentContracts;

namespace Torritix.DordeTor.Client.DomainModel
{
    public class DiagsRunningInformation : IResponseData
    {
        /// <summary>Test groups currently running; the first one's first test is the current test.</summary>
        public List<RunningTests> TestsRunning { get; set; }
        /// <summary>Script result, present once the run is complete.</summary>
        public ScriptsResult Scripts { get; set; }

        public class RunningTests
        {
            public List<TestInfo> Tests { get; set; }
        }

        public class TestInfo
        {
            public string Name { get; set; }
        }

        public class ScriptsResult
        {
            public string Result { get; set; }
            public string ResultKey { get; set; }
        }
    }
}
