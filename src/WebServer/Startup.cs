using logger = Torritix.DordeTor.Client.Logger.LogManager;
using Torritix.DordeTor.Client.SecurityHelper;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.Plugin.UICore.WebServer.Extensions;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.DordeTor.Client.Plugin.UICore.WebServer
{
    /// <summary>
    /// This class is use to startup server
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal class Startup
    {
        /// <summary>
        /// This method is use for create instance of service(dependency conatiner) that want.
        /// This functions is called automatically when run the server, It is used to create dependency
        /// </summary>
        /// <param name="services">instance of service(containes all servcie)</param>
        public void ConfigureServices(IServiceCollection services)
        {
            // List of allowed url from which server allow request
            var allowedOrigins = new[] { $"https://{new Uri(WebServerHelper.GetSANextGenUrl).Host}" };

            services.AddCors(options => {
                options.AddDefaultPolicy(builder =>
                {
                    // The default policy and EnableAllPolicy are the same. The pipeline uses
                    // EnableAllPolicy, and [EnableCors] with no name on the controller uses the
                    // default one.
                    builder.WithOrigins(allowedOrigins);
                    builder.AllowAnyMethod();
                });
                options.AddPolicy("EnableAllPolicy", builder =>
                {
                    builder.WithOrigins(allowedOrigins);
                    builder.AllowAnyMethod();
                });
            });
            services.AddMvc();
            services.AddControllers();
           
        }

        /// <summary>
        /// This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        /// </summary>
        /// <param name="app">instance of application builder use for setting reques pipeline and middware</param>
        public void Configure(IApplicationBuilder app) 
        {
            // With "/app/" as path base, a request under /app has that prefix moved into PathBase,
            // so the middleware compares paths such as /offline without it.
            app.UsePathBase("/app/");
            // Runs before the exception handler and routing, so redirects it makes skip CORS and
            // routing, and the exception handler cannot see errors that it catches itself.
            app.UseMiddleware<WebServerMiddleware>();
            app.ConfigureExceptionHandler();
            app.UseRouting();
            app.UseCors("EnableAllPolicy");
            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllerRoute(
                   name: "default",
                   "{controller=RequestProcessor}/{action=GetLaunchArguments}");
            });
            if (Directory.Exists(WebServerHelper.GetAppFolderPath))
            {
                // Static files are added after UseEndpoints, so they only serve paths that no
                // route matched.
                app.UseStaticFiles();
                // The first call serves the default web root, and this one serves the app folder
                // next to the current directory.
                app.UseStaticFiles(new StaticFileOptions
                {
                    FileProvider = new Microsoft.Extensions.FileProviders.PhysicalFileProvider(WebServerHelper.GetAppFolderPath)
                });
            }
        }
    }
}
