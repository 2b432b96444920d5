/*
 * Drives a network streamer over TCP or serial by framing commands into a message handler's queue
 * and turning parsed replies into join feedback through callback delegates. A Create* method
 * builds the handler and transport, then runs a first full poll. After that, Poll, the public fn*
 * methods and three timers queue commands, while OnCompleteMessageReceived dispatches each reply
 * by command code. Shared state holds the last known power, mute, volume and source, a
 * pending-volume flag that throttles fnVolumeInc, and a target source that is resent until two
 * matching replies confirm it.
 */
using System;
using System.Text;
using System.Collections.Generic;

using Crestron.SimplSharp;
using Crestron.SimplSharp.Cryptography;
using Janus.MessageHandler;
using Janus.Comms;
using Janus.Timer;


namespace Janus.Crestron.Arcam.STSeries
{

    public class NetworkStreamerCS : IDisposable
    {
        
        protected static readonly Debug.Debug DBG = new Debug.Debug(typeof(NetworkStreamerCS).FullName);

        // Analog & digita feedback joins

        public enum DigitalJoin : ushort

        {
          
            /// <summary>
            /// Join numbers passed as the first argument of DigitalOutCallbackFn. Feedback handlers
            /// drive paired joins such as UNIT_IS_ON and UNIT_IS_OFF in opposite states.
            /// </summary>
            CONNECTED = 1,
            UNIT_IS_ON = 2,
            UNIT_IS_OFF = 3,

            DIG1_IS_SELECTED = 4,
            DIG2_IS_SELECTED = 5,
            DIG3_IS_SELECTED = 6,
            DIG4_IS_SELECTED = 7,
            USB_IS_SELECTED = 8,
            NET_IS_SELECTED = 9,
            INPUT_DETECTED_IS_SELECTED = 10,

            MUTE_IS_ON = 36,
            MUTE_IS_OFF = 37,

            STOPPED = 40,
            TRANSITIONING = 41,
            PLAYING = 42,
            PAUSED = 43,
        }
        /// <summary>
        /// Shared shape of the digital and analog callbacks: the join number first, then the value
        /// for that join.
        /// </summary>
        public delegate void Digital_TwoIntParamDelegate(ushort value, ushort value2);

        /// <summary>
        /// Analog join numbers. VOLUME carries 0 to 99, and AUTO_SHUTDOWN carries the mode 0 to 5
        /// after clamping.
        /// </summary>
        public enum AnalogJoin : ushort
        {
            // Analog FB
            VOLUME = 1,
            AUTO_SHUTDOWN = 14,
        }
        public delegate void Analog_TwoIntParamDelegate(ushort value, ushort value2);

        /// <summary>
        /// Serial join numbers for StrOutCallbackFn. SERIAL_TX carries outgoing frames for the
        /// serial transport rather than display text.
        /// </summary>
        public enum SerialJoin : ushort
        {
            // String FB
            SERIAL_TX = 1,
            CONNECTION_STATUS = 2,
            SOFTWARE_VERSION = 3,
            CURRENT_SOURCE = 4,
            VOLUME_TXT = 6,

            NET_TITLE = 8,
            NET_ALBUM = 9,
            NET_ARTIST = 10,
            NET_APPLICATION = 11,
            NET_SAMPLE_RATE = 12,
            NET_AUDIO_ENCODER = 13,
            SYSTEM_MODEL = 14,
        }
        /// <summary>
        /// Join number plus text, the shape used by StrOutCallbackFn.
        /// </summary>
        public delegate void StringParamDelegate(ushort value, SimplSharpString str);
        public delegate void StringArrayParamDelegate(ushort value, ushort value2, SimplSharpString str);


        // volume is the Master volume not source volume


        //MAX 99 = 100%
        public enum Volume
        {
            MIN = 0,
            MAX = 99,
            INCREMENT = 1,
            OFFSET = 0
        }

        /// <summary>
        /// Values limitPoll is compared against. HOME polls a reduced set and EXTENSION polls
        /// nothing. Any other value polls the full set, but only FULL itself lets a streaming
        /// source start now-playing polling.
        /// </summary>
        public enum PollMode
        {
            FULL = 0,
            HOME = 1,
            EXTENSION = 2
        }

        // Analog & digital delegates
        public Analog_TwoIntParamDelegate AnalogOutCallbackFn { get; set; }

        /// <summary>
        /// None of the callback properties is null-checked before it is invoked, so the host must
        /// assign them before calling CreateTCPConnection or CreateSerialConnection.
        /// </summary>
        public Digital_TwoIntParamDelegate DigitalOutCallbackFn { get; set; }

        public StringParamDelegate StrOutCallbackFn { get; set; }
        
        public StringArrayParamDelegate StrOutArrayCallbackFn { get; set; }

