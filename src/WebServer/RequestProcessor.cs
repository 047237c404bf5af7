/*
 * Serves the launch arguments that the cloud UI asks for over the local web server. A GET on
 * /UIServices/GetLaunchArgs first passes through WebServerMiddleware, which stores the validated
 * session's process id in WebServerHelper.ProcessId. The action then validates the request, parses
 * the query string and asks UiPluginHelper for the arguments. Any validation or helper error
 * becomes a ServiceException attached to those arguments, and the whole object is returned as a
 * JSON string. ErrorDetails is the JSON body that the exception handler writes for unhandled
 * failures.
 */
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.WebServiceLayer;
using Torritix.DordeTor.Client.WebServiceLayer.Utility;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Mvc;
using System.Text.Json;
using logger = Torritix.DordeTor.Client.Logger.LogManager;

namespace Torritix.DordeTor.Client.Plugin.UICore.WebServer
{
   /// <summary>
   /// This classs is use as a class for error
   /// </summary>
    internal class ErrorDetails
    {
       #region Properties
       /// <summary>
       /// Status code of rqeuest
       /// </summary>
        public int StatusCode { get; set; }
        /// <summary>
        /// Error message;
        /// </summary>
        public string Message { get; set; }
       #endregion
        public override string ToString()
        {
            // Serializes the public properties, for example {"StatusCode":500,"Message":"Internal
            // Server Error."}.
            return JsonSerializer.Serialize(this);
        }
    }

    /// <summary>
    /// This class is use to process request.
    /// </summary>
    [ApiController]
    [EnableCors]
    [Route("[controller]")]
    public class RequestProcessor : ControllerBase
    {
        #region Private members
        /// <summary>
        /// create instance of logger
        /// </summary>
        private static readonly Logger.ILogger Logger = logger.GetLogger(typeof(RequestProcessor));
        #endregion

        #region Supporting methods
        /// <summary>
        ///  This method is use for launch SA-Next cloud UI.
        /// </summary>
        /// <returns>Ok result with launch arguments</returns>
        [HttpGet]
        [Route("/UIServices/GetLaunchArgs")]
        public async Task<ActionResult> GetLaunchArgumentsAsync()
        {
            UILaunchArgs launchArgument = null;
            RequestValidation requestValidation = new RequestValidation();
            EResponseType eResponseType;
            EResponseCode eResponseCode;

            // A failed validation does not stop the action: the helper is still called and told
            // whether the request passed, and the response stays 200 with any failure carried
            // inside the JSON.
            bool isRequestValidated = requestValidation.Validate(HttpContext, out eResponseType, out eResponseCode);

            Logger.Debug($"Process id is {WebServerHelper.ProcessId}");
            Dictionary<string, string> queryStringParams = GetQueryStringValues();
            string error;
            // ProcessId is a shared static, so it holds whatever the middleware stored for the
            // most recent GetLaunchArgs request.
            launchArgument = UiPluginHelper.GetUILaunchArgs(WebServerHelper.ProcessId, isRequestValidated, queryStringParams, out error);
            Logger.Info("GetLaunchArgs controller called");
            if (!isRequestValidated || !string.IsNullOrEmpty(error))
            {
                ServiceException serviceException = new ServiceException();
                // The error is matched by its exact text; any other error, or an empty error after
                // a failed validation, falls to the type and code that Validate produced.
                switch (error)
                {
                    case "Error: invalid Request":
                        serviceException.Code = EResponseCode.InvalidRequest.ToString();
                        serviceException.Type = EResponseType.Error.ToString();
                        serviceException.Message = "Error In Request processing";
                        break;
                    case "Error: API Call Error":
                        serviceException.Code = EResponseCode.SessionSaveFailed.ToString();
                        serviceException.Type = EResponseType.Error.ToString();
                        serviceException.Message = "Error In saving Session Signature Key";
                        break;
                    default:
                        serviceException.Code = eResponseCode.ToString();
                        serviceException.Type = eResponseType.ToString();
                        serviceException.Message = "Error In Validation";
                        break;
                }
                launchArgument.Exception = serviceException;
            }
            string launchArgumentsJson = JsonSerializer.Serialize(launchArgument);
            return Ok(launchArgumentsJson);
        }
        private Dictionary<string, string> GetQueryStringValues()
        {
            // Returned empty when the request has no query string.
            Dictionary<string, string> queryStringParams = new Dictionary<string, string>();
            if (Request.QueryString.HasValue)
            {
                // Example: ?a=1&b=2 becomes {a: 1, b: 2}; the '?' is blanked and then trimmed
                // away, and no URL decoding is applied to keys or values.
                queryStringParams = Request.QueryString.Value
                                    .Replace('?', ' ')
                                    .Trim()
                                    .Split(new[] { "&" }, StringSplitOptions.None) //split the string into key value array
                                    .Select(item => item.Split(new[] { "=" }, StringSplitOptions.None)) //split all arrays into key and value pair
                                    .ToDictionary(pair => pair[0], pair => pair[1]); 
            }
            return queryStringParams;
        }
        #endregion
    }
}
