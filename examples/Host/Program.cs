/*
 * Example host. It does the part of the control system that is not here and no more:
 *   receiver [ADDRESS]          the driver framework loading AvReceiver_Arcam_ST60_IP
 *   ir                          the driver framework loading IrAudioVideoSwitcher
 *   streamer tcp [ADDRESS]      a control program module using the public NetworkStreamerCS
 *   streamer serial             the same over the serial path, answered by the receiver stand-in
 * Commands are read from the console, one per line; "quit" ends.
 */
extern alias lib002;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Drivers.AudioVideoSwitchers;
using Crestron.RAD.Drivers.AVReceivers;
using Crestron.RAD.DeviceTypes.AudioVideoSwitcher.Extender;
using Crestron.SimplSharp;
using Receiver;
using Streamer = lib002::Janus.Crestron.Arcam.STSeries.NetworkStreamerCS;

namespace Host
{
    /// <summary>
    /// Each mode builds its object, drives it from console lines, and disposes it when input ends
    /// or "quit" is read.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Returns 0 once a mode has run and 1 after the usage line for a missing or unknown mode.
        /// For example, "Host streamer" alone gives link "tcp" and address 127.0.0.1.
        /// </summary>
        private static int Main(string[] args)
        {
            string mode = args.Length > 0 ? args[0] : "";
            switch (mode)
            {
                case "receiver":
                    RunReceiver(args.Length > 1 ? args[1] : "127.0.0.1");
                    return 0;
                case "ir":
                    RunIr();
                    return 0;
                case "streamer":
                    RunStreamer(args.Length > 1 ? args[1] : "tcp", args.Length > 2 ? args[2] : "127.0.0.1");
                    return 0;
            }
            Console.WriteLine("usage: Host receiver [ADDRESS] | ir | streamer tcp [ADDRESS] | streamer serial");
            return 1;
        }

        private static string DataFile(string name)
        {
            // Data files are looked up next to the running program, not in the working directory.
            return File.ReadAllText(Path.Combine(AppContext.BaseDirectory, name));
        }

