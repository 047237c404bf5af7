// Stand-in for the framework's WebSocket server contract (WebSocketServer): the channel between the UI and the router.
using System.Security.Cryptography.X509Certificates;
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.WebSocketServer
{
    public interface IWebSocketServerManager
    {
        /// <summary>The local port the server listens on (0 while it is not running).</summary>
        int WSSPort { get; }

        /// <summary>Raised with the client's source when a connected client goes away.</summary>
        event EventHandler<EClientSource> OnWebSocketDisconnected;

        /// <summary>
        /// Starts the server on a free local port, over TLS with the certificate when one is given;
        /// true when it is running.
        /// </summary>
        bool StartServer(X509Certificate2 certificate, EClientSource clientSource);

        void StopServer();
    }
}
