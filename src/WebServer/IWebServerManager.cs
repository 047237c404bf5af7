namespace Torritix.DordeTor.Client.Plugin.UICore.WebServer
{
    /// <summary>
    /// IWebServerManager interface to handle the Start, Stop and Restart of the server 
    /// </summary>
    public interface IWebServerManager
    {
        /// <summary>
        /// Start hosted web service instance
        /// </summary>
        /// <returns>Start up status - success/failure</returns>
        bool StartServer();

        /// <summary>
        /// Stop the hosted web service instance
        /// </summary>
        /// <returns>Stop status - success/failure</returns>
        bool StopServer();

        /// <summary>
        /// Restart the web hosted web service
        /// </summary>
        /// <param name="reason">Tracks the initiator of restart</param>
        /// <returns>Restart status</returns>
        bool Restart(string reason);
    }
}
