using System;

namespace Torritix.DordeTor.Client.Plugin.UICore
{
    /// <summary>
    /// Enum for Hardware issues
    /// </summary>
    public enum EHardwareIssue
    {
        /// <summary>
		/// Value of LastHwIssueTime
		/// </summary>
		LastHwIssueTime,

		/// <summary>
		/// Value of HwIssue
		/// </summary>
		HwIssue,

		/// <summary>
		/// Value of IssueCaseDetails
		/// </summary>
		IssueCaseDetails,

		/// <summary>
		/// Value of CRUOnsite
		/// </summary>
		CRUOnsite,

        /// <summary>
        /// Value of batchId
        /// </summary>
        BatchId,

        /// <summary>
        /// Value of CRUOnsiteChecked
        /// </summary>
        CRUOnsiteChecked,

        /// <summary>
        /// Value of SRNumber
        /// </summary>
        SRNumber,
        /// <summary>
        /// Key for test failed description
        /// </summary>
        FailedComponentDescriptionKey,
        /// <summary>
        /// Failure state of the component - Pass, Fail, Warning
        /// </summary>
        FailureState,
        /// <summary>
        /// Value of PurchaseUrl
        /// </summary>
        PurchaseUrl,
        /// <summary>
        /// Value of RedirectToPurchase
        /// </summary>
        RedirectToPurchase,

        /// <summary>
        /// Members take implicit values in declaration order, so new keys must be appended;
        /// inserting one earlier shifts the numeric value of every key after it.
        /// </summary>
        AlertId
    }
}
