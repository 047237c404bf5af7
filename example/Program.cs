// The example host: loads the UI agent plug-in as the host service does, and keeps it running until stopped.
using System.Runtime.InteropServices;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.Host;
using Torritix.DordeTor.Client.Plugin.UICore;

var agent = new StandInAgent("DordeTor Client Service");
var plugin = new UIPlugin(agent);
HostAgents.Register(typeof(IUIPlugin), plugin);
plugin.OnStartPlugin();
Console.WriteLine("UI plug-in started: http://localhost:5700/UIServices/GetLaunchArgs (Ctrl+C stops it)");

var stopped = new TaskCompletionSource();
using var interrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, context => { context.Cancel = true; stopped.TrySetResult(); });
using var terminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => { context.Cancel = true; stopped.TrySetResult(); });
await stopped.Task;

plugin.OnStopPlugin();
