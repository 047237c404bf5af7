using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.Host;
using Torritix.DordeTor.Client.Plugin.UICore;
using Xunit;

namespace UICore.Tests
{
    /// <summary>
    /// Loads the plug-in as the example host does, then connects as the UI does: launch arguments over
    /// HTTP, then the WebSocket they name. Test runs share port 5700: run one at a time.
    /// </summary>
    public sealed class PluginFixture : IDisposable
    {
        public const string UIOrigin = "https://localhost:5701";

        private readonly ClientWebSocket _socket = new ClientWebSocket();

        private readonly BlockingCollection<JsonElement> _received = new BlockingCollection<JsonElement>();

        private long _sequenceNumber;

        public PluginFixture()
        {
            Agent = new StandInAgent("DordeTor Client Service");
            Plugin = new UIPlugin(Agent);
            HostAgents.Register(typeof(IUIPlugin), Plugin);
            Plugin.OnStartPlugin();

            LaunchArgs = GetLaunchArgs(UIOrigin).GetAwaiter().GetResult();
            var launchArgs = JsonDocument.Parse(LaunchArgs.Body).RootElement;
            SessionSignature = launchArgs.GetProperty("SessionSignature").GetString();
            _socket.ConnectAsync(new Uri($"ws://127.0.0.1:{launchArgs.GetProperty("WSPort").GetString()}/"), CancellationToken.None).GetAwaiter().GetResult();
            _ = Task.Run(ReceiveLoop);
        }

        public StandInAgent Agent { get; }

        public UIPlugin Plugin { get; }

        public (int Status, string Body) LaunchArgs { get; }

        public string SessionSignature { get; }

        public static async Task<(int Status, string Body)> GetLaunchArgs(string origin)
        {
            using var client = new HttpClient();
            var request = new HttpRequestMessage(HttpMethod.Get, "http://localhost:5700/UIServices/GetLaunchArgs");
            if (origin != null)
            {
                request.Headers.Add("Origin", origin);
            }

            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    var response = await client.SendAsync(request);
                    return ((int)response.StatusCode, await response.Content.ReadAsStringAsync());
                }
                catch (HttpRequestException) when (attempt < 40)
                {
                    // The plug-in starts its web server in the background.
                    await Task.Delay(250);
                    request = new HttpRequestMessage(request.Method, request.RequestUri);
                    if (origin != null)
                    {
                        request.Headers.Add("Origin", origin);
                    }
                }
            }
        }

        /// <summary>
        /// Sends a UI message as JSON over the WebSocket, with the session signature unless another is given.
        /// </summary>
        public void Send(string messageId, string command, object message = null, string sessionSignature = null, bool ackRequired = true)
        {
            var model = new
            {
                MetaData = new { Source = "UI", Target = "UIService", SessionSignature = sessionSignature ?? SessionSignature, SequenceNumber = Interlocked.Increment(ref _sequenceNumber), MessageType = "Request", AckRequired = ackRequired, Version = "1.0.0" },
                MessageHeader = new { MessageID = messageId, Command = command, Message = message ?? new { }, Progress = new { }, Status = true }
            };
            var bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(model));
            lock (_socket)
            {
                _socket.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// The next message the plug-in sends whose MessageID and Command are the given ones (and that
        /// matches the condition), or null after the time-out. Messages passed over are dropped.
        /// </summary>
        public JsonElement? Receive(string messageId, string command, Func<JsonElement, bool> condition = null, int timeoutMs = 10000)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (_received.TryTake(out var message, Math.Max(0, (int)(deadline - DateTime.UtcNow).TotalMilliseconds)))
            {
                var header = message.GetProperty("MessageHeader");
                if (header.GetProperty("MessageID").GetString() == messageId && header.GetProperty("Command").GetString() == command
                    && (condition == null || condition(message)))
                {
                    return message;
                }
            }

            return null;
        }

        /// <summary>
        /// Waits, at most the given time, until the condition holds (for what the plug-in does after it
        /// answers, or in the background); false when it never did.
        /// </summary>
        public static bool WaitUntil(Func<bool> condition, int timeoutMs = 5000)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.UtcNow >= deadline)
                {
                    return false;
                }

                Thread.Sleep(50);
            }

            return true;
        }

        /// <summary>Raises the host event once something has registered for it; false when nothing did in time.</summary>
        public bool RaiseWhenRegistered(string eventName, int timeoutMs = 5000)
        {
            return WaitUntil(() => Agent.RaiseEvent(eventName), timeoutMs);
        }

        /// <summary>Drops whatever the plug-in sent so far.</summary>
        public void Clear()
        {
            while (_received.TryTake(out _))
            {
            }
        }

        private async Task ReceiveLoop()
        {
            var buffer = new byte[1 << 16];
            // Bytes, not text, until the message is whole: a read may end inside a multi-byte character.
            var bytes = new MemoryStream();
            while (_socket.State == WebSocketState.Open)
            {
                var result = await _socket.ReceiveAsync(buffer, CancellationToken.None);
                bytes.Write(buffer, 0, result.Count);
                if (result.EndOfMessage)
                {
                    _received.Add(JsonDocument.Parse(bytes.ToArray()).RootElement.Clone());
                    bytes.SetLength(0);
                }
            }
        }

        public void Dispose()
        {
            _socket.Dispose();
            Plugin.OnStopPlugin();
        }
    }

    [CollectionDefinition("Plugin")]
    public class PluginCollection : ICollectionFixture<PluginFixture>
    {
    }
}