        // One byte data
        private Dictionary<string, string> RC5_DATA = new Dictionary<string, string> {
            { "ON", ((char)21)+"{" },                        //Unit on(alternative turn unit on when Standby & flashing Standby)
            { "OFF", ((char)21)+"|" },                       //Unit off(alternative put unit in Standby & flashing Standby must be release by ON command)
            { "DIG1", ((char)21)+"^" },                      //Select Analog IN 1, DP
            { "DIG2", ((char)21)+"b" },                      //Select Analog IN 2, Coax
            { "DIG3", ((char)21).ToString()+((char)27) },    //Select Analog IN 3, Opt 1
            { "DIG4", ((char)21)+"a" },                      //Select Analog IN 4, Opt 2
            { "NET", ((char)21)+"\\" },                      //Select network stream input
            { "USB", ((char)21)+"]" },                       //Select USB input
            { "VOLUME UP", ((char)21).ToString()+((char)21) },           //Volume com-mands replace input signal on RC5 bus and OSD
            { "VOLUME DOWN", ((char)21).ToString()+((char)17) },          //Volume com-mands replace input signal on RC5 bus and OSD
            { "MUTE ON", ((char)21).ToString()+((char)26) },            //Mute unit output
            { "MUTE OFF", ((char)21)+"x" },                  //Un-mute unit output
            { "PLAY", ((char)21)+"5" },                      //Play
            { "PAUSE", ((char)21)+"0" },                     //Pause
            { "STOP", ((char)21)+"6" },                      //Stop
            { "REWIND", ((char)21)+"y" },                    //Rewind
            { "FAST FORWARD", ((char)21)+"4" },              //Fast forward
            { "SKIP BACK", ((char)21)+"!" },                 //Skip back
            { "SKIP FORWARD", ((char)21).ToString()+((char)11) },        //Skip forward
            { "SHUFFLE", ((char)21)+"L" },                   //Set shuffle mode
            { "REPEAT", ((char)21)+"1" },                    //Set repeat modes

            //unit display level
            { "UNIT DISPLAY OFF", ((char)21).ToString()+((char)31) },    //Unit display off
            { "UNIT DISPLAY LOW", ((char)21).ToString()+((char)34) },    //Unit display low bright
            { "UNIT DISPLAY HIGH", ((char)21).ToString()+((char)35) },   //Unit display high bright
    
            //setup menu
            { "NAVIGATE UP", ((char)21)+"V" },               //Update Arrow up
            { "NAVIGATE DOWN", ((char)21)+"U" },             //Update Arrow down
            { "NAVIGATE RIGHT", ((char)21)+"P" },            //Update Arrow right
            { "NAVIGATE LEFT", ((char)21)+"Q" },             //Update Arrow left
            { "OK", ((char)21)+"W" },                        //Select highlighted option
            { "BACK", ((char)21)+"H" }                       //Go back one level in setup menu
    
        };

        // TWO byte data
     
        private Dictionary<string, DigitalJoin> SOURCE_FB = new Dictionary<string, DigitalJoin>
        {
            {"DIG1",  DigitalJoin.DIG1_IS_SELECTED},
            {"DIG2",  DigitalJoin.DIG2_IS_SELECTED},
            {"DIG3",  DigitalJoin.DIG3_IS_SELECTED},
            {"DIG4",  DigitalJoin.DIG4_IS_SELECTED},
            {"NET",  DigitalJoin.NET_IS_SELECTED},
            {"USB",  DigitalJoin.USB_IS_SELECTED},
        };

        /// <summary>
        /// Maps a source name to the one-character code that _onResendSource sends as data with
        /// command 0x1D. fnSetInput must be given one of these keys for resends to work. SOURCE_FB
        /// above maps the same names to their selected-source joins, and handleSourceFB decodes
        /// replies with its own codes.
        /// </summary>
        private Dictionary<string, string> SOURCE_DATA = new Dictionary<string, string>
        {
            {"DIG1", ((char)1).ToString()},
            {"DIG2", ((char)2).ToString()},
            {"DIG3", ((char)3).ToString()},
            {"DIG4", ((char)4).ToString()},
            {"NET", ((char)11).ToString()},
            {"USB", ((char)12).ToString()},
        };

        /// <summary>
        /// Queue and transport wrapper. Each Create* call replaces it, and every command from this
        /// class goes through its AddMessage.
        /// </summary>
        private NetworkStreamerMsgHandler _msgHandlerNew;
        private SimplSharpString _strMessage = "";
        private TCPSocketClient comms;
        private J_SerialPort _serialPort;
        /// <summary>
        /// Null until the first connection event. This lets ConnectionStateChanged report only real
        /// transitions.
        /// </summary>
        private bool? _connected;
        /// <summary>
        /// Counts Poll calls. 0 is the first pass, which queues every request; later values pick a
        /// rotating subset by modulo.
        /// </summary>
        private int _pollState;
        /// <summary>
        /// Last power state from device feedback only. fnPower TOGGLE and fnSetInput read it;
        /// sending a power command does not change it.
        /// </summary>
        private bool _PowerOn;
        /// <summary>
        /// The level fnVolumeInc steps from. fnSetVolume sets it at once, and _onSendVolFB sets it
        /// from _masterVol1FB.
        /// </summary>
        private ushort _masterVol1;
        private bool _muteState;
        private ushort _autoShutdown = 65535;
        private string _currentSource = "";
        /// <summary>
        /// Source requested by fnSetInput and not yet confirmed. Empty means no resend tracking is
        /// active.
        /// </summary>
        private string _targetSource = "";
        /// <summary>
        /// 0 after a request or resend; set to 1 on the first matching reply, so a second match is
        /// needed to clear the target.
        /// </summary>
        private int _targetSourceCheck;
        private int _maxTurnOnVol = 99;
        private int _maxTurnOnStreamingVol = 99;
        private int _maxVol = 99;
        /// <summary>
        /// Only the key VOL is used, and fnVolumeInc ignores presses while it is present.
        /// fnSetVolume sets it; volume replies remove it; heartbeat replies and every CONNECTED
        /// event clear it.
        /// </summary>
        private Dictionary<string, bool> _levelRequestPending = new Dictionary<string, bool>();
        /// <summary>
        /// Latest volume from a reply, held until _volTimer fires so that a burst of replies is
        /// reported once.
        /// </summary>
        private ushort _masterVol1FB;
        /// <summary>
        /// Started by handleSourceFB when a streaming source is selected in FULL mode. Its callback
        /// queues the now-playing and transport requests.
        /// </summary>
        private AsyncTimer _netPollTimer = new AsyncTimer("NET_POLL");
        /// <summary>
        /// Restarted by each mismatching source reply. Its callback resends the target source.
        /// </summary>
        private AsyncTimer _sourceTimer = new AsyncTimer("SOURCE");
        /// <summary>
        /// One-shot timer restarted by every volume reply.
        /// </summary>
        private AsyncTimer _volTimer = new AsyncTimer("VOL");

