/*
 * Declares the contract shared by stream transports: open and close the link, report whether it is
 * up, send raw bytes, and raise events when the link state changes or data arrives.
 * ExtendedCommsInterface adds a send that takes a message object instead of bytes.
 */
namespace Janus.Comms
{
    /// <summary>
    /// Called when the connection state of a comms object changes
    /// </summary>
    /// <param name="isConnected"></param>
    delegate void ConnectionStatusChangedEventHandler(bool isConnected);

    /// <summary>
    /// Common interface of all stream based comms objects
    /// </summary>
    interface CommsInterface
    {
        void Connect();

        void Disconnect();

        bool IsConnected { get; }

        void SendData(byte[] data);

        event ConnectionStatusChangedEventHandler onConnectionStatusChanged;

        event ReceivedFromNetworkEventHandler onReceivedFromNetwork;
    }

    /// <summary>
    /// Comms objects that can also send arbitrary message objects
    /// </summary>
    interface ExtendedCommsInterface : CommsInterface
    {
        void SendData(object msg);
    }
}
