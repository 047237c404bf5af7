// Stand-in for the framework's REST client registration (RestFramework).
using Microsoft.Extensions.DependencyInjection;

namespace Torritix.DordeTor.Client.RestFramework
{
    public static class RestClientServiceCollectionExtensions
    {
        /// <summary>Registers IRestClient and the HttpClient factory it uses.</summary>
        public static IServiceCollection AddRestClient(this IServiceCollection services)
        {
            services.AddHttpClient();
            services.AddSingleton<IRestClient, RestClient>();
            return services;
        }
    }
}
