/*
 * Wraps one recorded SignalR hub call as a tree item, keeping its request and time and accepting a
 * response only when the response's Id matches the request's CallbackId.
 */
using System;
using Microsoft.AspNet.SignalR.Client.Hubs;

namespace BraviNo.Tresi
{
    [Serializable]
    public class InvocationItem : TreeItemViewModel
    {
        internal HubInvocation req;
        internal DateTime Time;
        internal string eventName;
        internal string hubName;
        internal HubResult2 result;

        public DateTime Timestamp
        {
            get
            {
                return Time;
            }
        }
        public HubInvocation Request
        {
            get
            {
                return req;
            }
        }
        public HubResult2 Response
        {
            get
            {
                return result;
            }
            set
            {
                // The ordinal, case-sensitive match means a response for another call throws and
                // leaves the stored result unchanged.
                if (!string.Equals(value.Id, req.CallbackId))
                    throw new Exception("Request/Response mismatch!");
                result = value;
            }
        }
        public string HubName
        {
            get
            {
                // Taken from the request rather than stored separately, so it needs req set first.
                return req.Hub;
            }
        }
    }
}