        /// <summary>
        /// Lazy: each line is yielded as soon as it is read. Blank lines are skipped, and "quit"
        /// with surrounding spaces also ends input. Inner runs of spaces yield empty tokens: "mute
        /// on" gives "mute", "", "on".
        /// </summary>
        private static IEnumerable<string[]> Commands()
        {
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim().Length > 0)
                    yield return line.Trim().Split(' ');
            }
        }

        private static void RunReceiver(string address)
        {
            var driver = new AvReceiver_Arcam_ST60_IP { EnableLogging = true };
            driver.ConvertJsonFileToDriverData(DataFile("AvReceiver_Arcam_ST60_IP.json"));
            // The driver data must be loaded before Initialize. The port is fixed at 50000.
            driver.Initialize(IPAddress.Parse(address), 50000);
            var protocol = driver.AudioVideoSwitcherProtocol;
            // Every command below acts on this one extender.
            AudioVideoExtender output = protocol.GetExtenderByApiIdentifier("OUTPUT#1");
            // State prints on each extender change and each connection change, besides the print
            // after every command.
            output.StateChanged += (extender, property) => PrintState(protocol.IsConnected, extender);
            protocol.ConnectedChanged += connected => PrintState(connected, output);
            foreach (string[] cmd in Commands())
            {
                // The rest of the line is rejoined, so "support call the desk" passes "call the
                // desk".
                string arg = string.Join(" ", cmd.Skip(1));
                switch (cmd[0])
                {
                    // "route" with no argument passes null as the input.
                    case "route": protocol.RouteAudioInput(arg.Length > 0 ? arg : null, output.ApiIdentifier); break;
                    case "volume":
                        if (arg == "up") protocol.ExtenderPressVolumeUp(output);
                        else if (arg == "down") protocol.ExtenderPressVolumeDown(output);
                        else protocol.ExtenderSetVolume(output, uint.Parse(arg));
                        break;
                    case "mute":
                        if (arg == "on") protocol.ExtenderMuteOn(output);
                        else if (arg == "off") protocol.ExtenderMuteOff(output);
                        else protocol.ExtenderMute(output);
                        break;
                    case "power":
                        if (arg == "on") protocol.ExtenderPowerOn(output);
                        else protocol.ExtenderPowerOff(output);
                        break;
                    case "support": protocol.SetUserAttribute("Support", arg); break;
                    // continue skips the pause and the state print for unknown commands.
                    default: Console.WriteLine("commands: route [inputN], volume N|up|down, mute [on|off], power on|off, support TEXT, quit"); continue;
                }
                // Gives a reply time to update the extender before printing. Later replies still
                // show through the StateChanged print.
                Thread.Sleep(300);
                PrintState(protocol.IsConnected, output);
            }
            driver.Dispose();
        }

        private static void PrintState(bool connected, AudioVideoExtender output)
        {
            Console.WriteLine(string.Format("state: connected={0} {1} power={2} muted={3} volume={4}%",
                connected, output.ApiIdentifier, output.PowerIsOn, output.Muted, output.VolumePercent));
        }

        private static void RunIr()
        {
            var switcher = new IrAudioVideoSwitcher { EnableLogging = true };
            switcher.ConvertJsonFileToDriverData(DataFile("IrAudioVideoSwitcher.json"));
            // Inputs are listed first, then outputs, with the ids that the ir commands take.
            foreach (var list in new[] { switcher.GetRoutableInputs(), switcher.GetRoutableOutputs() })
                foreach (IrAudioVideoExtender extender in list)
                    Console.WriteLine(extender.Id + " \"" + extender.Name + "\" IR code " + extender.NumberAsString);
            foreach (string[] cmd in Commands())
            {
                // Each ir command needs exactly four tokens, for example "ir route in1 out2".
                if (cmd.Length == 4 && cmd[0] == "ir" && cmd[1] == "route")
                    switcher.RouteAudioInput(cmd[2], cmd[3]);
                else if (cmd.Length == 4 && cmd[0] == "ir" && cmd[1] == "video")
                    switcher.RouteVideoInput(cmd[2], cmd[3]);
                else if (cmd.Length == 4 && cmd[0] == "ir" && cmd[1] == "volume")
                    ((IVolume)switcher.GetRoutableInputs().First(input => input.Id == cmd[2])).SetVolume(uint.Parse(cmd[3]));
                else
                    Console.WriteLine("commands: ir route INPUT OUTPUT, ir video INPUT OUTPUT, ir volume INPUT N, quit");
            }
            switcher.Dispose();
        }

        private static void RunStreamer(string link, string address)
        {
            var streamer = new Streamer();
            var unit = new ReceiverStandIn();
            var pending = new List<byte>();
            streamer.DigitalOutCallbackFn = (join, value) => Console.WriteLine("digital " + join + " = " + value);
            streamer.AnalogOutCallbackFn = (join, value) => Console.WriteLine("analog " + join + " = " + value);
            streamer.StrOutArrayCallbackFn = (join, index, value) => Console.WriteLine("serial array " + join + "[" + index + "] = " + value);
            streamer.StrOutCallbackFn = (join, value) =>
            {
                if (join != (ushort)Streamer.SerialJoin.SERIAL_TX)
                {
                    Console.WriteLine("serial " + join + " = " + value);
                    return;
                }
                // The serial line: frames on join 1 go to the stand-in, its replies come back
                // through SetSerialRx a moment later, as they would from the unit.
                byte[] frame = Encoding.Latin1.GetBytes(value.ToString());
                Console.WriteLine("serial 1 = " + ReceiverStandIn.Hex(frame));
                byte[] reply = unit.Feed(pending, frame);
                // The reply is delivered later on a pool thread, not from inside this callback, so
                // the streamer's send returns before its reply comes in.
                ThreadPool.QueueUserWorkItem(state => streamer.SetSerialRx(Encoding.Latin1.GetString(reply)));
            };
            // Any link other than "serial" uses TCP, so "streamer foo" connects to the address on
            // port 50000.
            if (link == "serial")
                streamer.CreateSerialConnection(99, 99, 99);
            else
                streamer.CreateTCPConnection(address, 50000, 99, 99, 99);
            foreach (string[] cmd in Commands())
            {
                string arg = string.Join(" ", cmd.Skip(1));
                // A parse error or a failing call is printed, and reading continues with the next
                // line.
                try
                {
                    switch (cmd[0])
                    {
                        case "fnPower": streamer.fnPower(arg); break;
                        case "fnSetInput": streamer.fnSetInput(arg); break;
                        case "fnSetVolume": streamer.fnSetVolume(ushort.Parse(arg)); break;
                        case "fnVolumeInc": streamer.fnVolumeInc(arg); break;
                        case "fnMute": streamer.fnMute(arg); break;
                        case "fnRC5Command": streamer.fnRC5Command(arg); break;
                        case "fnAutoShutdown": streamer.fnAutoShutdown(ushort.Parse(arg)); break;
                        case "fnDacFilter": streamer.fnDacFilter(ushort.Parse(arg)); break;
                        case "fnDarkMode": streamer.fnDarkMode(ushort.Parse(arg)); break;
                        case "ConsoleCommand": streamer.ConsoleCommand(arg); break;
                        case "Connect": streamer.Connect(); break;
                        case "Disconnect": streamer.Disconnect(); break;
                        case "Reconnect": streamer.Reconnect(); break;
                        // Sets the streamer's field directly; a non-number throws and is reported
                        // by the catch below.
                        case "limitPoll": streamer.limitPoll = int.Parse(arg); break;
                        default: Console.WriteLine("commands: fnPower, fnSetInput, fnSetVolume, fnVolumeInc, fnMute, fnRC5Command, fnAutoShutdown, fnDacFilter, fnDarkMode, ConsoleCommand, Connect, Disconnect, Reconnect, limitPoll, quit"); break;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(cmd[0] + " failed: " + ex.GetType().Name + ": " + ex.Message);
                }
            }
            // Runs once input ends or "quit" is read.
            streamer.Dispose();
        }
    }
}
