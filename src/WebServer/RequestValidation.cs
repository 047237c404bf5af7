using Torritix.DordeTor.Client.SecurityHelper;
using logger = Torritix.DordeTor.Client.Logger.LogManager;
using Torritix.DordeTor.Client.WebServiceLayer.Utility;
using Torritix.DordeTor.Client.Utilities;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using System.Net;


namespace Torritix.DordeTor.Client.Plugin.UICore.WebServer
{
    /// <summary>
    /// This is class is use to validation and authenticate request
    /// </summary>
    internal class RequestValidation 
    {
        #region Private members
        /// <summary>
        /// create instance of logger
        /// </summary>
        private readonly Logger.ILogger Logger = logger.GetLogger(typeof(UiPluginHelper));
        #endregion
        
        /// <summary>
        /// This method is use validate
        /// </summary>
        /// <param name="context">http context that containt request detlis</param>
        /// <param name="eResponseType">outputs the response type</param>
        /// <param name="eResponseCode">output the response code</param>
        /// <returns>true if the request is valid else false</returns>
        public bool Validate(HttpContext context, out EResponseType  eResponseType, out EResponseCode eResponseCode)
        {
            // Both out codes start as Unknown and are overwritten only on a rejecting path, so a
            // passing request returns true with Unknown codes.
            bool isRequestValidated = false; 
            eResponseCode = EResponseCode.Unknown;
            eResponseType = EResponseType.Unknown;

            //Only the request received on loopback device allowed here
            if(!IPAddress.IsLoopback(context.Connection.LocalIpAddress))
            {
                eResponseType = EResponseType.NotAllowed;
                eResponseCode = EResponseCode.InvalidHostIPAddress;
                return isRequestValidated;
            }
            //validate Domain and Url
            Uri urlReferrer = UrlReferrerCheck(context.Request.Headers);
            if (urlReferrer == null || string.IsNullOrEmpty(urlReferrer.Host))
            {
                this.Logger.Error("Referer is Null. Request rejected");
                eResponseType = EResponseType.NotAllowed;
                eResponseCode = EResponseCode.UrlValidationFailed;
                return isRequestValidated;
            }
           
            // The order is loopback first, then Origin present, then domain. The first failing
            // step sets the codes and returns.
            if (!ValidateHostDomain(GetAbsoluteUri(context.Request), urlReferrer))
            {
                this.Logger.Error("Domain validation Failed");
                eResponseType = EResponseType.NotAllowed;
                eResponseCode = EResponseCode.DomainValidationFailed;
                return isRequestValidated;
            }
            return true;
        }

        #region Validation Methods
        /// <summary>
        /// This function is use for checking referrer in case of invoking REST API.
        /// </summary>
        /// <param name="Headers"> Headers in http context</param>
        /// <returns>uri created from referrer url</returns>
        protected Uri UrlReferrerCheck(IHeaderDictionary Headers)
        {
            this.Logger.Debug("Url check");
            Uri urlReferrer = null;
            // An Origin header with several values is joined into one string before the Uri is
            // built.
            if (Headers.TryGetValue("Origin", out var origin))
            {
                if (!string.IsNullOrEmpty(origin))
                {
                    urlReferrer = new Uri(origin);
                }
            }
            return urlReferrer;
        }

        /// <summary>
        /// This function is use for checking that the referrer's domain is valid and that an https referrer calls the local http host
        /// </summary>
        /// <param name="request">request Uri</param>
        /// <param name="urlReferrer">referrer Uri</param>
        /// <returns>true if the domain validation passed else false</returns>
        protected bool ValidateHostDomain(Uri request, Uri urlReferrer)
        {
            this.Logger.Debug("domain validation");
            // Resolved from the UI service container on every call, not from the ASP.NET request
            // services.
            ICertificateUtility certificateUtility = UIServiceContainer.InitializeDependencies.GetService<ICertificateUtility>();

            string referrerOrigin = $"{urlReferrer.Scheme.Trim()}://{urlReferrer.Host.Trim()}";
            if(certificateUtility.ValidateDomain(referrerOrigin))
            {
                if (request.Host.EqualsIgnoreCase("127.0.0.1") || request.Host.EqualsIgnoreCase("localhost"))
                {
                    if (request.Scheme.EqualsIgnoreCase(Uri.UriSchemeHttp))
                    {
                         return urlReferrer.Scheme.EqualsIgnoreCase(Uri.UriSchemeHttps);
                    }               
                }           
            }
            return false;
        }

        /// <summary>
        /// This function is use for creating absolute uri from request and return it 
        /// </summary>
        /// <param name="request">request object</param>
        /// <returns>Uri created using request object</returns>
        private static Uri GetAbsoluteUri(HttpRequest request)
        {

            // The port is not copied, so the URI gets the scheme default port. Only Scheme and
            // Host are read by ValidateHostDomain.
            UriBuilder uriBuilder = new()
            {

                Scheme = request.Scheme,
                Host = request.Host.Host,
                Path = request.Path.ToString(),
                Query = request.QueryString.ToString()
            };
            return uriBuilder.Uri;
        }
        #endregion
    }
}