        /// <summary>
        /// Set by the host and compared with PollMode values in Poll and handleSourceFB.
        /// </summary>
        public int limitPoll;



        // send serial driver data
        private void serialOut(SimplSharpString strMessage)
        {
            // J_SerialPort calls this as its transmit delegate, so serial frames leave through the
            // SERIAL_TX string join.
            StrOutCallbackFn((ushort)SerialJoin.SERIAL_TX, strMessage);
           
 

        }

        public void SetSerialRx(string msg)
        {
            // The host passes in text received on the serial line. CreateSerialConnection must
            // have run first, because _serialPort is null until then.
            _serialPort.SimplRxSerialMessage(msg);
        }

        /// <summary>
        /// Reports the connection both as text and as the CONNECTED digital join, 1 or 0.
        /// </summary>
        private void SendConnStatus(SimplSharpString connStatus, ushort connState)
        {
               StrOutCallbackFn((ushort)SerialJoin.CONNECTION_STATUS, connStatus);
               DigitalOutCallbackFn((ushort)DigitalJoin.CONNECTED, connState);
        }

        private void ConnectionStateChanged(int newState, int oldState)
        {
            // Added this to stop it being called too often
            if (newState == (int)MessageHandlerBase.ConnectState.CONNECTED)
            {
                DBG.d("CONNECTED");
                // True when _connected is null or false. Repeated CONNECTED events therefore skip
                // this block, while the first connect and each reconnect send status and startup
                // parameters.
                if (_connected != true || _connected == null )
                {
                    _connected = true;
                    SendConnStatus("CONNECTED", 1);
                    sendStartupParameters();
                }
                // Clear pending requests
                _levelRequestPending.Clear();
            }
            else
            {
                DBG.d("DISCONNECTED");
                // Only a transition from connected reports DISCONNECTED; while _connected is still
                // null, nothing is sent.
                if (_connected == true)
                {
                    _connected = false;
                    SendConnStatus("DISCONNECTED", 0);
                }
            }
        }

        internal void OnCompleteMessageReceived(UInt16 zone, byte commandCode, string data, string tag)
        {
            // Dispatches on the reply's command code and drops any code not listed. The
            // auto-shutdown and input-detect cases read data[0], so their replies must carry at
            // least one character.
            switch (commandCode)
            {
                // Power
                case 0x00:
                    handlePowerFB(data);
                    break;
                // Get Firmware version
                case 0x04:
                    handleSoftwareVerFB(data);
                    break;
                // Input Source
                case 0x1D:
                    handleSourceFB(data);
                    break;
                // Volume
                case 0x0D:
                    handleVolumeFB(data);
                    break;
                // Mute
                case 0x0E:
                    handleMuteFB(zone, data);
                    break;
                // Heartbeat
                case (byte)'%':
                    handleHeartbeat(); 
                    break;
                // Transport Status
                case 0x1C:
                    handleTransportStatus(data);
                    break;
                // Auto Shutdown
                case (byte)'X':
                    handleAutoShutdownFB(data[0]);
                    break;
                // System Model
                case (byte)'^':
                    handleSystemModelFB(data);
                    break;
                // Input Detection
                case (byte)'Z':
                    handleInputDetectFB(data[0]);
                    break;
                // Now Playing
                case (byte)'d':
                    handleNowPlayingFB(data, tag);
                    break;
                default:
                    break;
            }
        }

        public void ConsoleCommand(SimplSharpString cmd)
        {
            var arrCmd = cmd.ToString().Split(' ');
            // The first space-separated word is matched case-insensitively, and the whole word
            // array is then handed to the shared debug console.
            if (arrCmd[0].ToLower().Contains("debug"))
            {
                Janus.Debug.Debug.ConsoleCommand(arrCmd);
                DBG.d(@"Debugging has been enabled");
            }
        }

        private void sendToQueue(string cmd, string tag, int priority)
        {
            DBG.dbin("sendToQueue", Encoding.ASCII.GetBytes(cmd));
            DBG.d(@"sendToQueue " + Debug.Debug.hexify(Encoding.ASCII.GetBytes(cmd)));
            // Every command from this class passes through here, carrying the caller's tag and
            // priority.
            _msgHandlerNew.AddMessage(new MessageItem(cmd, tag,
                BlockTagsType.SINGLE, // that the only one can be in the Q at any one time
                3000,
                2,
                priority));
        }


