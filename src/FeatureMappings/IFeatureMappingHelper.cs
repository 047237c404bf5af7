using System.Collections.Generic;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.Constants;

namespace Torritix.DordeTor.Client.Plugin.UICore.FeatureMappings
{
    /// <summary>
    /// FeatureMappingHelper class interface
    /// </summary>
    public interface IFeatureMappingHelper
    {
        /// <summary>
        /// Function to check the featureName based paramter(s)
        /// </summary>
        /// <param name="message">Received request from UI</param>
        /// <param name="featurePageList">FeaturePage list to update</param>
        void UpdateFeatureMappingInfo(BaseModel message, List<FeaturePage> featurePageList);

        /// <summary>
        /// Function to check the featureName based paramter(s)
        /// </summary>
        /// <param name="message">Received request from UI</param>
        /// <param name="featurePage">FeaturePage to update</param>
        void UpdateFeatureMappingInfo(BaseModel message, FeaturePage featurePage);
    }
}
