// Stand-in for the framework's router registration (MessageRouter).
using Microsoft.Extensions.DependencyInjection;
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.MessageRouter
{
    public static class MessageRouterContainer
    {
        /// <summary>
        /// Registers the router, serving the given client sources, with the handlers of the collection.
        /// </summary>
        public static void InitializeMessageRouter(IServiceCollection services, List<EClientSource> clientSources)
        {
            services.AddSingleton<IMessageRouterManager>(provider => new MessageRouterManager(provider, clientSources));
        }
    }
}
