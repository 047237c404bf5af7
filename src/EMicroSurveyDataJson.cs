using System;

namespace Torritix.DordeTor.Client.Plugin.UICore
{
    /// <summary>
    /// Enum for Survey data values
    /// </summary>
    public enum EMicroSurveyDataJson
    {
        /// <summary>
		/// Value of Version
		/// </summary>
		Version,

		/// <summary>
		/// Value of SessionId
		/// </summary>
		SessionId,

		/// <summary>
		/// Value of ServiceTag
		/// </summary>
		ServiceTag,

		/// <summary>
		/// Value of Rating
		/// </summary>
		Rating,

		/// <summary>
		/// Value of Feedback
		/// </summary>
		Feedback,

		/// <summary>
		/// Value of Date_UTC
		/// </summary>
		Date_UTC,
        /// <summary>
		/// Value of Survey type
		/// </summary>
		SurveyType,
        /// <summary>
		/// Value of Survey Source
		/// </summary>
		SurveySource
    }
}