        internal void Poll()
        {
            // Priority is 0 on the first pass and -1 on every later pass.
            var highpri = ((_pollState == 0) ? 0 : -1);
            // In EXTENSION mode no request is queued, but the counter still advances below.
            if (limitPoll != (ushort)PollMode.EXTENSION)
            {
                if (limitPoll == (ushort)PollMode.HOME)
                {
                    // HOME mode queues source, volume and mute each on a six-call cycle, and power
                    // and input detection on a twelve-call cycle. Example: _pollState 8 gives
                    // 8%6=2 and 8%12=8, so only the mute request is queued.
                    if (_pollState == 0 || _pollState % 6 == 0)
                    {
                        queueCommand("\x1d", "ð", "REQUEST_CURRENT_SOURCE", highpri);
                    }
                    if (_pollState == 0 || _pollState % 6 == 1)
                    {
                        queueCommand("\x0d", "ð", "REQUEST_VOLUME", highpri);
                    }
                    if (_pollState == 0 || _pollState % 6 == 2)
                    {
                        queueCommand("\x0e", "ð", "REQUEST_MUTE", highpri);
                    }
                    if (_pollState == 0 || _pollState % 12 == 3)
                    {
                        queueCommand("\0", "ð", "REQUEST_POWER", highpri);
                    }
                    if (_pollState == 0 || _pollState % 12 == 4)
                    {
                        queueCommand("Z", "ð", "REQUEST_INPUT_DETECT", highpri);
                    }
                }
                else
                {
                    // Full mode uses the same six-call cycle, plus power, auto-shutdown, firmware
                    // and model on a twelve-call cycle. Example: _pollState 9 gives 9%6=3 and
                    // 9%12=9, so only the firmware request goes out; _pollState 15 gives 3 and 3,
                    // so only power.
                    if (_pollState == 0 || _pollState % 6 == 0)
                    {
                        queueCommand("\x1d", "ð", "REQUEST_CURRENT_SOURCE_ZONE1", highpri);
                    }
                    if (_pollState == 0 || _pollState % 6 == 1)
                    {
                        queueCommand("\x0d", "ð", "REQUEST_VOLUME", highpri);
                    }
                    if (_pollState == 0 || _pollState % 6 == 2)
                    {
                        queueCommand("\x0e", "ð", "REQUEST_MUTE", highpri);
                    }
                    if (_pollState == 0 || _pollState % 12 == 3)
                    {
                        queueCommand("\0", "ð", "REQUEST_POWER", highpri);
                    }
                    if (_pollState == 0 || _pollState % 12 == 4)
                    {
                        queueCommand("X", "ð", "REQUEST_AUTOSHUTDOWN", highpri);
                    }
                    if (_pollState == 0 || _pollState % 12 == 9)
                    {
                        // Unlike the other polls, this request carries ñ as data.
                        // handleSoftwareVerFB reads its reply from the second and third
                        // characters.
                        queueCommand("\x04", "ñ", "REQUEST_FW_VERSION", highpri);
                    }
                    if (_pollState == 0 || _pollState % 12 == 10)
                    {
                        queueCommand("^", "ð", "REQUEST_SYSTEM_MODEL", highpri);
                    }
                }
            }
            
            _pollState += 1;
        }

        internal void SendHeartbeat()
        {
            // Sent at priority -1. The reply comes back with command code % and reaches
            // handleHeartbeat.
            queueCommand("%", "ð", "HEARTBEAT", -1);
        }

        private void handleHeartbeat()
        {
            // Any heartbeat reply clears the pending volume flag. A lost volume reply therefore
            // blocks fnVolumeInc only until the next heartbeat reply or connect.
            _levelRequestPending.Clear();
        }

        private string createCommand(string commandCode, string data)
        {
            // Frame layout: '!', a character with code 1, the command code, the data length as one
            // character, the data, then a carriage return. Example: code 0x0D with one-character
            // data gives six characters: !, 0x01, 0x0D, 0x01, the data, CR.
            return "!" + (char)1 + commandCode + (char)data.Length + data + (char)13;
        }

        public void queueCommand(string commandCode, string data, string tag)
        {
            queueCommand(commandCode, data, tag, 0);
        }

        public void queueCommand(string commandCode, string data, string tag, int priority)
        {
            string cmd = createCommand(commandCode, data);
            sendToQueue(cmd, tag, priority);
        }

        private void queueRC5Command(string data, string tag)
        {
            // RC5 key codes are sent as the data of command 0x08, always at priority 0.
            string cmd = createCommand("\x08", data);
            sendToQueue(cmd, tag, 0);
        }

        // PUBLIC SIMPLESHARP
        public void fnRC5Command(SimplSharpString command)
        {
            string thisCommand = command.ToString();
            // Throws KeyNotFoundException for a name that is not in RC5_DATA. The name itself
            // becomes the queue tag.
            string thisValue = RC5_DATA[thisCommand];
            queueRC5Command(thisValue, thisCommand);
        }

        public void fnAutoShutdown(ushort mode)
        {
            // Modes 1 to 5 are kept; 0 or anything above 5 becomes 0. Example: mode 7 sends
            // character code 0 and reports 0.
            if (mode == 0 || mode > 5)
            {
                mode = 0;
                _autoShutdown = 0;
            }
            else
            {
                _autoShutdown = mode;
            }
            string value = ((char) mode).ToString();
            queueCommand("X", value, "AUTO_SHUTDOWN");
            // The value is echoed at once. handleAutoShutdownFB later overwrites it with the
            // device's reported value.
            AnalogOutCallbackFn(((ushort)AnalogJoin.AUTO_SHUTDOWN), _autoShutdown);
        }

        public void fnDacFilter(ushort mode)
        {
            // Modes 1 to 6 are sent unchanged; 0 or anything above 6 sends 0. No feedback join is
            // set.
            if (mode == 0 || mode > 6)   //linear phase fast
            {
                mode = 0;
            }

            string value = ((char)mode).ToString();
            queueCommand("a", value, "DAC_FILTER");
        }

        public void fnDarkMode(ushort mode)
        {
            // Same clamp as fnDacFilter, but sent with command h.
            if (mode == 0 || mode > 6)          // dim off
            {
                mode = 0;
            }

            string value = ((char)mode).ToString();
            queueCommand("h", value, "DARK_MODE");
        }

