using System;

namespace Torritix.DordeTor.Client.Plugin.UICore.Utilities
{
    /// <summary>
    /// Makes new session ids.
    /// </summary>
    public static class CreateGuid
    {
        /// <summary>
        /// What a session id is made for.
        /// </summary>
        public enum SessionIdKey
        {
            SessionId,
            ProcessId,
            PluginSession,
            TTK3
        }

        /// <summary>
        /// A new session id for the given purpose: the purpose's name and a new GUID, e.g.
        /// "PluginSession-1b4e28ba-2fa1-11d2-883f-0016d3cca427".
        /// </summary>
        public static string GenerateSessionId(SessionIdKey sessionIdKey)
        {
            return $"{sessionIdKey}-{Guid.NewGuid()}";
        }
    }
}
