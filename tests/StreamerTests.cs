/*
 * Tests the lib002 NetworkStreamerCS through Rig: the serial tests answer frames with
 * ReceiverStandIn through Answer, and the TCP test uses a Device on a free port. Assertions check
 * recorded joins and hex frames, mostly by polling. Several tests replace Answer to withhold or
 * forge replies for frames picked by their third byte, then push raw bytes in through SetSerialRx.
 * The last two call OnCompleteMessageReceived and the message handler directly, with no
 * connection.
 */
extern alias lib002;

using System;
using System.Collections.Generic;
using lib002::Janus.Comms;
using lib002::Janus.MessageHandler;
using Xunit;

namespace Tests
{
    public class StreamerTests
    {
        [Fact]
        public void SerialConnectionPollsTheUnitAndReportsItsState()
        {
            using (var rig = new Rig())
            {
                rig.Streamer.CreateSerialConnection(99, 99, 99);
                Assert.True(rig.Saw("s2=CONNECTED"));
                Assert.True(rig.Saw("s4=DIG1") && rig.Saw("d4=1"));
                Assert.True(rig.Saw("d2=1") && rig.Saw("d37=1"));
                Assert.True(rig.Saw("s3=1.5") && rig.Saw("s14=ST60"));
                Assert.True(rig.Saw("a14=2"));
                // Requires that exactly this frame was sent during polling, in Rig's spaced hex
                // form.
                Assert.True(rig.Sent("21 01 66 01 63 0D"));
            }
        }

        [Fact]
        public void HomePollAsksTheUnitForInputDetect()
        {
            using (var rig = new Rig())
            {
                // limitPoll is set before connecting; the test then expects the frame below to be
                // sent and d10 to be reported.
                rig.Streamer.limitPoll = 1;
                rig.Streamer.CreateSerialConnection(99, 99, 99);
                Assert.True(rig.Sent("21 01 5A 01 F0 0D") && rig.Saw("d10=1"));
            }
        }

        [Fact]
        public void TcpConnectionIsReportedAndRestoredAfterADrop()
        {
            using (var device = new Device(0))
            using (var rig = new Rig())
            {
                // The port comes from Device(0), so no fixed port is needed.
                rig.Streamer.CreateTCPConnection("127.0.0.1", (ushort)device.Port, 99, 99, 50);
                Assert.True(rig.Saw("s2=CONNECTED") && rig.Saw("d2=1"));
                Assert.True(Rig.Wait(() => device.Unit.Volume == 30));
                rig.Streamer.fnSetVolume(70);
                // The test expects a request of 70 to leave the unit at 50.
                Assert.True(Rig.Wait(() => device.Unit.Volume == 50));
                device.Drop();
                Assert.True(rig.Saw("s2=DISCONNECTED"));
                // Saw matches any earlier entry, so Joins is cleared to force a new CONNECTED to
                // be seen after reconnecting.
                lock (rig.Joins) rig.Joins.Clear();
                Assert.True(rig.Saw("s2=CONNECTED", 6000));
                rig.Streamer.Disconnect();
                Assert.True(rig.Saw("s2=DISCONNECTED"));
                lock (rig.Joins) rig.Joins.Clear();
                rig.Streamer.Connect();
                Assert.True(rig.Saw("s2=CONNECTED"));
                rig.Streamer.ConsoleCommand("debug on");
                Assert.True(lib002::Janus.Debug.Debug.Enabled);
                // Debug.Enabled is static, so it is turned off again for the tests that follow.
                rig.Streamer.ConsoleCommand("debug off");
            }
        }

        [Fact]
        public void PowerVolumeMuteAndSourceCommandsReachTheUnitAndComeBack()
        {
            using (var rig = new Rig())
            {
                rig.Streamer.CreateSerialConnection(99, 99, 99);
                Assert.True(rig.Saw("s2=CONNECTED"));
                rig.Streamer.fnPower("OFF");
                Assert.True(rig.Saw("d3=1") && !rig.Unit.PowerOn);
                rig.Streamer.fnSetInput("NET");
                // Selecting an input is expected to power the unit back on.
                Assert.True(rig.Saw("s4=NET") && rig.Unit.PowerOn);
                rig.Streamer.fnSetVolume(40);
                // One volume value is reported twice: as analog 40 and as the text 40%.
                Assert.True(rig.Saw("a1=40") && rig.Saw("s6=40%"));
                rig.Streamer.fnVolumeInc("UP");
                Assert.True(rig.Saw("a1=41") && Rig.Wait(() => rig.Unit.Volume == 41));
                rig.Streamer.fnMute("MUTE TOGGLE");
                Assert.True(rig.Saw("d36=1") && Rig.Wait(() => rig.Unit.Muted));
                rig.Streamer.fnRC5Command("STOP");
                Assert.True(Rig.Wait(() => rig.Unit.Transport == 0));
                rig.Streamer.fnAutoShutdown(9);
                rig.Streamer.fnDacFilter(3);
                rig.Streamer.fnDarkMode(7);
                Assert.True(rig.Saw("a14=0"));
                // The unit is expected to keep DacFilter 3 while AutoShutdown 9 and DarkMode 7 end
                // up as 0.
                Assert.True(Rig.Wait(() => rig.Unit.AutoShutdown == 0 && rig.Unit.DacFilter == 3 && rig.Unit.DarkMode == 0));
                // An unknown RC5 name reaches the caller as KeyNotFoundException.
                Assert.Throws<KeyNotFoundException>(() => rig.Streamer.fnRC5Command("BOGUS"));
            }
        }