        /// <summary>
        /// For UP, tests current+increment against max; for any other action, tests
        /// current-increment against min. Both bounds are inclusive. Example: current 98, increment
        /// 1, max 99 gives true.
        /// </summary>
        private bool valueCheck(string action, int current, int max, int min, int increment)
        {
            if (action == "UP")
            {
                if ((current + increment) <= max)
                { return true; }
            }
            else
            {
                if ((current - increment) >= min)
                { return true; }
            }
            return false;
        }
        /// <summary>
        /// Inclusive range test. fnSetVolume calls it with Volume.MAX and Volume.MIN, which is 0 to
        /// 99.
        /// </summary>
        private bool valueCheck(int value, int max, int min)
        {
            if ((value <= max) && (value >= min))
            { return true; }
            return false;
        }

        public void fnPower(SimplSharpString command)
        {
            string action = command.ToString();
            // Power commands are queued at priority 1. Data character 1 turns the unit on and 0
            // turns it off.
            switch (action)
            {
                case "ON":
                    queueCommand("\0", "\x01", "POWER", 1);
                    break;
                case "OFF":
                    queueCommand("\0", "\0", "POWER", 1);
                    break;
                case "TOGGLE":
                    // TOGGLE decides from the last power reply. Two toggles before any reply
                    // arrives therefore both send the same command.
                    if (_PowerOn)
                        queueCommand("\0", "\0", "POWER", 1);
                    else
                        queueCommand("\0", "\x01", "POWER", 1);
                    break;
                default:
                    DBG.d("Unknown power command: " + action);
                    break;
            }
        }

        public void fnSetInput(SimplSharpString command)
        {
            // The power-on is queued at priority 1 and the input command at priority 0, and
            // power-on happens only when the last reply says the unit is off.
            if (!_PowerOn)
            {
                fnPower("ON");
            }
            // The name must be an RC5_DATA key, or this throws before _targetSource changes. For
            // resends to work, it must also be a SOURCE_DATA key.
            fnRC5Command(command);
            _targetSource = command.ToString();
            // This follow-up request lets handleSourceFB compare the reply against _targetSource.
            queueCommand("\x1d", "ð", "REQUEST_CURRENT_SOURCE_ZONE1");
        }

        public void fnSetVolume(ushort volume)
        {
            // A ushort cannot be below 0, so only values above 99 fail. Example: 100 is logged and
            // nothing is sent.
            if (valueCheck(volume, (int)Volume.MAX, (int)Volume.MIN))
            {
                 // The level is sent as a single character whose code is the volume.
                 string volString = ((char)volume).ToString();
                // Marks a level change as in flight, so fnVolumeInc ignores presses until a volume
                // reply arrives.
                _levelRequestPending["VOL"] = true;
                queueCommand("\x0d", volString, "VOLUME CHANGE", 1);
                // Update variable
                _masterVol1 = volume;
                // Send analog feedback
                AnalogOutCallbackFn((ushort)AnalogJoin.VOLUME, _masterVol1);
                // Feedback is sent before the device answers. This text has no percent sign, while
                // _onSendVolFB adds one.
                StrOutCallbackFn((ushort)SerialJoin.VOLUME_TXT, volume.ToString());
            }
            else
            {
                Debug.Debug.ConsoleOut(@"fnSetVolume : Out of range");
            }
        }
        public void fnVolumeInc(SimplSharpString action)
        {
            // Presses are dropped while a volume change awaits its reply, so a held button steps
            // at most once per reply.
            if (_levelRequestPending.ContainsKey("VOL"))
                return;

            ushort newvalue = _masterVol1;

            if (action.ToString() == "UP")
            {
                newvalue++;
            }
            else if (action.ToString() == "DOWN")
            {
                newvalue--;
            }

            // At 0, DOWN wraps the ushort to 65535; at 99, UP gives 100. fnSetVolume rejects both.
            // Any other action resends the current level.
            fnSetVolume(newvalue);
        }

        public void fnMute(SimplSharpString action)
        {
            string act = action.ToString();

            // Only MUTE TOGGLE is rewritten from _muteState. Other actions go straight to the
            // RC5_DATA lookup below, which throws for unknown names.
            switch (action.ToString())
            {
                case "MUTE TOGGLE":
                    if (_muteState == false)
                    {
                        act = "MUTE ON";
                        _muteState = true;
                    }
                    else
                    {
                        act = "MUTE OFF";
                        _muteState = false;
                    }
                    break;
            }
            // Explicit MUTE ON and MUTE OFF leave _muteState unchanged; only a toggle or a mute
            // reply updates it. Every mute command uses the tag MUTE.
            queueRC5Command(RC5_DATA[act], "MUTE");
            // Joins are set from the command, and handleMuteFB corrects them when the reply
            // arrives.
            if (act == "MUTE ON")
            {
                DigitalOutCallbackFn(((ushort)DigitalJoin.MUTE_IS_ON), 1);
                DigitalOutCallbackFn(((ushort)DigitalJoin.MUTE_IS_OFF), 0);
            }
            else if (act == "MUTE OFF")
            {
                DigitalOutCallbackFn(((ushort)DigitalJoin.MUTE_IS_ON), 0);
                DigitalOutCallbackFn(((ushort)DigitalJoin.MUTE_IS_OFF), 1);
            }
        }

