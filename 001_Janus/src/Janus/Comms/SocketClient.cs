/*
 * Sets out the socket contract a device class talks through: it connects with ConnectTo, sends
 * bytes with SendDataASync, and follows the link through status, receive and transmit events.
 */
using Crestron.SimplSharp;

namespace Janus.Comms
{
    /// <summary>
    /// Extends CommsInterface, so implementers must meet that contract as well.
    /// </summary>
    internal interface SocketClient : CommsInterface
    {
        //EVENTS: 

        event Socket.J_SocketStatusChangeEventHandler SocketStatusChange;
        event Socket.J_SocketRXEventHandler DataRX;
        event Socket.J_SocketTXEventHandler DataTX;

        ///<summary>
        ///Property Port can be used to get the port for the current connection.
        ///</summary>
        int Port { get; }
        ///<summary>
        ///Property RemoteAddress can be used to retrieve the remote's host address and port as a string.
        ///NOTE: should only be used after a new connection has been formed. 
        ///</summary>
        string RemoteAddress { get; }
        ///<summary>
        ///Property LocalAddress can be used to retrieve the local interface address and port as a string.
        ///NOTE: should only be used AFTER a new connection has been formed.!!
        ///</summary>
        string LocalAddress { get; }
        void SendDataASync(byte[] theData);
        /// <summary>
        /// Like the overload below, but also takes a buffer size.
        /// </summary>
        void ConnectTo(string host, int port, int bufferSize);
        void ConnectTo(string host, int port);

    }
}
