/*
 * Message handler of the streamer protocol. Reply frames are 0x21, zone, command code, answer
 * code, data length, data, 0x0D; they may arrive split over reads or several in one. A reply whose
 * zone and command code match the request in flight is delivered with that request's tag, any
 * other with an empty tag. While connected it calls the streamer's Poll and SendHeartbeat on a
 * period.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Janus.Crestron.Arcam.STSeries;
using Janus.Timer;

namespace Janus.MessageHandler
{
    internal class NetworkStreamerMsgHandler : MessageHandlerBase
    {
        private const byte FRAME_START = 0x21;
        private const byte FRAME_END = 0x0D;
        private const int POLL_MS = 2000;
        private const int HEARTBEAT_MS = 10000;

        private readonly NetworkStreamerCS _streamer;
        private readonly List<byte> _rxBuffer = new List<byte>();
        private readonly AsyncTimer _pollTimer = new AsyncTimer("POLL");
        private readonly AsyncTimer _heartbeatTimer = new AsyncTimer("HEARTBEAT");

        public NetworkStreamerMsgHandler(NetworkStreamerCS streamer)
        {
            _streamer = streamer;
            _pollTimer.Callback = t => _streamer.Poll();
            _heartbeatTimer.Callback = t => _streamer.SendHeartbeat();
        }

        public override void Dispose()
        {
            _pollTimer.Stop();
            _heartbeatTimer.Stop();
            base.Dispose();
        }

        protected override void OnConnectStateChanged(bool connected)
        {
            if (connected)
            {
                lock (_rxBuffer) _rxBuffer.Clear();
                _pollTimer.CreateTimerWithRepeat(POLL_MS, POLL_MS);
                _heartbeatTimer.CreateTimerWithRepeat(HEARTBEAT_MS, HEARTBEAT_MS);
            }
            else
            {
                _pollTimer.Stop();
                _heartbeatTimer.Stop();
            }
        }

        protected override void ProcessReceived(byte[] data)
        {
            List<byte[]> frames;
            lock (_rxBuffer)
            {
                _rxBuffer.AddRange(data);
                frames = extractFrames(_rxBuffer);
            }
            foreach (byte[] frame in frames)
            {
                byte zone = frame[1];
                byte commandCode = frame[2];
                MessageItem request = CompleteCurrent(msg => msg.Command.Length > 2 && msg.Command[1] == zone && msg.Command[2] == commandCode);
                string tag = request != null ? request.Tag : "";
                if (frame[3] != 0)
                {
                    Janus.Debug.Debug.DBG.e("Command " + commandCode.ToString("X2") + " answered with error " + frame[3].ToString("X2"));
                    continue;
                }
                try
                {
                    _streamer.OnCompleteMessageReceived(zone, commandCode, Encoding.Latin1.GetString(frame, 5, frame[4]), tag);
                }
                catch (Exception ex)
                {
                    Janus.Debug.Debug.DBG.e("Reply " + commandCode.ToString("X2") + " not handled: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Takes every complete frame off the front of the buffer. Bytes before a start byte are
        /// dropped, and a start byte whose frame does not end with 0x0D is skipped so the search
        /// resumes after it; an incomplete frame stays for the next read.
        /// </summary>
        private static List<byte[]> extractFrames(List<byte> buffer)
        {
            var frames = new List<byte[]>();
            while (true)
            {
                int start = buffer.IndexOf(FRAME_START);
                if (start < 0)
                {
                    buffer.Clear();
                    break;
                }
                buffer.RemoveRange(0, start);
                if (buffer.Count < 5)
                    break;
                int total = 6 + buffer[4];
                if (buffer.Count < total)
                    break;
                if (buffer[total - 1] != FRAME_END)
                {
                    buffer.RemoveAt(0);
                    continue;
                }
                frames.Add(buffer.GetRange(0, total).ToArray());
                buffer.RemoveRange(0, total);
            }
            return frames;
        }
    }
}