        [Fact]
        public void AnUnconfirmedSourceIsSentAgain()
        {
            using (var rig = new Rig())
            {
                // Frames whose third byte is 0x08 get a forged 8-byte reply that echoes request
                // bytes 4 and 5; the test then expects the frame below to be sent again and DIG3
                // to be reported.
                rig.Answer = frame => frame[2] == 0x08 ? new byte[] { 0x21, 1, 8, 0, 2, frame[4], frame[5], 0x0D } : rig.Feed(frame);
                rig.Streamer.CreateSerialConnection(99, 99, 99);
                rig.Streamer.fnSetInput("DIG3");
                Assert.True(rig.Sent("21 01 1D 01 03 0D"));
                Assert.True(rig.Saw("s4=DIG3"));
            }
        }

        [Fact]
        public void RepliesSplitOrJoinedAreParsedAndErrorsDropped()
        {
            using (var rig = new Rig())
            {
                // Frames whose third byte is 0x1D get no reply, so the polled frame stays
                // unanswered until the test injects bytes itself.
                rig.Answer = frame => frame[2] == 0x1D ? new byte[0] : rig.Feed(frame);
                rig.Streamer.CreateSerialConnection(99, 99, 99);
                Assert.True(rig.Sent("21 01 1D 01 F0 0D"));
                // The first chunk starts with a stray byte and ends mid-frame; the second
                // completes that frame and adds two more joined frames.
                rig.Streamer.SetSerialRx("x!\x01\x1d\x00");
                rig.Streamer.SetSerialRx("\x01\x02\r!\x01\x0e\x00\x01\x00\r!\x01\x00\x85\x00\r");
                Assert.True(rig.Saw("s4=DIG2") && rig.Saw("d36=1"));
                // The last joined frame must add no d3=1 entry.
                lock (rig.Joins) Assert.DoesNotContain("d3=1", rig.Joins);
            }
        }

        [Fact]
        public void NowPlayingUsesTheTagOfTheRequestOrElseTheSelectorByte()
        {
            using (var rig = new Rig())
            {
                // Frames whose third byte is 0x64 get no reply, so the only replies to them are
                // the ones injected below.
                rig.Answer = frame => frame[2] == 0x64 ? new byte[0] : rig.Feed(frame);
                rig.Streamer.limitPoll = 2;
                rig.Streamer.CreateSerialConnection(99, 99, 99);
                rig.Streamer.queueCommand("d", "\xf2", "NET ALBUM", 5);
                Assert.True(rig.Sent("21 01 64 01 F2 0D"));
                rig.Streamer.SetSerialRx("!\x01" + "d\x00\x04Song\r");
                // This reply carries one more byte before its text than the one above; the test
                // expects the first on s9 and this one on s10.
                rig.Streamer.SetSerialRx("!\x01" + "d\x00\x05\xf1" + "Band\r");
                Assert.True(rig.Saw("s9=Song") && rig.Saw("s10=Band"));
            }
        }

        [Fact]
        public void FeedbackRulesOfTheReplies()
        {
            using (var rig = new Rig())
            {
                // With no connection, nothing else reaches Joins, so Assert.Equal checks the exact
                // entries and their order.
                rig.Streamer.OnCompleteMessageReceived(2, 0x0E, "\0", "");
                rig.Streamer.OnCompleteMessageReceived(1, 0x1C, "\x03", "");
                rig.Streamer.OnCompleteMessageReceived(1, (byte)'X', "\x09", "");
                rig.Streamer.OnCompleteMessageReceived(1, (byte)'Z', "\x01", "");
                Assert.Equal(new[] { "d40=0", "d41=0", "d42=0", "d43=1", "a14=0", "d10=1" }, rig.Joins);
                rig.Streamer.OnCompleteMessageReceived(1, 0x0D, "\x21", "");
                // The byte 0x21 is 33, reported as both s6=33% and a1=33.
                Assert.True(rig.Saw("s6=33%") && rig.Saw("a1=33"));
            }
        }

        [Fact]
        public void AnUnansweredMessageIsRetriedThenReportedTimedOut()
        {
            using (var rig = new Rig())
            {
                var port = new J_SerialPort();
                int sent = 0;
                MessageItem timedOut = null;
                // The delegate counts transmissions instead of sending them.
                port.SerialTxDelegate = frame => sent++;
                var handler = new NetworkStreamerMsgHandler(rig.Streamer);
                handler.onMessageTimedOut += msg => timedOut = msg;
                handler.Initialize(port);
                handler.OpenComms();
                handler.AddMessage(new MessageItem("!\x01\x00\x01\xf0\r", "REQUEST_POWER", BlockTagsType.SINGLE, 100, 2, 9));
                Assert.True(Rig.Wait(() => timedOut != null));
                // The test expects exactly three transmissions before onMessageTimedOut fires.
                Assert.Equal(3, sent);
                // The handler is not in a using block, so it is disposed here.
                handler.Dispose();
            }
        }
    }
}
