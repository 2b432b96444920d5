/*
 * Wraps the control system's HTTP client, request and response behind interfaces. A client is
 * configured through write-only settings and creates a request with NewRequest. The caller sets
 * the request's URL, method, body and headers and passes it to Dispatch, which returns a response
 * exposing its code, headers, and content as bytes or text.
 */
using System.Collections.Generic;
using Crestron.SimplSharp.Net.Http;

namespace Janus.Comms
{
    /// <summary>
    /// Wraps an HTTP client of the control system
    /// </summary>
    interface ICrestronClient
    {
        string UserName { set; }

        string Password { set; }

        string UserAgent { set; }

        bool KeepAlive { set; }

        string Accept { set; }

        int Timeout { set; }

        bool TimeoutEnabled { set; }

        ICrestronClientRequest NewRequest();

        ICrestronClientResponse Dispatch(ICrestronClientRequest request);
    }

    /// <summary>
    /// Wraps an HTTP request of the control system
    /// </summary>
    interface ICrestronClientRequest
    {
        UrlParser Url { get; set; }

        string RequestType { set; }

        byte[] ContentBytes { set; }

        string ContentString { set; }

        string ContentType { set; }

        void SetHeaderValue(string key, string value);
    }

    /// <summary>
    /// Wraps an HTTP response of the control system
    /// </summary>
    interface ICrestronClientResponse
    {
        int Code { get; }

        string FirstHeader { get; }

        byte[] ContentBytes { get; }

        string ContentString { get; }

        /// <summary>
        /// Fills the caller's dictionary rather than returning a new one.
        /// </summary>
        void GetHeaders(Dictionary<string, string> outHeaders);
    }
}
