using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Utilities;

namespace Torritix.DordeTor.Client.Plugin.UICore
{
    /// <summary>
    /// Keeps the jobs that the plug-in sent to other agents and that are still in progress: the
    /// request id of each, with the API message that sent it, so that an agent's response can be
    /// routed back to the handler of its job. Safe to use from several threads.
    /// </summary>
    public static class HandlerUtilities
    {
        /// <summary>
        /// Request id -> API message of each job in progress.
        /// </summary>
        private static readonly Dictionary<string, EApiMessageId> _jobDetails = new Dictionary<string, EApiMessageId>();

        private static readonly object _syncObject = new object();

        /// <summary>
        /// Records a job sent under the given request id; a job recorded earlier under the same id
        /// is replaced.
        /// </summary>
        public static void AddJobDetails(string requestId, EApiMessageId apiMessageId)
        {
            lock (_syncObject)
            {
                _jobDetails[requestId] = apiMessageId;
            }
        }

        /// <summary>
        /// A copy of the jobs in progress, keyed by request id.
        /// </summary>
        public static Dictionary<string, EApiMessageId> GetJobDetailsInProgress()
        {
            lock (_syncObject)
            {
                return new Dictionary<string, EApiMessageId>(_jobDetails);
            }
        }

        /// <summary>
        /// The API message of the job with the given request id, or None when no such job is in
        /// progress.
        /// </summary>
        public static EApiMessageId GetApiMessageIdFromRequestId(string requestId)
        {
            lock (_syncObject)
            {
                return requestId != null && _jobDetails.TryGetValue(requestId, out EApiMessageId apiMessageId) ? apiMessageId : EApiMessageId.None;
            }
        }

        /// <summary>
        /// The name of the API message of the first of the response's request ids found in the
        /// given job details (the jobs in progress when none are given), or an empty string when
        /// none is found.
        /// </summary>
        public static string GetApiMessageIdFromRequestId(MessageResponse response, Dictionary<string, EApiMessageId> jobDetails = null)
        {
            jobDetails ??= GetJobDetailsInProgress();
            foreach (RequestDetails requestDetails in response?.RequestDetails ?? new List<RequestDetails>())
            {
                if (requestDetails?.RequestId != null && jobDetails.TryGetValue(requestDetails.RequestId, out EApiMessageId apiMessageId))
                {
                    return apiMessageId.ToString();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// The API message of a job in progress whose name contains the given job type (ignoring
        /// case, e.g. "Driver" or "OsRecovery"), or None when there is no such job.
        /// </summary>
        public static EApiMessageId GetMessageIdFromJobDetailsInProgress(string jobType = "Driver")
        {
            lock (_syncObject)
            {
                foreach (EApiMessageId apiMessageId in _jobDetails.Values)
                {
                    if (apiMessageId.ToString().Contains(jobType, StringComparison.OrdinalIgnoreCase))
                    {
                        return apiMessageId;
                    }
                }
                return EApiMessageId.None;
            }
        }

        /// <summary>
        /// The request id of a job in progress sent by the given API message, or null when there
        /// is none.
        /// </summary>
        public static string GetRequestIdFromJobDetails(EApiMessageId apiMessageId)
        {
            lock (_syncObject)
            {
                return _jobDetails.FirstOrDefault(job => job.Value == apiMessageId).Key;
            }
        }

        /// <summary>
        /// Forgets the finished jobs: those under the response's request ids, and every job sent by
        /// the given API message.
        /// </summary>
        public static void RemoveJobDetailsOnCompletion(MessageResponse response = null, EApiMessageId? apiMessageId = null)
        {
            lock (_syncObject)
            {
                foreach (RequestDetails requestDetails in response?.RequestDetails ?? new List<RequestDetails>())
                {
                    if (requestDetails?.RequestId != null)
                    {
                        _jobDetails.Remove(requestDetails.RequestId);
                    }
                }
                foreach (string requestId in _jobDetails.Where(job => job.Value == apiMessageId).Select(job => job.Key).ToList())
                {
                    _jobDetails.Remove(requestId);
                }
            }
        }

        /// <summary>
        /// The line of business of a system model: Consumer for a consumer model, Others for any
        /// other.
        /// </summary>
        public static ELob GetLOBDetails(string model)
        {
            return model.IsConsumerLob() ? ELob.Consumer : ELob.Others;
        }
    }
}
