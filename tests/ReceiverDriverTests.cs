using System;
using System.IO;
using System.Threading;
using Crestron.RAD.DeviceTypes.AudioVideoSwitcher;
using Crestron.RAD.DeviceTypes.AudioVideoSwitcher.Extender;
using Crestron.RAD.Drivers.AVReceivers;
using Crestron.SimplSharp;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The receiver driver loaded as the example host does, talking to the stand-in on port 50000
    /// of this machine, where Protocol connects.
    /// </summary>
    public class ReceiverDriverTests : IDisposable
    {
        /// <summary>
        /// The field initializer starts the listener before the constructor body runs Initialize;
        /// the port here must match the one passed at Initialize.
        /// </summary>
        private readonly Device _device = new Device(50000);
        private readonly AvReceiver_Arcam_ST60_IP _driver = new AvReceiver_Arcam_ST60_IP();
        private readonly AAudioVideoSwitcherProtocol _protocol;
        private readonly AudioVideoExtender _output;

        public ReceiverDriverTests()
        {
            _driver.ConvertJsonFileToDriverData(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "AvReceiver_Arcam_ST60_IP.json")));
            _driver.Initialize(IPAddress.Parse("127.0.0.1"), 50000);
            _protocol = _driver.AudioVideoSwitcherProtocol;
            _output = _protocol.GetExtenderByApiIdentifier("OUTPUT#1");
            // Construction fails if the connection and power-on feedback have not both arrived
            // within the default 4000 ms.
            Assert.True(Rig.Wait(() => _protocol.IsConnected && _output.PowerIsOn));
        }

        public void Dispose()
        {
            // The driver is disposed first, then the device closes its clients and stops
            // listening.
            _driver.Dispose();
            _device.Dispose();
        }

        [Fact]
        public void RoutesInputsByLookupAndPowersOffForNoInput()
        {
            _protocol.RouteAudioInput("input5", "OUTPUT#1");
            // A request for input5 must leave the unit at Source 6, so the value sent comes from a
            // lookup and not from the digit in the name.
            Assert.True(Rig.Wait(() => _device.Unit.Source == 6));
            _protocol.RouteAudioInput("input9", "OUTPUT#1");
            _protocol.RouteAudioInput("input1", "OUTPUT#1");
            // Only the final source, 1, is awaited; the effect of input9 is not checked.
            Assert.True(Rig.Wait(() => _device.Unit.Source == 1));
            _protocol.RouteAudioInput(null, "OUTPUT#1");
            // Routing a null input must turn off both the unit and the output's reported power.
            Assert.True(Rig.Wait(() => !_device.Unit.PowerOn && !_output.PowerIsOn));
        }

        [Fact]
        public void VolumePercentRoundTripsThroughTheLevel()
        {
            _protocol.ExtenderSetVolume(_output, 50);
            Assert.True(Rig.Wait(() => _device.Unit.Volume == 50));
            // The percent read back equals the percent that was set, e.g. 50 gives unit level 50,
            // which comes back as 50 percent.
            Assert.Equal(50u, _output.VolumePercent);
            _protocol.ExtenderSetVolume(_output, 1);
            Assert.True(Rig.Wait(() => _device.Unit.Volume == 1));
            Assert.Equal(1u, _output.VolumePercent);
            // A step is dropped while the set before it waits for its reply.
            Thread.Sleep(300);
            _protocol.ExtenderPressVolumeUp(_output);
            Assert.True(Rig.Wait(() => _device.Unit.Volume == 2 && _output.VolumePercent == 2));
            Thread.Sleep(300);
            _protocol.ExtenderPressVolumeDown(_output);
            Assert.True(Rig.Wait(() => _device.Unit.Volume == 1));
            _protocol.ExtenderSetVolume(_output, 100);
            // 100 percent is expected to land as unit level 99, one below the requested value.
            Assert.True(Rig.Wait(() => _device.Unit.Volume == 99));
        }

        [Fact]
        public void MuteAndPowerCommandsReachTheUnit()
        {
            _protocol.ExtenderMuteOn(_output);
            // Muted is asserted with no wait, so ExtenderMuteOn must update the extender before it
            // returns; the unit is then awaited on the next assertion.
            Assert.True(_output.Muted);
            Assert.True(Rig.Wait(() => _device.Unit.Muted));
            _protocol.ExtenderMuteOff(_output);
            Assert.False(_output.Muted);
            Assert.True(Rig.Wait(() => !_device.Unit.Muted));
            // ExtenderMute flips the state: from unmuted it must end with both the unit and the
            // extender muted.
            _protocol.ExtenderMute(_output);
            Assert.True(Rig.Wait(() => _device.Unit.Muted && _output.Muted));
            _protocol.ExtenderPowerOff(_output);
            Assert.True(Rig.Wait(() => !_device.Unit.PowerOn && !_output.PowerIsOn));
            _protocol.ExtenderPowerOn(_output);
            Assert.True(Rig.Wait(() => _device.Unit.PowerOn && _output.PowerIsOn));
        }

        [Fact]
        public void ConnectionStateFollowsTheLinkAndSupportTextReachesTheConsole()
        {
            _device.Drop();
            // Drop closes only the server side, so the protocol must notice the loss and then
            // reconnect within 6000 ms without any call from the test.
            Assert.True(Rig.Wait(() => !_protocol.IsConnected));
            Assert.True(Rig.Wait(() => _protocol.IsConnected, 6000));
            // Support text acts on the static Janus.Debug.Debug.Enabled flag, which is shared
            // across the process; the test leaves it off.
            _protocol.SetUserAttribute("Support", "debug on");
            Assert.True(Janus.Debug.Debug.Enabled);
            _protocol.SetUserAttribute("Support", "debug off");
            Assert.False(Janus.Debug.Debug.Enabled);
        }

        [Fact]
        public void FeedbackTypesSetTheExtenderOnlyForValueOne()
        {
            // Casting to Protocol exposes the streamer instance, whose digital callback is then
            // called directly with join numbers and values.
            var streamer = ((Protocol)_protocol).instance;
            streamer.DigitalOutCallbackFn(36, 1);
            // Join 37 with value 0 must not clear the mute that join 36 set.
            streamer.DigitalOutCallbackFn(37, 0);
            Assert.True(_output.Muted);
            streamer.DigitalOutCallbackFn(37, 1);
            Assert.False(_output.Muted);
            streamer.DigitalOutCallbackFn(3, 1);
            // Join 3 with value 1 turns the power state off, and join 2 with value 0 must not turn
            // it back on.
            streamer.DigitalOutCallbackFn(2, 0);
            Assert.False(_output.PowerIsOn);
            streamer.DigitalOutCallbackFn(2, 1);
            Assert.True(_output.PowerIsOn);
            // Join 1 drives IsConnected from its value in both directions.
            streamer.DigitalOutCallbackFn(1, 0);
            Assert.False(_protocol.IsConnected);
            streamer.DigitalOutCallbackFn(1, 1);
            Assert.True(_protocol.IsConnected);
        }
    }
}
