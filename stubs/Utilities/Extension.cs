// Stand-in for the framework's extension helpers (Utilities): async results, Unix time stamps, string checks.
namespace Torritix.DordeTor.Client.Utilities
{
    public static class Extension
    {
        /// <summary>The maker's consumer product lines; the plug-in itself names Alienware (EScanSource.AlienwareFeedback).</summary>
        private static readonly string[] ConsumerProductLines = { "Alienware" };

        /// <summary>Blocks until the task ends and returns its result.</summary>
        public static T GetAsyncResult<T>(this Task<T> task, bool continueOnCapturedContext = true)
        {
            return task.ConfigureAwait(continueOnCapturedContext).GetAwaiter().GetResult();
        }

        /// <summary>Seconds since 1970-01-01 UTC of the given time.</summary>
        public static long ToUnixTimeStamp(this DateTime dateTime)
        {
            return (long)(dateTime.ToUniversalTime() - DateTime.UnixEpoch).TotalSeconds;
        }

        /// <summary>Local time of a Unix time stamp in seconds.</summary>
        public static DateTime ConvertToSystemDateTimeFromUnixTimeStamp(this long unixTimeStamp)
        {
            return DateTime.UnixEpoch.AddSeconds(unixTimeStamp).ToLocalTime();
        }

        /// <summary>True only for a "true" text (any case, surrounding spaces ignored).</summary>
        public static bool ToBoolean(this string value)
        {
            return bool.TryParse(value?.Trim(), out bool result) && result;
        }

        public static bool EqualsIgnoreCase(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }

        public static bool EqualsAny(this string value, IEnumerable<string> candidates)
        {
            return candidates.Any(candidate => string.Equals(value, candidate, StringComparison.Ordinal));
        }

        public static bool EqualsAnyIgnoreCase(this string value, params string[] candidates)
        {
            return candidates.Any(candidate => value.EqualsIgnoreCase(candidate));
        }

        /// <summary>Whether the model (e.g. "Alienware m16") belongs to a consumer product line.</summary>
        public static bool IsConsumerLob(this string model)
        {
            return model != null && ConsumerProductLines.Any(line => model.StartsWith(line, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Whether the model belongs to a commercial product line: any known model that is not consumer.</summary>
        public static bool IsCommercailLob(this string model)
        {
            return !string.IsNullOrEmpty(model) && !model.IsConsumerLob();
        }
    }
}