        private void handlePowerFB(string data)
        {
            // Only data 0 and 1 change _PowerOn. Any other data resends the joins for the previous
            // state.
            switch (data)
            {
                case "\0":
                    _PowerOn = false;
                    break;
                case "\x01":
                    _PowerOn = true;
                    break;
            }
            if (_PowerOn == false)
            {
                DigitalOutCallbackFn((ushort)DigitalJoin.UNIT_IS_OFF, 1);
                DigitalOutCallbackFn((ushort)DigitalJoin.UNIT_IS_ON, 0);
            } else
            {
                DigitalOutCallbackFn((ushort)DigitalJoin.UNIT_IS_ON, 1);
                DigitalOutCallbackFn((ushort)DigitalJoin.UNIT_IS_OFF, 0);
            }
        }

        private void handleSoftwareVerFB(string data)
        {

            // Needs at least three characters, and data[0] is skipped. Example: second and third
            // character codes 4 and 2 give the text 4.2.
            var major = Convert.ToByte(data[1]);
            var minor = Convert.ToByte(data[2]);

            var ver = major.ToString() + "." + minor.ToString();
          


            StrOutCallbackFn((ushort)SerialJoin.SOFTWARE_VERSION, ver);
        }
         private void handleSystemModelFB(string data)
        {
            StrOutCallbackFn((ushort)SerialJoin.SYSTEM_MODEL, data);
        }

        private void handleSourceFB(string data)
        {
            DBG.d("handleSourceFB:  data " + data);
            string newSource = "";
            bool sendNetStatus = false;
            // Reply codes 1 to 6 map to names. Any other code leaves newSource empty, so no source
            // feedback is sent and a pending target counts as a mismatch.
            switch (data)
            {
                case "\x01":
                    newSource = "DIG1";
                    break;
                case "\x02":
                    newSource = "DIG2";
                    break;
                case "\x03":
                    newSource = "DIG3";
                    break;
                case "\x04":
                    newSource = "DIG4";
                    break;
                case "\x05":
                    newSource = "NET";
                    break;
                case "\x06":
                    newSource = "USB";
                    break;
            }
            DBG.d("Source feedback: " + newSource);
            // Target tracking: a mismatch restarts the resend timer, and a match must be seen
            // twice, with _targetSourceCheck marking the first, before the target clears. Example:
            // target NET, replies NET then NET clears it on the second.
            if (_targetSource != "")
            {
                if (_targetSource != newSource)
                {
                    //not the right source
                    _sourceTimer.Stop();
                    // Stopping and then creating restarts the timer from scratch on each
                    // mismatching reply.
                    _sourceTimer.CreateTimerWithRepeat(1000, 2000);
                }
                else
                {
                    if (_targetSourceCheck == 0)
                    {
                        //give it one more chance and see if it stays as the requested source
                        _targetSourceCheck = 1;
                    }
                    else
                    {
                        //we're good the source has scene more than once
                        _targetSource = "";
                        _sourceTimer.Stop();
                    }
                }
            }
            if (newSource != "")
            {
                StrOutCallbackFn((ushort)SerialJoin.CURRENT_SOURCE, newSource);

                // Exactly one of the six source joins is set to 1: the one whose key matches
                // newSource.
                foreach (KeyValuePair<string, DigitalJoin> pair in SOURCE_FB)
                {
                    //is it the current source?
                    var val = ((newSource == pair.Key) ? 1 : 0);
                    DigitalOutCallbackFn((ushort)pair.Value, (ushort)val);
                }
                // if the source has changed record it
                if (_currentSource != newSource)
                {
                    sendNetStatus = true;
                    _currentSource = newSource;
                }
                // Only if polling is enabled send Now Playing commands
                if (sendNetStatus && (limitPoll == (ushort)PollMode.FULL))
                {
                    // NET or USB starts now-playing polling and any other source stops it. This
                    // happens only in FULL mode and only when the source changes.
                    if (_currentSource.Contains("NET") || _currentSource.Contains("USB"))
                    {
                        // everytime a streaming source is selected start polling
                        _netPollTimer.CreateTimerWithRepeat(5000, 10000);
                    }
                    else
                    {
                        _netPollTimer.Stop();
                    }
                }
            }
        }

        private void _onResendSource(AsyncTimer firedBy)
        {
            // Stopping the repeat makes each resend a single shot; the next mismatching reply
            // restarts the timer.
            _sourceTimer.Stop();

            // resend the target source
            DBG.d("resend target source: " + _targetSource);
            // Throws if _targetSource is not a SOURCE_DATA key.
            string targetCode = SOURCE_DATA[_targetSource];
            // Resets the confirmation count, so two fresh matching replies are needed again.
            _targetSourceCheck = 0;
            queueCommand("\x1d", targetCode, "RESEND_SOURCE_ZONE1", 0);
            // request new source to check if it has accepted
            queueCommand("\x1d", "ð", "REQUEST_CURRENT_SOURCE_ZONE1");
        }

        
        // Polling Now playing
        private void _onSendNetStatus(AsyncTimer firedBy)
        {

            // Each tag equals a case name in handleNowPlayingFB, and each data character is the
            // selector that method strips from the reply.
            queueCommand("d", "ð", "NET TITLE");
            queueCommand("d", "ñ", "NET ARTIST");
            queueCommand("d", "ò", "NET ALBUM");
            queueCommand("d", "ó", "NET APPLICATION");
            queueCommand("d", "ô", "NET SAMPLE RATE");
            queueCommand("d", "õ", "NET AUDIO ENCODER");
            // The transport state reply comes back as command 0x1C and is handled by
            // handleTransportStatus.
            queueCommand("\x1c", "ð", "TRANSPORT REQUEST");
        }

