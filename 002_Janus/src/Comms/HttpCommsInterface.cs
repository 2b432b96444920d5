/*
 * Defines an HTTP connection contract that sends requests with a timeout and reports connection
 * changes, server replies and HTTP errors through events. A response view exposes the originating
 * request, status, headers and the body as bytes or text.
 */
namespace Janus.Comms
{
	public delegate void ErrorFromHTTPEventHandler(HTTPReq request, int statusCode, string content);

	public interface HttpCommsInterface
	{
		void Connect();
		void Disconnect();
		bool IsConnected { get; }

        void SendRequest(HTTPReq request, int timeout);
        
		event ConnectionStatusChangedEventHandler onConnectionStatusChanged;
        
		event ReceivedFromHTTPEventHandler onReceivedFromServer;
		event ErrorFromHTTPEventHandler onReceivedHttpError;
	}

	public interface HTTPResp
	{
		HTTPReq Request { get; }
        
		int StatusCode { get; }
		string StatusMessage { get; }

		System.Collections.Generic.Dictionary<string, string> Headers { get; }

		byte[] getBytes();
		string getBody();
	}
}
