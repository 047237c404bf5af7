using System.Text.Json;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Host;
using Xunit;

namespace UICore.Tests
{
    [Collection("Plugin")]
    public class SoftwareTests
    {
        private readonly PluginFixture _plugin;

        public SoftwareTests(PluginFixture plugin)
        {
            _plugin = plugin;
        }

        private void Dump(string tag, int ms = 3000)
        {
            var q = (System.Collections.Concurrent.BlockingCollection<JsonElement>)typeof(PluginFixture).GetField("_received", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(_plugin);
            while (q.TryTake(out var m, ms)) File.AppendAllText("/tmp/sw-explore.txt", tag + ": " + m.ToString() + "\n");
        }

        [Fact]
        public void Explore()
        {
            var store = (StandInCentralDataStore)HostAgents.Get(typeof(ICentralDataStore));
            store.PupGroups.Add(new PupGroup { Name = "Toolbars" });
            store.PupGroups.Add(new PupGroup { Name = "Miners" });
            store.AntiViruses.Add(new AntiVirus { Id = 1 });
            _plugin.Clear();
            _plugin.Send("Security", "GetPup");
            Dump("GetPup1");
            _plugin.Send("Security", "FixPup", new Dictionary<string, object> { { "fixParameter", "[\"Miners\"]" }, { "ignoreParameter", "[\"Toolbars\"]" }, { "scanType", "Pup" } });
            Dump("FixPup");
            _plugin.Send("Security", "GetPup", new Dictionary<string, object> { { "GetSafelistedPup", "true" } });
            Dump("GetPup2");
            _plugin.Send("Security", "Start", new Dictionary<string, object> { { "Type", "Scan" } });
            Dump("SecStart");
            _plugin.Send("Internet", "FixConnection");
            Dump("Internet");
            store.SaveCurrentAppStateAsync(new StateInfo { OperationType = EOperationType.SoftwareScan, CurrentOwner = EScanSource.DordeTor, Context = ELaunchContext.User, IsServiceBusy = true }).Wait();
            _plugin.Send("SoftwareScan", "CancelScan");
            Dump("Cancel");
        }
    }
}