        private void handleVolumeFB(string data)
        {

            // cleared here because if the vol is changed manually at the unit you get a VOLUME CHANGE response but one, de-duped, is never sent
            _levelRequestPending.Remove("VOL");

            // Takes the level from the character code of data[0], so the data must not be empty.
            _masterVol1FB = Convert.ToByte(data[0]);
            _volTimer.Stop();
            // Every reply restarts the 2000 timer, so a burst of replies updates the joins once,
            // with the last value.
            _volTimer.CreateTimer(2000);
        }

        private void _onSendVolFB(AsyncTimer firedBy)
        {
            _volTimer.Stop();
            StrOutCallbackFn((ushort)SerialJoin.VOLUME_TXT, (_masterVol1FB.ToString()+"%"));
            // Syncs the step base so that fnVolumeInc continues from the device's level.
            _masterVol1 = _masterVol1FB;
            AnalogOutCallbackFn((ushort)AnalogJoin.VOLUME, _masterVol1FB);
        }

        private void handleMuteFB(UInt16 zone, string data)
        {
            // Only zone 1 replies are acted on.
            if (zone == 1)
            {
                switch (data)
                {
                    // In mute replies, 0 means muted and 1 means unmuted, the opposite of the
                    // power codes.
                    case "\0":
                        DigitalOutCallbackFn((ushort)DigitalJoin.MUTE_IS_ON, 1);
                        DigitalOutCallbackFn((ushort)DigitalJoin.MUTE_IS_OFF, 0);
                        _muteState = true;
                        break;
                    case "\x01":
                        DigitalOutCallbackFn((ushort)DigitalJoin.MUTE_IS_ON, 0);
                        DigitalOutCallbackFn((ushort)DigitalJoin.MUTE_IS_OFF, 1);
                        _muteState = false;
                        break;
                }
            }
        }
        

        private void handleInputDetectFB(char mode)
        {
            DBG.d("handleInputDetectFB: " + mode);
            // Demodulator in ANALOG INPUT Detection
            UInt16 value = Convert.ToUInt16(mode);
            DigitalOutCallbackFn((ushort)DigitalJoin.INPUT_DETECTED_IS_SELECTED, value);
        }

        private void handleAutoShutdownFB(char mode)
        {
            DBG.d("handleAutoShutdownFB: " + mode);
            // Auto Shutdown
            _autoShutdown = Convert.ToUInt16(mode);
            // Codes above 5 report 0, matching fnAutoShutdown's clamp.
            if (_autoShutdown > 5)
            {
                _autoShutdown = 0;
            }
            AnalogOutCallbackFn((ushort)AnalogJoin.AUTO_SHUTDOWN, _autoShutdown);
        }

        // so negative balance can be shown, however default is not so needs changing in GUI design
        private short scale(ushort val)
        {
            // Values above 128 become negative: 130 gives -2 and 255 gives -127. Values of 128 and
            // below pass unchanged.
            return ((val > 128) ? (short)((val - 128) * -1) : (short)val);
        }

        private void handleNowPlayingFB(string data, string tag)
        {
            // Empty data gives 0, which skips the stripping below.
            byte byData = (data.Length > 0) ? Convert.ToByte(data[0]) : (byte)0x00;
            // A leading selector in 0xF0 to 0xF5 is stripped. If the reply came without a tag,
            // that selector becomes the tag, so a reply matches either by request tag or by
            // selector character.
            if (byData >= 0xF0 && byData <= 0xF5)
            {
                data = data.Substring(1);   // Remove the selector byte
                if (tag==null || tag.Length == 0)
                {
                    tag = ((char)byData).ToString();      // the removed selector byte names the field
                }
            }
            switch (tag)
            {
                case "NET TITLE": case "ð":
                    StrOutCallbackFn((ushort)SerialJoin.NET_TITLE, data);
                    break;
                case "NET ARTIST": case "ñ":
                    StrOutCallbackFn((ushort)SerialJoin.NET_ARTIST, data);
                    break;
                case "NET ALBUM":  case "ò":
                    StrOutCallbackFn((ushort)SerialJoin.NET_ALBUM, data);
                    break;
                case "NET APPLICATION": case "ó":
                    StrOutCallbackFn((ushort)SerialJoin.NET_APPLICATION, data);
                    break;
                case "NET SAMPLE RATE":  case "ô":
                    StrOutCallbackFn((ushort)SerialJoin.NET_SAMPLE_RATE, data);
                    break;
                case "NET AUDIO ENCODER": case "õ":
                    StrOutCallbackFn((ushort)SerialJoin.NET_AUDIO_ENCODER, data);
                    break;
                default:
                    DBG.d("Unknown NP feedback: " + data);
                    break;
            }
        }

        private void handleTransportStatus(string data)
        {
            // Codes 0 to 3 each set exactly one of the four transport joins to 1. Any other code
            // changes nothing.
            switch (data)
            {
                case "\0":
                    DigitalOutCallbackFn((ushort)DigitalJoin.STOPPED, 1);
                    DigitalOutCallbackFn((ushort)DigitalJoin.TRANSITIONING, 0);
                    DigitalOutCallbackFn((ushort)DigitalJoin.PLAYING, 0);
                    DigitalOutCallbackFn((ushort)DigitalJoin.PAUSED, 0);
                    break;
                case "\x01":
                    DigitalOutCallbackFn((ushort)DigitalJoin.STOPPED, 0);
                    DigitalOutCallbackFn((ushort)DigitalJoin.TRANSITIONING, 1);
                    DigitalOutCallbackFn((ushort)DigitalJoin.PLAYING, 0);
                    DigitalOutCallbackFn((ushort)DigitalJoin.PAUSED, 0);
                    break;
                case "\x02":
                    DigitalOutCallbackFn((ushort)DigitalJoin.STOPPED, 0);
                    DigitalOutCallbackFn((ushort)DigitalJoin.TRANSITIONING, 0);
                    DigitalOutCallbackFn((ushort)DigitalJoin.PLAYING, 1);
                    DigitalOutCallbackFn((ushort)DigitalJoin.PAUSED, 0);
                    break;
                case "\x03":
                    DigitalOutCallbackFn((ushort)DigitalJoin.STOPPED, 0);
                    DigitalOutCallbackFn((ushort)DigitalJoin.TRANSITIONING, 0);
                    DigitalOutCallbackFn((ushort)DigitalJoin.PLAYING, 0);
                    DigitalOutCallbackFn((ushort)DigitalJoin.PAUSED, 1);
                    break;
            }
        }

