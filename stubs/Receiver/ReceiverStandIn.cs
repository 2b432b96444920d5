/*
 * Stand-in for the receiver device (not the real unit): it keeps the unit's state and answers
 * request frames 0x21, zone, command code, data length, data, 0x0D with reply frames 0x21, zone,
 * command code, answer code, data length, data, 0x0D. Data 0xF0 asks for the current value;
 * other data sets it. Unknown command codes answer 0x85, bad data 0x84.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Receiver
{
    public class ReceiverStandIn
    {
        private const byte QUERY = 0xF0;
        private const byte OK = 0x00;
        private const byte BAD_PARAMETER = 0x84;
        private const byte UNKNOWN_COMMAND = 0x85;
        private static readonly string[] NOW_PLAYING = { "Title", "Artist", "Album", "Application", "48 kHz", "FLAC" };

        private readonly object _lock = new object();
        public bool PowerOn = true;
        public byte Volume = 30;
        public bool Muted;
        public byte Source = 1;
        public byte AutoShutdown = 2;
        public byte DacFilter;
        public byte DarkMode;
        public byte Transport = 2;
        public int Track = 1;
        private readonly Dictionary<byte, byte> _limits = new Dictionary<byte, byte> { { (byte)'e', 99 }, { (byte)'g', 99 }, { (byte)'f', 99 } };

        /// <summary>
        /// Adds the bytes to the pending ones and returns the replies to every complete request.
        /// </summary>
        public byte[] Feed(List<byte> pending, byte[] data)
        {
            var replies = new List<byte>();
            pending.AddRange(data);
            while (true)
            {
                int start = pending.IndexOf(0x21);
                if (start < 0) { pending.Clear(); break; }
                pending.RemoveRange(0, start);
                if (pending.Count < 4 || pending.Count < 5 + pending[3]) break;
                int total = 5 + pending[3];
                if (pending[total - 1] == 0x0D)
                    replies.AddRange(Answer(pending[1], pending[2], pending.GetRange(4, pending[3]).ToArray()));
                pending.RemoveRange(0, pending[total - 1] == 0x0D ? total : 1);
            }
            return replies.ToArray();
        }

        private byte[] Answer(byte zone, byte code, byte[] data)
        {
            lock (_lock)
            {
                byte answer = OK;
                byte[] reply = null;
                if (data.Length == 0)
                    answer = BAD_PARAMETER;
                else
                    reply = Apply(code, data, ref answer);
                if (reply == null && answer == OK)
                    answer = UNKNOWN_COMMAND;
                reply = answer == OK ? reply : new byte[0];
                var frame = new List<byte> { 0x21, zone, code, answer, (byte)reply.Length };
                frame.AddRange(reply);
                frame.Add(0x0D);
                return frame.ToArray();
            }
        }

        private byte[] Apply(byte code, byte[] data, ref byte answer)
        {
            byte value = data[0];
            bool query = value == QUERY;
            switch (code)
            {
                case 0x00:
                    if (!query && value > 1) break;
                    if (!query) PowerOn = value == 1;
                    return new[] { (byte)(PowerOn ? 1 : 0) };
                case 0x04:
                    return new byte[] { value, 1, 5 };
                case 0x08:
                    if (data.Length < 2 || value != 0x15) break;
                    PressKey(data[1]);
                    return data;
                case 0x0D:
                    if (!query && value > 99) break;
                    if (!query) SetVolume(value);
                    return new[] { Volume };
                case 0x0E:
                    if (!query && value > 1) break;
                    if (!query) Muted = value == 0;
                    return new[] { (byte)(Muted ? 0 : 1) };
                case 0x1C:
                    return new[] { Transport };
                case 0x1D:
                    if (!query && !SelectSource(value)) break;
                    return new[] { Source };
                case 0x25:
                    return new byte[] { 0 };
                case (byte)'X':
                    if (!query && value > 5) break;
                    if (!query) AutoShutdown = value;
                    return new[] { AutoShutdown };
                case (byte)'Z':
                    return new[] { (byte)(PowerOn && Source <= 4 ? 1 : 0) };
                case (byte)'a':
                    if (!query && value > 6) break;
                    if (!query) DacFilter = value;
                    return new[] { DacFilter };
                case (byte)'h':
                    if (!query && value > 6) break;
                    if (!query) DarkMode = value;
                    return new[] { DarkMode };
                case (byte)'e': case (byte)'g': case (byte)'f':
                    if (!query && value > 99) break;
                    if (!query) _limits[code] = value;
                    if (Volume > _limits[(byte)'f']) Volume = _limits[(byte)'f'];
                    return new[] { _limits[code] };
                case (byte)'^':
                    return Encoding.ASCII.GetBytes("ST60");
                case (byte)'d':
                    if (value < 0xF0 || value > 0xF5) break;
                    var reply = new List<byte> { value };
                    if (Source >= 5)
                        reply.AddRange(Encoding.ASCII.GetBytes(NOW_PLAYING[value - 0xF0] + (value == 0xF0 ? " " + Track : "")));
                    return reply.ToArray();
                default:
                    return null;
            }
            answer = BAD_PARAMETER;
            return null;
        }

        private void SetVolume(int level)
        {
            Volume = (byte)Math.Max(0, Math.Min(level, _limits[(byte)'f']));
        }

        /// <summary>
        /// Direct source codes 1..4 select DIG1..DIG4; 0x0B (NET) and 0x0C (USB) report as 5 and 6.
        /// </summary>
        private bool SelectSource(byte value)
        {
            if (value >= 1 && value <= 4) Source = value;
            else if (value == 0x0B) Source = 5;
            else if (value == 0x0C) Source = 6;
            else return false;
            return true;
        }

        private void PressKey(byte key)
        {
            switch ((char)key)
            {
                case '{': PowerOn = true; break;
                case '|': PowerOn = false; break;
                case '^': SelectSource(1); break;
                case 'b': SelectSource(2); break;
                case (char)27: SelectSource(3); break;
                case 'a': SelectSource(4); break;
                case '\\': SelectSource(0x0B); break;
                case ']': SelectSource(0x0C); break;
                case (char)21: SetVolume(Volume + 1); break;
                case (char)17: SetVolume(Volume - 1); break;
                case (char)26: Muted = true; break;
                case 'x': Muted = false; break;
                case '5': Transport = 2; break;
                case '0': Transport = 3; break;
                case '6': Transport = 0; break;
                case (char)11: Track++; break;
                case '!': Track = Math.Max(1, Track - 1); break;
            }
        }

        public static string Hex(byte[] data)
        {
            return BitConverter.ToString(data).Replace('-', ' ');
        }
    }
}
