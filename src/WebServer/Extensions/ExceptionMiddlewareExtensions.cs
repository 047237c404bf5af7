using log = Torritix.DordeTor.Client.Logger;
using logger = Torritix.DordeTor.Client.Logger.LogManager;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Http;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.DordeTor.Client.Plugin.UICore.WebServer.Extensions
{
    /// <summary>
    /// This class use to handle error and exception.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class ExceptionMiddlewareExtensions
    {
        /// <summary>
        /// Logs under the RequestProcessor type, not under this class.
        /// </summary>
        private static readonly log.ILogger Logger = logger.GetLogger(typeof(RequestProcessor));
        /// <summary>
        /// This methos will take action when request handling pipeling throw any exception.
        /// </summary>
        /// <param name="app"> Application builder use to setting request handling pipeline and middleware</param>
        public static void ConfigureExceptionHandler(this IApplicationBuilder app)
        {
            app.UseExceptionHandler(appError =>
            {
                appError.Run(async context =>
                {
                    // Status and content type are set first, because once the body is written they
                    // can no longer be changed.
                    context.Response.StatusCode = StatusCodes.Status500InternalServerError;
                    context.Response.ContentType = "application/json";
                    var contextFeature = context.Features.Get<IExceptionHandlerFeature>();
                    // Without the feature, the 500 is sent with an empty body.
                    if (contextFeature != null)
                    {
                        Logger.Error($"Something went wrong while processing web Request: {contextFeature.Error}");
                        // Only a fixed message is sent, and the exception details go to the log
                        // only.
                        await context.Response.WriteAsync(new ErrorDetails()
                        {
                            StatusCode = context.Response.StatusCode,
                            Message = "Internal Server Error."
                        }.ToString());
                    }
                });
            });
        }
    }
}