        /// <summary>
        /// Sent on each new connection at priority 1, each as one character. The levels come from
        /// the last Create* call, or are 99 by default.
        /// </summary>
        private void sendStartupParameters()
        {
            // SOME of these might not be needed for this device,but driver is same as other zone units

            queueCommand("e", ((char)_maxTurnOnVol).ToString(), "MAX_TURN_ON_VOL", 1);
            queueCommand("g", ((char)_maxTurnOnStreamingVol).ToString(), "MAX_TURN_ON_STREAMING_VOL", 1);
            queueCommand("f", ((char)_maxVol).ToString(), "MAX_VOL", 1);
        }

        public NetworkStreamerCS()
        {
            // Wires each timer to its callback. The handler made here has no transport until a
            // Create* call replaces it.
            _msgHandlerNew = new NetworkStreamerMsgHandler(this);
            _sourceTimer.Callback = _onResendSource;
            _netPollTimer.Callback = _onSendNetStatus;
            _volTimer.Callback = _onSendVolFB;
        
        }

       
        public void CreateTCPConnection(string Ip_Address, ushort Port, int maxTurnOnVol, int maxTurnOnStreamingVol, int maxVol)
        {
            // Levels are stored even when the address is then rejected.
            _maxTurnOnVol = maxTurnOnVol;
            _maxTurnOnStreamingVol = maxTurnOnStreamingVol;
            _maxVol = maxVol;

            // An invalid address returns without touching the existing connection.
            if (!validateIPv4Address(Ip_Address))
            {
                DBG.d("CreateTCPConnection, Bad address passed as argument - " + Ip_Address);
                return;
            }

            DBG.i("CreateTCPConnection,  " + Ip_Address + " port = " + Port);

            // Closes and disposes any previous handler and TCP client before building new ones.
            releaseComms();

            comms = new TCPSocketClient();
            comms.Initialise(Ip_Address, Port, 32000);
            _msgHandlerNew = new NetworkStreamerMsgHandler(this);
            // Subscribing before OpenComms lets the first CONNECTED event reach
            // ConnectionStateChanged and send the startup parameters.
            _msgHandlerNew.onConnectStateChanged += new MessageHandlerBase.ConnectStateChangedEventHandler(ConnectionStateChanged);

            _msgHandlerNew.Initialize(comms);
            _msgHandlerNew.OpenComms();

            // _pollState is never reset, so only the first Poll since construction queues the full
            // set.
            Poll();
        }

        public void CreateSerialConnection(int maxTurnOnVol, int maxTurnOnStreamingVol, int maxVol)
        {
            _maxTurnOnVol = maxTurnOnVol;
            _maxTurnOnStreamingVol = maxTurnOnStreamingVol;
            _maxVol = maxVol;

            // Serial frames leave through serialOut and arrive through SetSerialRx.
            _serialPort = new J_SerialPort();
            _serialPort.SerialTxDelegate = serialOut;
            
            DBG.d("Serial connection created");

            // Unlike CreateTCPConnection, this does not call releaseComms first.
            _msgHandlerNew = new NetworkStreamerMsgHandler(this);
            _msgHandlerNew.onConnectStateChanged += new MessageHandlerBase.ConnectStateChangedEventHandler(ConnectionStateChanged);
            _msgHandlerNew.Initialize(_serialPort);
            _msgHandlerNew.OpenComms();

            Poll();
        }

        private bool validateIPv4Address(string address)
        {
            var ipvalidator = new System.Text.RegularExpressions.Regex(@"^\d{1,3}(\.\d{1,3}){3}$");

            return ipvalidator.Match(address).Success;
        }

        private void releaseComms()
        {
            // The handler's comms are closed before it is disposed; the TCP client is disposed
            // last.
            if (_msgHandlerNew != null)
            {
                _msgHandlerNew.CloseComms();
                _msgHandlerNew.Dispose();
            }
            if (comms != null)
                comms.Dispose();
        }

        private bool disposed;
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag makes a second Dispose do nothing. Timers stop before release, so
            // no timer callback queues commands while comms are torn down.
            if (!disposed)
            {
                _netPollTimer.Stop();
                _sourceTimer.Stop();
                _volTimer.Stop();
                releaseComms();
                disposed = true;
            }
        }

        public void Connect()
        {
            // Reopens the current handler's transport, keeping the handler and its event
            // subscription.
            if (_msgHandlerNew != null)
                _msgHandlerNew.OpenComms();
        }

        public void Disconnect()
        {
            if (_msgHandlerNew != null)
                _msgHandlerNew.CloseComms();
        }

        public void Reconnect()
        {
            if (_msgHandlerNew != null)
            {
                // Close and then open on the same handler; ConnectionStateChanged reports whatever
                // state events the handler raises.
                _msgHandlerNew.CloseComms();
                _msgHandlerNew.OpenComms();
            }
        }

    }

}
