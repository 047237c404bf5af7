/*
 * Formats a byte count as a rounded value with a unit, dividing by 1024 until the rounded value
 * falls below 1000.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Runtime.Versioning;
using Torritix.DordeTor.Client.Logger;
using System.Management;
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.History
{
    /// <summary>
    /// Class to get the disk details
    /// </summary>
    public static class DriveDetails
    {
        [SupportedOSPlatform("windows")]
        public static class DriveInformation
        {
            private static readonly ILogger Logger = LogManager.GetLogger(typeof(DriveInformation));
            /// <summary>
            /// The loop counter indexes this array, so each division moves the result one unit up.
            /// </summary>
            public static readonly string[] SizeSuffixes = { "Bytes", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };
            public static DriveSize SizeSuffix(Int64 value, int decimalPlaces = 2)
            {
                // A negative size is only logged. The loop never runs for it, so the value comes
                // back unchanged with "Bytes".
                if (value < 0)
                {
                    Logger.Error("Drive size cannot be a negative value");
                }
                int i = 0;
                decimal dValue = value;
                // The rounded value is compared, not the raw one. For example, 1000 bytes becomes
                // 0.98 KB, and 1048576 becomes 1024 and then 1, giving 1 MB.
                while (Math.Round(dValue, decimalPlaces) >= 1000)
                {
                    dValue /= 1024;
                    i++;
                }
                return new DriveSize(Math.Round(dValue, decimalPlaces), SizeSuffixes[i]);
            }
        }
    }
}
