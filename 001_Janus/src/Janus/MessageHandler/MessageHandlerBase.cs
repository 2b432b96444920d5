/*
 * Request queue over a CommsInterface. Messages are sent one at a time, highest priority first and
 * in order within a priority, and only while the link is up. Each waits for its reply; with none
 * within its timeout it is resent up to its retry count and then dropped and reported. A SINGLE
 * message replaces a queued one with the same tag, so only one of them is in the queue at a time.
 * Subclasses parse the received bytes and complete the message in flight.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Janus.Comms;
using Janus.Timer;

namespace Janus.MessageHandler
{
    internal abstract class MessageHandlerBase : IDisposable
    {
        public enum ConnectState
        {
            DISCONNECTED = 0,
            CONNECTED = 1
        }

        public delegate void ConnectStateChangedEventHandler(int newState, int oldState);

        public event ConnectStateChangedEventHandler onConnectStateChanged;

        public event MessageTimedOutDelegate onMessageTimedOut;

        private readonly object _lock = new object();
        private readonly List<MessageItem> _queue = new List<MessageItem>();
        private readonly AsyncTimer _timeoutTimer = new AsyncTimer("MSG_TIMEOUT");
        private MessageItem _current;
        private DateTime _sentAt;
        private CommsInterface _comms;
        private ConnectState _state = ConnectState.DISCONNECTED;

        protected MessageHandlerBase()
        {
            _timeoutTimer.Callback = onTimeout;
        }

        public void Initialize(CommsInterface comms)
        {
            _comms = comms;
            _comms.onConnectionStatusChanged += commsStatusChanged;
            _comms.onReceivedFromNetwork += commsReceived;
        }

        public void OpenComms()
        {
            if (_comms != null)
                _comms.Connect();
        }

        public void CloseComms()
        {
            if (_comms != null)
                _comms.Disconnect();
        }

        public void AddMessage(MessageItem msg)
        {
            lock (_lock)
            {
                if (msg.BlockTag == BlockTagsType.SINGLE)
                    _queue.RemoveAll(queued => queued.Tag == msg.Tag);
                int index = _queue.FindIndex(queued => queued.Priority < msg.Priority);
                _queue.Insert(index < 0 ? _queue.Count : index, msg);
            }
            sendNext();
        }

        public virtual void Dispose()
        {
            _timeoutTimer.Stop();
            if (_comms != null)
            {
                _comms.onConnectionStatusChanged -= commsStatusChanged;
                _comms.onReceivedFromNetwork -= commsReceived;
            }
            lock (_lock)
            {
                _queue.Clear();
                _current = null;
            }
        }

        protected abstract void ProcessReceived(byte[] data);

        protected abstract void OnConnectStateChanged(bool connected);

        /// <summary>
        /// Ends the wait for the message in flight when the reply matches it, and returns that
        /// message; returns null for a reply that no request is waiting for.
        /// </summary>
        protected MessageItem CompleteCurrent(Predicate<MessageItem> isReplyTo)
        {
            lock (_lock)
            {
                MessageItem msg = _current;
                if (msg == null || !isReplyTo(msg))
                    return null;
                _current = null;
                _timeoutTimer.Stop();
                return msg;
            }
        }

        private void sendNext()
        {
            MessageItem msg;
            lock (_lock)
            {
                if (_current != null || _state != ConnectState.CONNECTED || _queue.Count == 0)
                    return;
                msg = _queue[0];
                _queue.RemoveAt(0);
                _current = msg;
            }
            transmit(msg);
        }

        private void transmit(MessageItem msg)
        {
            lock (_lock)
            {
                msg.Attempts++;
                _sentAt = DateTime.UtcNow;
                _timeoutTimer.CreateTimer(msg.TimeoutMs);
            }
            _comms.SendData(Encoding.Latin1.GetBytes(msg.Command));
        }

        private void onTimeout(AsyncTimer timer)
        {
            MessageItem msg;
            bool resend;
            lock (_lock)
            {
                msg = _current;
                if (msg == null || (DateTime.UtcNow - _sentAt).TotalMilliseconds < msg.TimeoutMs - 50)
                    return;
                resend = msg.Attempts <= msg.Retries;
                if (!resend)
                    _current = null;
            }
            if (resend)
            {
                transmit(msg);
                return;
            }
            Janus.Debug.Debug.DBG.e("No reply to " + msg.Tag + " after " + msg.Attempts + " tries");
            MessageTimedOutDelegate handler = onMessageTimedOut;
            if (handler != null)
                handler(msg);
            sendNext();
        }

        private void commsReceived(byte[] data)
        {
            ProcessReceived(data);
            sendNext();
        }

        /// <summary>
        /// A message in flight when the link drops goes back to the head of the queue and is sent
        /// again once the link is up.
        /// </summary>
        private void commsStatusChanged(bool isConnected)
        {
            ConnectState newState = isConnected ? ConnectState.CONNECTED : ConnectState.DISCONNECTED;
            ConnectState oldState;
            lock (_lock)
            {
                oldState = _state;
                if (oldState == newState)
                    return;
                _state = newState;
                if (!isConnected && _current != null)
                {
                    _current.Attempts = 0;
                    _queue.Insert(0, _current);
                    _current = null;
                    _timeoutTimer.Stop();
                }
            }
            OnConnectStateChanged(isConnected);
            ConnectStateChangedEventHandler handler = onConnectStateChanged;
            if (handler != null)
                handler((int)newState, (int)oldState);
            sendNext();
        }
    }
}
