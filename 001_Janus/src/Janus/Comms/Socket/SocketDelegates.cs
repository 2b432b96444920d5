/*
 * Events of a socket client: link state changes, bytes received and bytes sent.
 */
namespace Janus.Comms.Socket
{
    internal delegate void J_SocketStatusChangeEventHandler(SocketClient client, bool isConnected);

    internal delegate void J_SocketRXEventHandler(SocketClient client, byte[] data);

    internal delegate void J_SocketTXEventHandler(SocketClient client, byte[] data);
}
