/*
 * Serial transport whose port belongs to the control program: frames to send leave through
 * SerialTxDelegate, and bytes the program receives come in through SimplRxSerialMessage. Each char
 * of those strings is one byte.
 */
using System.Text;

namespace Janus.Comms
{
    internal class J_SerialPort : CommsInterface
    {
        private bool _connected;

        public event ConnectionStatusChangedEventHandler onConnectionStatusChanged;
        public event ReceivedFromNetworkEventHandler onReceivedFromNetwork;

        public StringParamDelegate SerialTxDelegate { get; set; }

        public bool IsConnected
        {
            get { return _connected; }
        }

        /// <summary>
        /// The port is always there, so opening it only marks the link up.
        /// </summary>
        public void Connect()
        {
            setConnected(true);
        }

        public void Disconnect()
        {
            setConnected(false);
        }

        public void SendData(byte[] data)
        {
            StringParamDelegate tx = SerialTxDelegate;
            if (_connected && tx != null)
                tx(Encoding.Latin1.GetString(data));
        }

        public void SimplRxSerialMessage(string msg)
        {
            ReceivedFromNetworkEventHandler handler = onReceivedFromNetwork;
            if (_connected && handler != null)
                handler(Encoding.Latin1.GetBytes(msg));
        }

        private void setConnected(bool connected)
        {
            if (_connected == connected)
                return;
            _connected = connected;
            ConnectionStatusChangedEventHandler handler = onConnectionStatusChanged;
            if (handler != null)
                handler(connected);
        }
    }
}
