// Stand-in for the framework's WebSocket server (WebSocketServer): Kestrel on localhost, between the UI and the router.
using System.Collections.Concurrent;
using System.Net;
using System.Net.WebSockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using ILogger = Torritix.DordeTor.Client.Logger.ILogger;

namespace Torritix.DordeTor.Client.WebSocketServer
{
    /// <summary>
    /// Each text message a client sends is read as a <see cref="BaseModel"/> and handed to the router;
    /// the router's outgoing messages go to every connected client as JSON text.
    /// </summary>
    public class WebSocketServerManager : IWebSocketServerManager
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(WebSocketServerManager));

        /// <summary>Enums travel by name (a number is read too); fields such as a tuple's items are written.</summary>
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, IncludeFields = true, Converters = { new JsonStringEnumConverter() } };

        private readonly IMessageRouterManager _messageRouter;

        private readonly ConcurrentDictionary<WebSocket, SemaphoreSlim> _clients = new ConcurrentDictionary<WebSocket, SemaphoreSlim>();

        private readonly object _sync = new object();

        private WebApplication _host;

        private EClientSource _clientSource;

        public WebSocketServerManager(IMessageRouterManager messageRouter)
        {
            _messageRouter = messageRouter;
        }

        public int WSSPort { get; private set; }

        public event EventHandler<EClientSource> OnWebSocketDisconnected;

        public bool StartServer(X509Certificate2 certificate, EClientSource clientSource)
        {
            lock (_sync)
            {
                if (_host != null)
                {
                    Logger.Info($"WebSocket server is already running on port {WSSPort}.");
                    return true;
                }

                try
                {
                    _clientSource = clientSource;
                    var builder = WebApplication.CreateSlimBuilder();
                    builder.Logging.ClearProviders();
                    // Port 0: the system picks a free port, read back once the server listens.
                    builder.WebHost.UseKestrelHttpsConfiguration();
                    builder.WebHost.ConfigureKestrel(options => options.Listen(IPAddress.Loopback, 0, listen =>
                    {
                        if (certificate != null)
                        {
                            listen.UseHttps(certificate);
                        }
                    }));
                    var host = builder.Build();
                    host.UseWebSockets();
                    host.Run(HandleRequestAsync);
                    host.StartAsync().GetAwaiter().GetResult();

                    var address = host.Services.GetRequiredService<IServer>()
                        .Features.Get<IServerAddressesFeature>().Addresses.First();
                    WSSPort = new Uri(address).Port;
                    _host = host;
                    MessageRouterManager.ExternalClientSender = SendToClients;
                    Logger.Info($"WebSocket server listening on {address} ({(certificate != null ? "wss" : "ws")}).");
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.Error("Could not start the WebSocket server: " + ex.Message);
                    return false;
                }
            }
        }

        public void StopServer()
        {
            WebApplication host;
            lock (_sync)
            {
                host = _host;
                _host = null;
                WSSPort = 0;
            }

            if (host == null)
            {
                return;
            }

            if (MessageRouterManager.ExternalClientSender == SendToClients)
            {
                MessageRouterManager.ExternalClientSender = null;
            }

            foreach (var client in _clients.Keys)
            {
                client.Abort();
            }

            host.StopAsync().GetAwaiter().GetResult();
            host.DisposeAsync().AsTask().GetAwaiter().GetResult();
            Logger.Info("WebSocket server stopped.");
        }

        private async Task HandleRequestAsync(HttpContext context)
        {
            if (!context.WebSockets.IsWebSocketRequest)
            {
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                return;
            }

            using var socket = await context.WebSockets.AcceptWebSocketAsync();
            _clients[socket] = new SemaphoreSlim(1, 1);
            _messageRouter.UpdateClientConnectionState(true, _clientSource, false);
            Logger.Info($"{_clientSource} connected from port {context.Connection.RemotePort}.");
            try
            {
                string text;
                while ((text = await ReceiveTextAsync(socket, context.RequestAborted)) != null)
                {
                    BaseModel message;
                    try
                    {
                        message = JsonSerializer.Deserialize<BaseModel>(text, JsonOptions);
                    }
                    catch (JsonException ex)
                    {
                        Logger.Error("Dropped a message that is not a BaseModel: " + ex.Message);
                        continue;
                    }

                    _messageRouter.ProcessExternalRequest(message);
                }
            }
            catch (Exception ex) when (ex is WebSocketException || ex is OperationCanceledException)
            {
                Logger.Info($"{_clientSource} connection ended: {ex.Message}");
            }
            finally
            {
                _clients.TryRemove(socket, out _);
                // A second window closing leaves the first connected.
                if (_clients.IsEmpty)
                {
                    _messageRouter.UpdateClientConnectionState(false, _clientSource, false);
                    OnWebSocketDisconnected?.Invoke(this, _clientSource);
                }
            }
        }

        /// <summary>Reads one whole text message; null when the client closes.</summary>
        private static async Task<string> ReceiveTextAsync(WebSocket socket, CancellationToken cancellation)
        {
            var buffer = new byte[8192];
            using var stream = new MemoryStream();
            while (true)
            {
                var result = await socket.ReceiveAsync(buffer, cancellation);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                    return null;
                }

                stream.Write(buffer, 0, result.Count);
                if (result.EndOfMessage)
                {
                    if (result.MessageType == WebSocketMessageType.Text)
                    {
                        return Encoding.UTF8.GetString(stream.ToArray());
                    }

                    stream.SetLength(0);
                }
            }
        }

        private void SendToClients(BaseModel message)
        {
            var bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(message, JsonOptions));
            foreach (var client in _clients)
            {
                if (client.Key.State != WebSocketState.Open)
                {
                    continue;
                }

                // A socket takes one send at a time; messages from several threads wait their turn.
                client.Value.Wait();
                try
                {
                    client.Key.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult();
                }
                catch (Exception ex) when (ex is WebSocketException || ex is ObjectDisposedException)
                {
                    Logger.Error($"Could not send {message?.MessageHeader?.MessageID}/{message?.MessageHeader?.Command}: {ex.Message}");
                }
                finally
                {
                    client.Value.Release();
                }
            }
        }
    }
}
