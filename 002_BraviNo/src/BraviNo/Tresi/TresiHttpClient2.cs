/*
 * Wraps another IHttpClient and forwards each Get or Post to it. Before forwarding, it starts the
 * httpBuffer monitor. It also wraps the caller's prepareRequest in a RawHttpPump object that
 * receives this instance, and passes the returned task through inspectHttpResponse. The interface
 * is implemented explicitly, so these methods can be called only through an IHttpClient reference.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Bootstrap;
using Microsoft.AspNet.SignalR.Client.Http;

namespace BraviNo.Tresi
{
    [Serializable]
    public partial class TresiHttpClient2 : IHttpClient
    {
        internal IHttpClient wrappedClient;
        internal RawHttp httpBuffer;

        Task<IResponse> IHttpClient.Get(string url, Action<IRequest> prepareRequest, bool isLongRunning)
        {
            httpBuffer.StartMonitor();
            // Get and Post wrap prepareRequest in different RawHttpPump types.
            return inspectHttpResponse(wrappedClient.Get(url, new Action<IRequest>(new RawHttpPump.PrepareThenInspectRequest(this, prepareRequest).Invoke), isLongRunning));
        }

        Task<IResponse> IHttpClient.Post(string url, Action<IRequest> prepareRequest, IDictionary<string, string> postData, bool isLongRunning)
        {
            httpBuffer.StartMonitor();
            return inspectHttpResponse(wrappedClient.Post(url, new Action<IRequest>(new RawHttpPump.InspectThenPrepareRequest(this, prepareRequest).Invoke), postData, isLongRunning));
        }
    }
}
