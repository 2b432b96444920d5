/*
 * TCP client over System.Net.Sockets. Connect starts connecting in the background and keeps
 * retrying until Disconnect; a dropped link is reported and reconnected the same way. Received
 * bytes are raised as they arrive, so frames may come split or joined.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using Janus.Timer;

namespace Janus.Comms
{
    /// <summary>
    /// Reports everything twice: SocketStatusChange and DataRX pass this client along with the
    /// value, while onConnectionStatusChanged and onReceivedFromNetwork pass only the value.
    /// statusChanged and receive raise the client-carrying event first. DataTX fires only after a
    /// write that did not throw.
    /// </summary>
    internal class TCPSocketClient : SocketClient, IDisposable
    {
        /// <summary>
        /// Delay before the next attempt after a failed connect or a dropped link. The first
        /// attempt after Connect runs at 0 ms.
        /// </summary>
        private const int RECONNECT_MS = 2000;

        /// <summary>
        /// Guards _client and _wantConnected, which the caller's thread, the reconnect timer's pool
        /// thread and the reader thread all use. Events are always raised outside it.
        /// </summary>
        private readonly object _lock = new object();
        private readonly AsyncTimer _reconnectTimer = new AsyncTimer("RECONNECT");
        private string _host;
        private int _port;
        /// <summary>
        /// receive reads this when a link's reader starts, so one DataRX or onReceivedFromNetwork
        /// carries at most this many bytes, 4096 unless Initialise sets another size.
        /// </summary>
        private int _bufferSize = 4096;
        private TcpClient _client;
        /// <summary>
        /// Set from Connect until Disconnect. tryConnect and dropped schedule a retry only while it
        /// is set.
        /// </summary>
        private bool _wantConnected;

        public TCPSocketClient()
        {
            // Each attempt runs on the timer's pool thread, so Connect returns before the link is
            // up.
            _reconnectTimer.Callback = t => tryConnect();
        }

        public event ConnectionStatusChangedEventHandler onConnectionStatusChanged;
        public event ReceivedFromNetworkEventHandler onReceivedFromNetwork;
        public event Socket.J_SocketStatusChangeEventHandler SocketStatusChange;
        public event Socket.J_SocketRXEventHandler DataRX;
        public event Socket.J_SocketTXEventHandler DataTX;

        public int Port
        {
            get { return _port; }
        }

        public string RemoteAddress
        {
            get { lock (_lock) return _client != null && _client.Connected ? _client.Client.RemoteEndPoint.ToString() : ""; }
        }

        public string LocalAddress
        {
            get { lock (_lock) return _client != null && _client.Connected ? _client.Client.LocalEndPoint.ToString() : ""; }
        }

        public bool IsConnected
        {
            get { lock (_lock) return _client != null && _client.Connected; }
        }

        /// <summary>
        /// Only stores the settings. A live link stays as it is, and the values are used by the
        /// next tryConnect.
        /// </summary>
        public void Initialise(string host, int port, int bufferSize)
        {
            _host = host;
            _port = port;
            _bufferSize = bufferSize;
        }

        public void ConnectTo(string host, int port, int bufferSize)
        {
            Initialise(host, port, bufferSize);
            Connect();
        }

        public void ConnectTo(string host, int port)
        {
            // Keeps the buffer size already set.
            ConnectTo(host, port, _bufferSize);
        }

        public void Connect()
        {
            lock (_lock)
            {
                // Connect while a link is already wanted does nothing, even when host or port have
                // changed since; Disconnect must run first.
                if (_wantConnected)
                    return;
                _wantConnected = true;
            }
            _reconnectTimer.CreateTimer(0);
        }

        public void Disconnect()
        {
            TcpClient client;
            lock (_lock)
            {
                // Cleared under the lock so that a concurrent tryConnect or dropped sees it and
                // does not schedule another attempt.
                _wantConnected = false;
                client = _client;
                _client = null;
            }
            _reconnectTimer.Stop();
            // Only a live link is reported as lost. Closing it ends the reader's Read; dropped
            // then finds _client no longer matches and stays silent, so the loss is reported once.
            if (client != null)
            {
                client.Close();
                statusChanged(false);
            }
        }

        public void SendData(byte[] data)
        {
            TcpClient client;
            // The reference is taken under the lock and the write runs outside it, so a slow write
            // does not hold up Disconnect or the reader. With no link the data is discarded
            // without an event.
            lock (_lock) client = _client;
            if (client == null)
                return;
            try
            {
                client.GetStream().Write(data, 0, data.Length);
            }
            catch (Exception)
            {
                dropped(client);
                return;
            }
            var handler = DataTX;
            if (handler != null)
                handler(this, data);
        }

        public void SendDataASync(byte[] theData)
        {
            // Returns at once. The write, any DataTX and any drop handling happen later on a pool
            // thread.
            ThreadPool.QueueUserWorkItem(state => SendData(theData));
        }

        public void Dispose()
        {
            Disconnect();
        }

        private void tryConnect()
        {
            var client = new TcpClient();
            try
            {
                // Blocks the timer thread until the connection succeeds or throws.
                client.Connect(_host, _port);
            }
            catch (Exception ex)
            {
                Janus.Debug.Debug.DBG.d("TCPSocketClient connect to " + _host + ":" + _port + " failed: " + ex.Message);
                client.Close();
                // Retries only while a link is still wanted, so a failure after Disconnect ends
                // the loop.
                lock (_lock)
                    if (_wantConnected)
                        _reconnectTimer.CreateTimer(RECONNECT_MS);
                return;
            }
            lock (_lock)
            {
                // Either Disconnect ran during the attempt or another attempt already installed a
                // client; this connection is closed and never reported.
                if (!_wantConnected || _client != null)
                {
                    client.Close();
                    return;
                }
                _client = client;
            }
            // Reported before the reader starts, so handlers see the connected state before any
            // received data.
            statusChanged(true);
            // One reader per link. A background thread does not keep the process alive while it is
            // blocked in Read.
            var reader = new Thread(() => receive(client)) { IsBackground = true, Name = "TCPSocketClient RX" };
            reader.Start();
        }

        private void receive(TcpClient client)
        {
            var buffer = new byte[_bufferSize];
            try
            {
                var stream = client.GetStream();
                int count;
                // Read returns 0 when the remote end closes. An exception, including the one
                // caused by Disconnect closing the socket, also ends the loop. Both paths reach
                // dropped.
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // Each event gets its own array of exactly count bytes, so handlers may keep
                    // it while buffer is reused. For example, 7 bytes arriving give a 7-byte
                    // array, not 4096.
                    var data = new byte[count];
                    Array.Copy(buffer, data, count);
                    var rx = DataRX;
                    if (rx != null)
                        rx(this, data);
                    var handler = onReceivedFromNetwork;
                    if (handler != null)
                        handler(data);
                }
            }
            catch (Exception ex)
            {
                Janus.Debug.Debug.DBG.d("TCPSocketClient receive ended: " + ex.Message);
            }
            dropped(client);
        }

        /// <summary>
        /// Reports a link lost by this client and schedules a reconnect; a link that Disconnect
        /// already closed is not reported twice.
        /// </summary>
        private void dropped(TcpClient client)
        {
            lock (_lock)
            {
                // Compared by identity: a client that is already gone or was replaced is ignored,
                // so a late failure of an old link cannot clear a newer one.
                if (_client != client)
                    return;
                _client = null;
                // The retry is scheduled under the lock, before listeners hear of the drop.
                if (_wantConnected)
                    _reconnectTimer.CreateTimer(RECONNECT_MS);
            }
            client.Close();
            statusChanged(false);
        }

        private void statusChanged(bool isConnected)
        {
            var status = SocketStatusChange;
            if (status != null)
                status(this, isConnected);
            var handler = onConnectionStatusChanged;
            if (handler != null)
                handler(isConnected);
        }
    }
}
