/*
 * Hosts the lib002 NetworkStreamerCS in-process and records every output callback in Joins as
 * text. Join 1 of the string callback carries outgoing serial frames: each frame is logged in
 * Frames as spaced hex, passed to Answer, and the reply is pushed back through SetSerialRx on a
 * thread-pool thread. Device serves another ReceiverStandIn over loopback TCP with one thread per
 * client. Saw, Sent and Wait poll every 20 ms until their condition holds or the timeout passes.
 */
extern alias lib002;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Receiver;
using Streamer = lib002::Janus.Crestron.Arcam.STSeries.NetworkStreamerCS;

namespace Tests
{
    /// <summary>
    /// 002's streamer with its four callbacks recorded as "d2=1", "a1=40", "s4=NET"; on the
    /// serial path Answer replies to its frames, by default the receiver stand-in.
    /// </summary>
    internal class Rig : IDisposable
    {
        public readonly Streamer Streamer = new Streamer();
        public readonly ReceiverStandIn Unit = new ReceiverStandIn();
        /// <summary>
        /// Joins and Frames are written on callback threads and read on the test thread, so every
        /// access locks the list itself, and tests that touch them do the same.
        /// </summary>
        public readonly List<string> Joins = new List<string>();
        public readonly List<string> Frames = new List<string>();
        /// <summary>
        /// Tests can replace this to withhold or alter the reply to chosen frames; Feed stays
        /// callable as the fallback.
        /// </summary>
        public Func<byte[], byte[]> Answer;
        /// <summary>
        /// Keeps bytes left over between Feed calls, so a frame split across writes can still be
        /// completed.
        /// </summary>
        private readonly List<byte> _pending = new List<byte>();

        public Rig()
        {
            Answer = Feed;
            Streamer.DigitalOutCallbackFn = (join, value) => Add("d" + join + "=" + value);
            Streamer.AnalogOutCallbackFn = (join, value) => Add("a" + join + "=" + value);
            Streamer.StrOutArrayCallbackFn = (join, index, value) => Add("sa" + join + "=" + value);
            Streamer.StrOutCallbackFn = (join, value) =>
            {
                if (join != 1) { Add("s" + join + "=" + value); return; }
                // Latin1 maps each character 0 to 255 to one byte, so frame bytes survive the
                // string round trip in both directions.
                byte[] frame = Encoding.Latin1.GetBytes(value.ToString());
                string hex = ReceiverStandIn.Hex(frame);
                lock (Frames) Frames.Add(hex);
                byte[] reply = Answer(frame);
                // The reply is injected from a pool thread, not inside this callback; an empty
                // reply still queues a call with an empty string.
                ThreadPool.QueueUserWorkItem(s => Streamer.SetSerialRx(Encoding.Latin1.GetString(reply)));
            };
        }

        public byte[] Feed(byte[] frame)
        {
            return Unit.Feed(_pending, frame);
        }

        private void Add(string join)
        {
            lock (Joins) Joins.Add(join);
        }

        /// <summary>
        /// Matches any entry recorded so far, not only the latest, so tests clear Joins when they
        /// need a new occurrence.
        /// </summary>
        public bool Saw(string join, int ms = 4000)
        {
            return Wait(() => { lock (Joins) return Joins.Contains(join); }, ms);
        }

        public bool Sent(string hex, int ms = 4000)
        {
            return Wait(() => { lock (Frames) return Frames.Contains(hex); }, ms);
        }

        /// <summary>
        /// The condition is checked before any sleep, so one that already holds returns at once;
        /// false is returned only after a failed check past the deadline.
        /// </summary>
        public static bool Wait(Func<bool> condition, int ms = 4000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(ms);
            while (!condition())
            {
                if (DateTime.UtcNow > end) return false;
                Thread.Sleep(20);
            }
            return true;
        }

        public void Dispose()
        {
            Streamer.Dispose();
        }
    }

    /// <summary>The receiver stand-in served on a local TCP port; Drop closes the clients.</summary>
    internal class Device : IDisposable
    {
        public readonly ReceiverStandIn Unit = new ReceiverStandIn();
        private readonly TcpListener _listener;
        private readonly List<TcpClient> _clients = new List<TcpClient>();

        public Device(int port)
        {
            // Port 0 lets the OS choose a free port, which Port reads back from the bound
            // endpoint.
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            // A background thread does not keep the test process alive after the run.
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    // This throws SocketException once the listener is stopped, which ends the
                    // loop.
                    TcpClient client = _listener.AcceptTcpClient();
                    lock (_clients) _clients.Add(client);
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
        }

        private void Serve(TcpClient client)
        {
            // Each connection keeps its own pending bytes, so partial frames from different
            // clients never mix.
            var pending = new List<byte>();
            var buffer = new byte[1024];
            try
            {
                NetworkStream stream = client.GetStream();
                int read;
                // Read returns 0 when the peer closes; an exception raised after Drop closes the
                // client also ends the thread silently.
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    byte[] reply = Unit.Feed(pending, buffer.Take(read).ToArray());
                    stream.Write(reply, 0, reply.Length);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Only accepted clients are closed and the listener stays up, so a client can reconnect.
        /// </summary>
        public void Drop()
        {
            lock (_clients)
            {
                foreach (var client in _clients) client.Close();
                _clients.Clear();
            }
        }

        public void Dispose()
        {
            Drop();
            _listener.Stop();
        }
    }
}
