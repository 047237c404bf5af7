using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.Plugin.UICore.Drivers
{
    /// <summary>
    /// Interface for DriverHelper
    /// </summary>
    public interface IDriverHelper
    {
        /// <summary>
        /// To construct the install exception response
        /// </summary>
        /// <param name="response">Response to update</param>
        /// <param name="errorDetails">Error details</param>
        /// <returns>BaseModel</returns>
        BaseModel ConstructInstallExceptionResponse(BaseModel response, ErrorDetails errorDetails);

        /// <summary>
        /// To form the error response to UI
        /// </summary>
        /// <param name="commandMapping">Command mapping</param>
        /// <param name="source">Scan source</param>
        /// <returns>BaseModel</returns>
        BaseModel FormBaseModelErrorReponseToUI(CommandMapping commandMapping, EClientSource source = EClientSource.UI);

        /// <summary>
        /// Gets or sets whether cancel was clicked
        /// </summary>
        bool IsCancelledClicked { get; set; }
    }
}
