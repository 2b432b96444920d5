/*
 * Named debug output to the console. Info, debug and hex dumps print only while debugging is on,
 * which ConsoleCommand switches ("debug on" / "debug off"); errors always print.
 */
using System;
using System.Linq;

namespace Janus.Debug
{
    public class Debug
    {
        /// <summary>
        /// Shared instance for classes that do not name their own.
        /// </summary>
        public static readonly Debug DBG = new Debug("Janus");

        private static volatile bool _enabled = false;

        private readonly string _name;

        public Debug(string name)
        {
            _name = name;
        }

        public static bool Enabled
        {
            get { return _enabled; }
        }

        public void i(string msg)
        {
            if (_enabled) print("INFO", msg);
        }

        public void d(string msg)
        {
            if (_enabled) print("DEBUG", msg);
        }

        public void e(string msg)
        {
            print("ERROR", msg);
        }

        public void dbin(string label, byte[] data)
        {
            if (_enabled) print("DEBUG", label + " [" + hexify(data) + "]");
        }

        /// <summary>
        /// Bytes as upper-case hex pairs separated by spaces, e.g. "21 01 0D".
        /// </summary>
        public static string hexify(byte[] data)
        {
            return string.Join(" ", data.Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// Takes the tokens of a console line; the token after the first one turns debugging on or
        /// off.
        /// </summary>
        public static void ConsoleCommand(string[] tokens)
        {
            if (tokens.Length > 1 && tokens[1].ToLower() == "off")
                _enabled = false;
            else if (tokens.Length > 1 && tokens[1].ToLower() == "on")
                _enabled = true;
            ConsoleOut("Debug is " + (_enabled ? "on" : "off"));
        }

        public static void ConsoleOut(string msg)
        {
            Console.WriteLine(msg);
        }

        private void print(string level, string msg)
        {
            Console.WriteLine("[" + level + "] " + _name + ": " + msg);
        }
    }
}
