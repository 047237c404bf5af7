using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.Plugin.UICore.WebServer;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;

namespace Torritix.DordeTor.Client.Plugin.UICore.WebServer
{
   /// <summary>
   /// Manager class for web server
   /// This class handle start, stop and restart of web server
   /// </summary>
    public class WebServerManager : IWebServerManager
    {
       /// <summary>
       /// private memebers
       /// </summary>
        #region Private members
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(WebServerManager));
        /// <summary>
        /// Null means no host is running. StartServer and StopServer keep to this rule, but neither
        /// method locks.
        /// </summary>
        private IWebHost _webhost { get; set; }
        #endregion
        
        #region public Methods
        
        /// <summary>
        /// Public implemention of interface
        /// This class exit and start again a new instatnce of server
        /// </summary>
        /// <returns>true if server stopped and started again else false</returns>
        public bool Restart(string reason)
        {
            // Short-circuits, so if stopping fails the server is not started again. The reason
            // argument is not used.
            return (StopServer() && StartServer());
        }
        /// <summary>
        /// This methods start the webserver. 
        /// </summary>
        /// <returns>true if started without exception else return false</returns>
        public bool StartServer()
        {
            try
            {
                Logger.Info("Trying to start Web Server");
                // A second call while a host exists does nothing and still returns true.
                if (_webhost == null)
                {
                    var host = CreateWebHost(5700);
                    // Blocks the calling thread until Kestrel is listening. If binding the port
                    // fails, the unstarted host is disposed and _webhost stays null, so a later
                    // start tries again.
                    try
                    {
                        host.StartAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                    }
                    catch
                    {
                        host.Dispose();
                        throw;
                    }
                    _webhost = host;
                }
                else
                {
                    Logger.Info("web server is already started and running.");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while starting web server" + ex.Message + ex.InnerException?.Message);
                return false;
            }
            Logger.Info("Started Web Server");
            return true;
        }
        /// <summary>
        /// This method stop the existing web server instance and change the instance to null.
        /// </summary>
        /// <returns>True when not generate error else false</returns>
        public bool StopServer()
        {
            Logger.Info("Trying to stop Web Server");
            try
            {
                if (_webhost != null)
                {
                    // If StopAsync throws, Dispose and clearing the field are skipped, so the
                    // stale host stays and StartServer will not make a new one.
                    _webhost.StopAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                    _webhost.Dispose();//clean web instance
                    _webhost = null;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while stopping web server" + ex.Message + ex.InnerException?.ToString());
                return false;
            }
            Logger.Info("Stoped Web Server");
            return true;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// This methods create new IWebHost instance. this instatnce use to host our web server.
        /// </summary>
        /// <param name="port">port no where webserver listen </param>
        /// <returns>New instance of IWebHost</returns>
        private static IWebHost CreateWebHost(int port)
        {
            return WebHost.CreateDefaultBuilder()
                    .UseKestrel() //configure kestrel server
                    .UseUrls($"http://localhost:{port}") // set port where webserver listen
                    .UseStartup<Startup>() //set startup class that register required dependency when webserver get start 
                    .Build(); //create instance
        }
        #endregion
    }
}
