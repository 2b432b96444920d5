/*
 * Declares the request-based counterpart of the stream comms contract. A client connects, sends an
 * HTTPReq with a timeout, and answers through onReceivedFromServer, or through onReceivedHttpError
 * with the status code and body when a request fails. HTTPResp exposes the originating request,
 * the status, the headers, and the body as bytes or text.
 */
using System.Collections.Generic;

namespace Janus.Comms
{
    /// <summary>
    /// Called when an HTTP request fails
    /// </summary>
    delegate void ErrorFromHTTPEventHandler(HTTPReq request, int statusCode, string content);

    /// <summary>
    /// Response to an HTTP request
    /// </summary>
    public interface HTTPResp
    {
        HTTPReq Request { get; }

        int StatusCode { get; }

        string StatusMessage { get; }

        Dictionary<string, string> Headers { get; }

        byte[] getBytes();

        string getBody();
    }

    /// <summary>
    /// Common interface of all request based comms objects
    /// </summary>
    interface HttpCommsInterface
    {
        void Connect();

        void Disconnect();

        bool IsConnected { get; }

        void SendRequest(HTTPReq request, int timeout);

        event ConnectionStatusChangedEventHandler onConnectionStatusChanged;

        event ReceivedFromHTTPEventHandler onReceivedFromServer;

        event ErrorFromHTTPEventHandler onReceivedHttpError;
    }
}
