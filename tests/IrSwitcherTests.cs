/*
 * Checks IrAudioVideoSwitcher by capturing each code it sends through its IrPort delegate and
 * reading back the code string each endpoint carries. Endpoints come either from the JSON data
 * file next to the test binary or from DatFileRootObject trees that Extenders builds in memory.
 * Codes lists NumberAsString in collection order, so each expected array fixes both the content
 * and the position of every code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Drivers.AudioVideoSwitchers;
using Xunit;

namespace Tests
{
    public class IrSwitcherTests
    {
        private readonly IrAudioVideoSwitcher _switcher = new IrAudioVideoSwitcher();
        /// <summary>
        /// Codes are appended in send order, so the assertions check the sequence as well as the
        /// set.
        /// </summary>
        private readonly List<string> _emitted = new List<string>();

        public IrSwitcherTests()
        {
            // Each code the switcher sends through IrPort is added to _emitted, which the routing
            // assertions compare against.
            _switcher.IrPort = code => _emitted.Add(code);
        }

        /// <summary>
        /// Builds one extender per type, and all of them share one connections object with empty
        /// inputs and outputs.
        /// </summary>
        private static List<DatFileAudioVideoExtender> Extenders(params AudioVideoExtenderType[] types)
        {
            var connections = new DatFileConnections { inputs = new DatFileInputs(), outputs = new DatFileOutputs() };
            // An id is the enum name followed by the index, e.g. HdmiInput0, which the last test
            // passes as the route names.
            return types.Select((type, i) => new DatFileAudioVideoExtender { id = type + "" + i, type = type, connections = connections }).ToList();
        }

        private static string[] Codes(ICollection<IAudioVideoExtender> extenders)
        {
            // The cast throws InvalidCastException if any endpoint is not an IrAudioVideoExtender.
            return extenders.Cast<IrAudioVideoExtender>().Select(extender => extender.NumberAsString).ToArray();
        }

        [Fact]
        public void DataFileEndpointsRouteByTheirIrCodes()
        {
            _switcher.ConvertJsonFileToDriverData(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "IrAudioVideoSwitcher.json")));
            Assert.Equal(new[] { "IN_1", "IN_2", "IN_3" }, Codes(_switcher.GetRoutableInputs()));
            Assert.Equal(new[] { "OUT_1", "OUT_2" }, Codes(_switcher.GetRoutableOutputs()));
            Assert.Equal(2u, _switcher.WarmUpTime);

            // The stopwatch sets a lower bound: routing hdmi2 to out1 must take at least 300 ms
            // before it returns.
            var clock = Stopwatch.StartNew();
            _switcher.RouteAudioInput("hdmi2", "out1");
            Assert.True(clock.ElapsedMilliseconds >= 300);
            // The input name matches no endpoint, yet the expected sequence still ends with OUT_2
            // and has no input code for this call.
            _switcher.RouteVideoInput("nothing", "out2");
            Assert.Equal(new[] { "IN_2", "OUT_1", "OUT_2" }, _emitted);
        }

        [Fact]
        public void AnExtenderLogsWhatItDoesNotSupport()
        {
            _switcher.ConvertJsonFileToDriverData(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "IrAudioVideoSwitcher.json")));
            // Console output goes to a StringWriter so the log lines can be counted; finally
            // restores the old writer even if SetVolume throws.
            var console = new StringWriter();
            TextWriter previous = Console.Out;
            Console.SetOut(console);
            try
            {
                var input = (IVolume)_switcher.GetRoutableInputs().First();
                // The first call runs with logging off and the second with it on. Assert.Single
                // then requires exactly one matching line, so the call made without logging must
                // print nothing.
                input.SetVolume(40);
                _switcher.EnableLogging = true;
                input.SetVolume(40);
            }
            finally
            {
                Console.SetOut(previous);
            }
            Assert.Single(console.ToString().Split('\n'), line => line.Contains("IrAudioVideoExtender - Feature not supported: SetVolume"));
        }

        [Fact]
        public void IrCodesFollowPositionAndTypeUpToTenEndpoints()
        {
            // Eleven inputs: index 1 is DmInput, index 2 is Unknown, and the rest are HdmiInput.
            var types = Enumerable.Repeat(AudioVideoExtenderType.HdmiInput, 11).ToList();
            types[1] = AudioVideoExtenderType.DmInput;
            types[2] = AudioVideoExtenderType.Unknown;
            var root = new DatFileRootObject { audioVideoSwitcher = new DatFileAudioVideoSwitcher { inputs = Extenders(types.ToArray()), outputs = Extenders(AudioVideoExtenderType.AudioInput, AudioVideoExtenderType.AudioOutput) } };
            _switcher.Initialize(root);
            // The number follows the position, DmInput is coded like HdmiInput, Unknown gets an
            // empty code, and the eleventh entry is empty because numbering stops at ten.
            Assert.Equal(new[] { "IN_1", "IN_2", "", "IN_4", "IN_5", "IN_6", "IN_7", "IN_8", "IN_9", "IN_10", "" }, Codes(_switcher.GetRoutableInputs()));
            // The prefix follows the type and not the list: an AudioInput placed among the outputs
            // becomes IN_1, and the AudioOutput at position 2 becomes OUT_2.
            Assert.Equal(new[] { "IN_1", "OUT_2" }, Codes(_switcher.GetRoutableOutputs()));
        }

        [Fact]
        public void ANullRootOrEmptyListsLeaveTheEndpointsAsTheyWere()
        {
            // When the first call gets null, the inputs stay null and DatFileIsAvailable stays
            // false.
            _switcher.Initialize(null);
            Assert.Null(_switcher.GetRoutableInputs());
            Assert.False(_switcher.DatFileIsAvailable);

            var root = new DatFileRootObject { audioVideoSwitcher = new DatFileAudioVideoSwitcher { inputs = Extenders(AudioVideoExtenderType.HdmiInput), outputs = Extenders(AudioVideoExtenderType.HdmiOutput) } };
            _switcher.Initialize(root);
            ICollection<IAudioVideoExtender> inputs = _switcher.GetRoutableInputs();
            _switcher.Initialize(new DatFileRootObject { audioVideoSwitcher = new DatFileAudioVideoSwitcher { inputs = new List<DatFileAudioVideoExtender>(), outputs = new List<DatFileAudioVideoExtender>() } });
            _switcher.Initialize(null);
            // Assert.Same requires the very same collection instance after the empty lists and the
            // null root, not an equal copy.
            Assert.Same(inputs, _switcher.GetRoutableInputs());
            // These are the ids that Extenders gave the single input and output, so the route
            // emits IN_1 and then OUT_1.
            _switcher.RouteAudioInput("HdmiInput0", "HdmiOutput0");
            Assert.Equal(new[] { "IN_1", "OUT_1" }, _emitted);
        }
    }
}
