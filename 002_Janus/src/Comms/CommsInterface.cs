/*
 * Defines a byte-stream connection contract: connect, disconnect, report state, send bytes, and
 * raise events when the connection changes or data arrives. An internal variant also sends object
 * messages.
 */
namespace Janus.Comms
{
	// delegates
	public delegate void ConnectionStatusChangedEventHandler(bool isConnected);

	// --------
	public interface CommsInterface
	{
		void Connect();
		void Disconnect();
		bool IsConnected { get; }

	    void SendData(byte[] data);
        
		event ConnectionStatusChangedEventHandler onConnectionStatusChanged;

        event ReceivedFromNetworkEventHandler onReceivedFromNetwork;
	}

    internal interface ExtendedCommsInterface : CommsInterface
    {
        void SendData(object msg);
    }
}
