/*
 * Turns control-program calls into framed device commands, and turns device replies into join
 * updates. The public fn* methods and Poll build frames with createCommand and push them through
 * sendToQueue into a NetworkStreamerMsgHandler. The Create*Connection methods bind that handler to
 * either a TCP client or a J_SerialPort fed by SetSerialRx. Replies come back through
 * OnCompleteMessageReceived, which routes each command code to a handle* method; that method
 * updates cached power, mute, volume and source state and calls the output delegates. Three
 * AsyncTimers delay volume feedback, retry a requested source until the unit confirms it, and
 * fetch now-playing data while NET or USB is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Text;
using Crestron.SimplSharp;
using Janus.Comms;
using Janus.Debug;
using Janus.MessageHandler;
using Janus.Timer;

namespace Janus.Crestron.Arcam.STSeries
{
    /// <summary>
    /// One instance drives one unit. Its fields hold the last known state of that unit, and the
    /// toggle and increment commands read that state instead of asking the device.
    /// </summary>
    class NetworkStreamerCS : IDisposable
    {
        protected static readonly Janus.Debug.Debug DBG = new Janus.Debug.Debug(typeof(NetworkStreamerCS).FullName);

        #region CrestronDelegates

        /// <summary>
        /// These are the signatures the control program assigns to the *CallbackFn properties. The
        /// first ushort is a join number and the remaining arguments carry the value.
        /// </summary>
        public delegate void StringParamDelegate(ushort value, SimplSharpString str);
        public delegate void Analog_TwoIntParamDelegate(ushort value, ushort value2);
        public delegate void Digital_TwoIntParamDelegate(ushort value, ushort value2);
        public delegate void StringArrayParamDelegate(ushort value, ushort value2, SimplSharpString str);
        #endregion

        /// <summary>
        /// The constructor creates a handler with no transport. Each Create*Connection call
        /// replaces it with a new instance that is wired to the transport and to
        /// ConnectionStateChanged.
        /// </summary>
        private NetworkStreamerMsgHandler _msgHandlerNew = null;

        #region SIMPL Joins and Callbacks

        /// <summary>
        /// Crestron Serial Join
        /// </summary>
        public enum SerialJoin : ushort
        {
            /// <summary>
            /// serialOut sends outgoing frames on SERIAL_TX, and SendConnStatus the link state on
            /// CONNECTION_STATUS.
            /// </summary>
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
        /// Crestron Boolean Join
        /// </summary>
        public enum DigitalJoin : ushort
        {
            /// <summary>
            /// SendConnStatus drives it high while the link is up.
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
            /// <summary>
            /// The opposite pairs UNIT_IS_ON/UNIT_IS_OFF and MUTE_IS_ON/MUTE_IS_OFF are written
            /// together, so once feedback has arrived exactly one of each pair is high.
            /// </summary>
            MUTE_IS_ON = 36,
            MUTE_IS_OFF = 37,
            /// <summary>
            /// For each recognised status byte, handleTransportStatus raises one of these four
            /// joins and lowers the other three.
            /// </summary>
            STOPPED = 40,
            TRANSITIONING = 41,
            PLAYING = 42,
            PAUSED = 43
        }

        /// <summary>
        /// Crestron Analog Join
        /// </summary>
        public enum AnalogJoin : ushort
        {
            VOLUME = 1,
            AUTO_SHUTDOWN = 14,
        }

        /// <summary>
        /// AnalogOutCallbackFn, DigitalOutCallbackFn and StrOutCallbackFn are invoked without null
        /// checks. The control program must assign them before a connection is created or any fn*
        /// method runs.
        /// </summary>
        public Analog_TwoIntParamDelegate AnalogOutCallbackFn { get; set; }
        public Digital_TwoIntParamDelegate DigitalOutCallbackFn { get; set; }
        public StringParamDelegate StrOutCallbackFn { get; set; }
        public StringArrayParamDelegate StrOutArrayCallbackFn { get; set; }
        #endregion

        #region RC5 Command dictionary
        /// <summary>
        /// Maps the command names accepted by fnRC5Command and fnMute to the data sent under
        /// command code 0x08 by queueRC5Command. Keys must match exactly, including case and
        /// spaces, and an unknown name makes the indexer throw KeyNotFoundException. fnSetInput
        /// relies on the input names DIG1 to DIG4, NET and USB being keys here.
        /// </summary>
        private Dictionary<string, string> RC5_DATA = new Dictionary<string, string>
        {
            //system
            {"ON", "\u0015{" },
            {"OFF", "\u0015|" },
            {"DIG1", "\u0015^" },
            {"DIG2", "\u0015b" },
            {"DIG3", "\u0015\u001b" },
            {"DIG4", "\u0015a" },
            {"NET", "\u0015\\" },
            {"USB", "\u0015]" },
            {"VOLUME UP", "\u0015\u0015" },
            {"VOLUME DOWN", "\u0015\u0011" },
            {"MUTE ON", "\u0015\u001a" },
            {"MUTE OFF", "\u0015x" },
            //media
            {"PLAY", "\u00155" },
            {"PAUSE", "\u00150" },
            {"STOP", "\u00156" },
            {"REWIND", "\u0015y" },
            {"FAST FORWARD", "\u00154" },
            {"SKIP BACK", "\u0015!" },
            {"SKIP FORWARD", "\u0015\u000b" },
            {"SHUFFLE", "\u0015L" },
            {"REPEAT", "\u00151" },
            //screen
            {"UNIT DISPLAY OFF", "\u0015\u001f" },
            {"UNIT DISPLAY LOW", "\u0015\"" },
            {"UNIT DISPLAY HIGH", "\u0015#" },
            //navigation
            {"NAVIGATE UP", "\u0015V" },
            {"NAVIGATE DOWN", "\u0015U" },
            {"NAVIGATE RIGHT", "\u0015P" },
            {"NAVIGATE LEFT", "\u0015Q" },
            {"OK", "\u0015W" },
            {"BACK", "\u0015H" },
        };
        #endregion

        #region Source Settings
        //in a list because the feedback does not necessarily follow the pushed button
        private Dictionary<string, DigitalJoin> SOURCE_FB = new Dictionary<string, DigitalJoin>
        {
            {"DIG1", DigitalJoin.DIG1_IS_SELECTED },
            {"DIG2", DigitalJoin.DIG2_IS_SELECTED },
            {"DIG3", DigitalJoin.DIG3_IS_SELECTED },
            {"DIG4", DigitalJoin.DIG4_IS_SELECTED },
            {"NET", DigitalJoin.NET_IS_SELECTED },
            {"USB", DigitalJoin.USB_IS_SELECTED },
        };

        /// <summary>
        /// Holds data bytes for a direct source selection and is read only by _onResendSource. It
        /// has the same six keys as SOURCE_FB, and any name fnSetInput stores in _targetSource must
        /// be one of them or the retry throws.
        /// </summary>
        private Dictionary<string, string> SOURCE_DATA = new Dictionary<string, string>()
        {
            {"DIG1", "\u0001" },
            {"DIG2", "\u0002" },
            {"DIG3", "\u0003" },
            {"DIG4", "\u0004" },
            {"NET", "\u000b" },
            {"USB", "\u000c" },
        };
        #endregion

        private SimplSharpString _strMessage = "";

        /// <summary>
        /// Holds 0xffff until fnAutoShutdown or a 0x58 reply sets it, and both of those clamp it to
        /// 0..5.
        /// </summary>
        private ushort _autoShutdown = 0xffff;

        #region Online/Offline Variables and delegate, and associated timer
        /// <summary>
        /// Null until the first state change. ConnectionStateChanged uses all three values, so the
        /// first connect is reported and a drop before any connection is not reported as a
        /// disconnect.
        /// </summary>
        private bool? _connected = null;

        /// <summary>
        /// Holds the last source name from feedback. handleSourceFB compares against it to detect a
        /// change before starting or stopping the now-playing poll.
        /// </summary>
        private string _currentSource = "";

        /// <summary>
        /// Holds the source requested by fnSetInput until feedback confirms it. An empty string
        /// means no retry is in progress.
        /// </summary>
        private string _targetSource = "";

        /// <summary>
        /// Set only by CreateSerialConnection.
        /// </summary>
        private J_SerialPort _serialPort = null;
        #endregion

        #region Dictionaries used for timers so segments don't 'step' on each other
        /// <summary>
        /// Holds the key "VOL" while a volume set waits for its reply, and fnVolumeInc ignores
        /// steps while the key is present. A volume reply, a heartbeat reply or a connect clears
        /// it.
        /// </summary>
        private Dictionary<string, bool> _levelRequestPending = new Dictionary<string, bool>();
        #endregion

        #region Private timers - created and stopped at will
        /// <summary>
        /// _netPollTimer fetches now-playing data while NET or USB is the source, _sourceTimer
        /// retries a source change, and _volTimer delays volume feedback. The constructor assigns
        /// each timer's callback.
        /// </summary>
        private AsyncTimer _netPollTimer = new AsyncTimer("NET_POLL");
        private AsyncTimer _sourceTimer = new AsyncTimer("SOURCE");
        private AsyncTimer _volTimer = new AsyncTimer("VOL");
        #endregion

        #region Enums for internal housekeeping
        /// <summary>
        /// Stored in limitPoll as an int. FULL queries everything and lets handleSourceFB start
        /// now-playing polling, HOME queries a smaller set, and EXTENSION makes Poll queue nothing.
        /// </summary>
        public enum PollMode
        {
            FULL,
            HOME,
            EXTENSION
        }

        #endregion

        public NetworkStreamerCS()
        {
            _msgHandlerNew = new NetworkStreamerMsgHandler(this);

            _sourceTimer.Callback = _onResendSource;
            _netPollTimer.Callback = _onSendNetStatus;
            _volTimer.Callback = _onSendVolFB;
        }


        /// <summary>
        /// The transmit path for the serial transport is bound as the port's SerialTxDelegate.
        /// Outgoing frames leave on string join 1 (SERIAL_TX) for the control program to send.
        /// </summary>
        private void serialOut(SimplSharpString strMessage)
        {
            StrOutCallbackFn((ushort)SerialJoin.SERIAL_TX, strMessage);
        }

        /// <summary>
        /// SIMPL+ can only execute the SIMPL# Code. 
        /// </summary>
        /// <param name="msg"></param>
        public void SetSerialRx(string msg)
        {
            // Throws NullReferenceException unless CreateSerialConnection has already run, because
            // _serialPort is created only there.
            _serialPort.SimplRxSerialMessage(msg);
        }


        private void SendConnStatus(SimplSharpString connStatus, ushort connState)
        {
            StrOutCallbackFn((ushort)SerialJoin.CONNECTION_STATUS, connStatus);
            DigitalOutCallbackFn((ushort)DigitalJoin.CONNECTED, connState);
        }

        /// <summary>
        /// Called by the message handler on each state change. Startup limits are sent only on a
        /// transition into CONNECTED, but the pending-volume guard is cleared on every CONNECTED
        /// event so that a lost reply cannot block fnVolumeInc.
        /// </summary>
        private void ConnectionStateChanged(int newState, int oldState)
        {
            if (newState == (int) MessageHandlerBase.ConnectState.CONNECTED)
            {
                DBG.d("CONNECTED");

                // True when the previous state was null, meaning the first connect, or false,
                // meaning a reconnect after a drop.
                if (this._connected != true || this._connected == null)
                {
                    _connected = true;
                    SendConnStatus("CONNECTED", 1);

                    
                    // Runs on every transition into CONNECTED, so the three volume limits are sent
                    // again after each reconnect.
                    sendStartupParameters();
                    
                }
                this._levelRequestPending.Clear();
            }
            else
            {
                DBG.d("DISCONNECTED");
                // A drop before the first connection leaves _connected null, so no DISCONNECTED is
                // reported for it.
                if (this._connected == true)
                {
                    this._connected = false;
                    SendConnStatus("DISCONNECTED", 0);
                }
            }
        }

        /// <summary>
        /// Routes one parsed reply by its command code and ignores codes not listed. Each code
        /// equals the character sent as commandCode in the matching request; for example "X" for
        /// auto shutdown comes back as 0x58 and the "%" heartbeat as 0x25. The 0x58 and 0x5A cases
        /// read data[0] and throw IndexOutOfRangeException on empty data.
        /// </summary>
        internal void OnCompleteMessageReceived(ushort zone, byte commandCode, string data, string tag)
        {
            switch (commandCode)
            {
                case 0x00:
                    this.handlePowerFB(data);
                    break;
                case 0x04:
                    this.handleSoftwareVerFB(data);
                    break;
                case 0x1D:
                    this.handleSourceFB(data);
                    break;
                case 0x0D:
                    this.handleVolumeFB(data);
                    break;
                case 0x0E:
                    this.handleMuteFB(zone, data);
                    break;
                case 0x25:
                    this.handleHeartbeat();
                    break;
                case 0x1C:
                    this.handleTransportStatus(data);
                    break;
                case 0x58:
                    this.handleAutoShutdownFB(data[0]);
                    break;
                case 0x5A:
                    this.handleInputDetectFB(data[0]);
                    break;
                case 0x5E:
                    this.handleSystemModelFB(data);
                    break;
                case 0x64:
                    this.handleNowPlayingFB(data, tag);
                    break;
            }
        }

        public void ConsoleCommand(SimplSharpString cmd)
        {
            // Because of Contains, any first token holding "debug" in any case matches, such as
            // "DEBUG" or "setdebug", and all tokens are passed to the debug module. An empty
            // command yields one empty token and does nothing.
            String[] tokens = cmd.ToString().Split(' ');

            if (tokens[0].ToLower().Contains("debug"))
            {
                Janus.Debug.Debug.ConsoleCommand(tokens);
                DBG.d("Debugging has been enabled");
            }
        }

        #region Command Queue SIMPL Methods
        /// <summary>
        /// Every outgoing frame passes through here with its tag and priority. In this class, polls
        /// use 0 on the first pass and -1 afterwards, the heartbeat uses -1, and power, volume and
        /// startup limits use 1.
        /// </summary>
        private void sendToQueue(String cmd, string tag, int priority)
        {
            DBG.dbin("sendToQueue", Encoding.ASCII.GetBytes(cmd));
            DBG.d("sendToQueue " + Janus.Debug.Debug.hexify(Encoding.ASCII.GetBytes(cmd)));

            _msgHandlerNew.AddMessage(new MessageItem(cmd, tag, BlockTagsType.SINGLE, 3000, 2, priority));
        }
        #endregion

        /// <summary>
        /// 
        /// </summary>
        internal void Poll()
        {
            // The first pass, with _pollState at 0, queues every query at priority 0. Later passes
            // use -1, the same as the heartbeat.
            int pri = _pollState == 0 ? 0 : -1;

            // EXTENSION skips both branches, so nothing is queued, though _pollState still
            // advances. Otherwise each call queues the requests selected by _pollState: source,
            // volume and mute repeat every 6 calls and the rest every 12. For example, state 7
            // gives 7 % 6 = 1 (volume only), state 15 gives 15 % 12 = 3 (power only), and state 5
            // queues nothing.
            if (this.limitPoll != (int) PollMode.EXTENSION)
                if (this.limitPoll == (int)PollMode.HOME)
                {
                    if (_pollState == 0 || _pollState % 6 == 0)
                    {
                        this.queueCommand("\u001D", "\xf0", "REQUEST_CURRENT_SOURCE", pri);     // p.6
                    }
                    if (_pollState == 0 || _pollState % 6 == 1)
                    {
                        this.queueCommand("\u000D", "\xf0", "REQUEST_VOLUME", pri);                          // p.8
                    }
                    if (_pollState == 0 || _pollState % 6 == 2)
                    {
                        this.queueCommand("\u000E", "\xf0", "REQUEST_MUTE", pri);                              // p.11
                    }
                    if (_pollState == 0 || (_pollState % 12) == 3)
                    {
                        this.queueCommand("\u0000", "\xf0", "REQUEST_POWER", pri);                              // p.6
                    }
                    if (_pollState == 0 || (_pollState % 12) == 4)
                    {
                        this.queueCommand("Z", "\xf0", "REQUEST_INPUT_DETECT", pri);                   // p.19
                    }
                }
                else
                {
                    if (_pollState == 0 || _pollState % 6 == 0)
                    {
                        this.queueCommand("\u001D", "\xf0", "REQUEST_CURRENT_SOURCE_ZONE1", pri);   // p.6
                    }
                    if (_pollState == 0 || _pollState % 6 == 1)
                    {
                        this.queueCommand("\u000D", "\xf0", "REQUEST_VOLUME", pri);          // p.8
                    }
                    if (_pollState == 0 || _pollState % 6 == 2)
                    {
                        this.queueCommand("\u000E", "\xf0", "REQUEST_MUTE", pri);              // p.11
                    }
                    if (_pollState == 0 || _pollState % 12 == 3)
                    {
                        this.queueCommand("\u0000", "\xf0", "REQUEST_POWER", pri);              // p.6
                    }
                    if (_pollState == 0 || _pollState % 12 == 4)
                    {
                        this.queueCommand("X", "\xf0", "REQUEST_AUTOSHUTDOWN", pri);   // p.7
                    }
                    if (_pollState == 0 || _pollState % 12 == 9)
                    { 
                        this.queueCommand("\u0004", "\xf1", "REQUEST_FW_VERSION", pri);    // p.9
                    }
                    if (_pollState == 0 || _pollState % 12 == 10)
                    {
                        this.queueCommand("^", "\xf0", "REQUEST_SYSTEM_MODEL", pri);      // p.9
                    }
                }
            // _pollState is never reset, so only the first Poll after construction sends the full
            // set. A later Create*Connection gets a call selected by the current _pollState
            // instead.
            _pollState++;
        }


        /// <summary>
        /// Its 0x25 reply clears the pending-volume guard through handleHeartbeat.
        /// </summary>
        internal void SendHeartbeat()
        {
            this.queueCommand("%", "\xF0", "HEARTBEAT", -1);
        }

        private void handleHeartbeat()
        {
            this._levelRequestPending.Clear();
        }
        #region Helper Functions

        /// <summary>
        /// Create Command - private method returning string containing the full Network or RS232 Command to send
        /// With start and stop delimiters.    
        /// </summary>
        /// <param name="commandCode - single character as defined by manufacturer"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private string createCommand(string commandCode, String data) 
        {
            return "!\x01" + commandCode + (char)data.Length + data + "\x0D";
        }

        /// <summary>
        /// queueCommand - called from Write String Delegate. Adds all messages to the queue.
        /// </summary>
        /// <param name="cmd"></param>
        public void queueCommand(String commandCode, String data, string tag)
        {
            this.queueCommand(commandCode, data, tag, 0);
        }

        public void queueCommand(String commandCode, String data, string tag, int priority)
        {
            string cmd = this.createCommand(commandCode, data);
            this.sendToQueue(cmd, tag, priority);
        }

        /// <summary>
        /// RC5 keys travel as the data of command code 0x08 at priority 0, tagged with the key name
        /// or "MUTE".
        /// </summary>
        private void queueRC5Command(string data, string tag)
        {
            string cmd = this.createCommand("\u0008", data);
            this.sendToQueue(cmd, tag, 0);
        }
        #endregion

        #region SIMPL Commands

        public void fnRC5Command(SimplSharpString command)
        {
            string strCommand = command.ToString();
            // Throws KeyNotFoundException for a name that is not in RC5_DATA, before anything is
            // queued.
            string RC5Cmd = RC5_DATA[strCommand];

            this.queueRC5Command(RC5Cmd, strCommand);
        }

        public void fnAutoShutdown(ushort mode)
        {
            // Values outside 1..5 become 0. The value is sent as a single char and echoed to the
            // analog join without waiting for a reply. For example, 3 sends 0x03 and reports 3,
            // while 9 sends 0x00 and reports 0.
            if (mode == 0 || mode > 5)
            {
                mode = 0;
                _autoShutdown = 0;
            }
            else
            {
                _autoShutdown = mode;
            }
            char letter = (char)mode;
            String data = letter.ToString();

            // Send these commands immediately
            this.queueCommand("X", data, "AUTO_SHUTDOWN");

            this.AnalogOutCallbackFn((ushort)AnalogJoin.AUTO_SHUTDOWN, _autoShutdown);
        }

        public void fnDacFilter(ushort mode)
        {
            // Follows the same pattern as fnAutoShutdown under code "a", but with the range 1..6
            // and no join echo; out-of-range values send 0.
            if (mode == 0 || mode > 6)
            {
                mode = 0;
            }
            
            char letter = (char)mode;
            String data = letter.ToString();

            // Send these commands immediately
            this.queueCommand("a", data, "DAC_FILTER");
        }

        public void fnDarkMode(ushort mode)
        {
            // Uses the range 1..6 under code "h" and clamps to 0 like fnDacFilter; the value is
            // not echoed.
            if (mode == 0 || mode > 6)
            {
                mode = 0;
            }
            
            char letter = (char)mode;
            String data = letter.ToString();
            
            // Send these commands immediately
            this.queueCommand("h", data, "DARK_MODE");
        }

        private bool valueCheck(string action, int current, int max, int min, int increment)
        {
            if (action == "UP")
            {
                if (current + increment <= max)
                {
                    return true;
                }
            }
            else
            {
                if (current - increment >= min)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Inclusive range test that fnSetVolume applies with Volume.MIN and Volume.MAX.
        /// </summary>
        private bool valueCheck(int value, int max, int min)
        {
            if (value <= max && value >= min)
            {
                return true;
            }
            return false;
        }

        #region Power, Source, Volume and Mute
        /// <summary>
        /// 
        /// </summary>
        /// <param name="command"></param>
        public void fnPower(SimplSharpString command)
        {
            string cmd = command.ToString();
            // Matches exact upper-case strings. TOGGLE decides from _PowerOn, which only
            // handlePowerFB updates, so a toggle before the first power reply treats the unit as
            // off and sends on.
            switch (cmd)
            {
                case "ON":
                    {
                        this.queueCommand("\u0000", "\u0001", "POWER", 1);
                        break;
                    }
                case "OFF":
                    {
                        this.queueCommand("\u0000", "\u0000", "POWER", 1);
                        break;
                    }
                case "TOGGLE":
                    {
                        if (_PowerOn)
                        {
                            this.queueCommand("\u0000", "\u0000", "POWER", 1);
                        }
                        else
                        {
                            this.queueCommand("\u0000", "\u0001", "POWER", 1);
                        }

                        break;
                    }
                default:
                {
                    DBG.d("Unknown power command: " + cmd);
                    break;
                }
            }
        }
            
        /// <summary>
        /// 
        /// </summary>
        /// <param name="command"></param>
        public void fnSetInput(SimplSharpString command)
        {
            // Power-on is queued first when the last power feedback said off. The RC5 key then
            // selects the input, setting _targetSource arms the confirmation check in
            // handleSourceFB, and the source request produces the first reply to compare. The
            // command must be a key of both RC5_DATA and SOURCE_DATA.
            if (!this._PowerOn)
                fnPower("ON");
            fnRC5Command(command);
            _targetSource = command.ToString();
            this.queueCommand("\u001D", "\xf0", "REQUEST_CURRENT_SOURCE_ZONE1");
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="volume"></param>
        public void fnSetVolume(ushort volume)
        {   
            // Accepts 0..99. The value is sent as one char, marked pending, cached in _masterVol1
            // and echoed to the panel at once, without the "%" that _onSendVolFB later adds.
            if (this.valueCheck(volume, (int)Volume.MAX, (int)Volume.MIN))
            {
                char letter = (char)volume;
                String data = letter.ToString();

                // Send these commands immediately
                this._levelRequestPending["VOL"] = true;
                this.queueCommand("\u000D", data, "VOLUME CHANGE", 1);

                this._masterVol1 = volume;

                this.AnalogOutCallbackFn((ushort)AnalogJoin.VOLUME, volume);
                this.StrOutCallbackFn((ushort)SerialJoin.VOLUME_TXT, volume.ToString());
            }
            else
                Janus.Debug.Debug.ConsoleOut("fnSetVolume : Out of range");
        }


        public void fnVolumeInc(SimplSharpString action)
        {
            // Drops the step while an earlier set is unconfirmed, so a held ramp button moves at
            // most one step per volume reply.
            if (_levelRequestPending.ContainsKey("VOL"))
            {
                return;
            }

            // Starts from _masterVol1, which fnSetVolume and _onSendVolFB keep current. At 0 a
            // DOWN wraps the ushort to 65535, and at 99 an UP gives 100; fnSetVolume rejects both
            // as out of range. An action other than UP or DOWN resends the current volume.
            ushort vol = this._masterVol1;

            if (action.ToString() == "UP")
            {
                vol++;
            }
            else if (action.ToString() == "DOWN")
            {
                vol--;
            }

            this.fnSetVolume(vol);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="action"></param>
        public void fnMute(SimplSharpString action)
        {
            // MUTE TOGGLE becomes MUTE ON or MUTE OFF based on _muteState, which is flipped here
            // and also set by handleMuteFB. Any other action must be an RC5_DATA key. The joins
            // are set ahead of any reply, and only for the two explicit mute names.
            string cmd = action.ToString();
            switch (cmd)
            {
                case ("MUTE TOGGLE"):
                    {
                        if (!_muteState)
                        {
                            cmd = "MUTE ON";
                            _muteState = true;
                        }
                        else
                        {
                            cmd = "MUTE OFF";
                            _muteState = false;
                        }
                        break;
                    }
            }
            this.queueRC5Command(RC5_DATA[cmd], "MUTE");

            if (cmd == "MUTE ON")
            {
                this.DigitalOutCallbackFn((ushort)DigitalJoin.MUTE_IS_ON, 1);
                this.DigitalOutCallbackFn((ushort)DigitalJoin.MUTE_IS_OFF, 0);
            }
            else if (cmd == "MUTE OFF")
            {
                this.DigitalOutCallbackFn((ushort)DigitalJoin.MUTE_IS_ON, 0);
                this.DigitalOutCallbackFn((ushort)DigitalJoin.MUTE_IS_OFF, 1);
            }
        }
        #endregion


        #region Feedback


        private void handlePowerFB(string data)
        {
            // Data other than a zero or one byte leaves _PowerOn unchanged but still republishes
            // the joins.
            switch (data)
            {
                case ("\x00"):
                    {
                        this._PowerOn = false;
                        break;
                    }
                case ("\x01"):
                    {
                        this._PowerOn = true;
                        break;
                    }
            }
            // The join that goes high is sent before the other goes low, so the two are never both
            // low between the calls.
            if (!_PowerOn)
            {
                DigitalOutCallbackFn((ushort)DigitalJoin.UNIT_IS_OFF, (ushort)(!_PowerOn ? 1 : 0));
                DigitalOutCallbackFn((ushort)DigitalJoin.UNIT_IS_ON, (ushort)(_PowerOn ? 1 : 0));
            }
            else
            {
                DigitalOutCallbackFn((ushort)DigitalJoin.UNIT_IS_ON, (ushort)(_PowerOn ? 1 : 0));
                DigitalOutCallbackFn((ushort)DigitalJoin.UNIT_IS_OFF, (ushort)(!_PowerOn ? 1 : 0));
            }
        }

        private void handleSoftwareVerFB(string data)
        {
            // Reads the second and third chars as numbers; data whose second char is 2 and third
            // is 5 shows "2.5". Data shorter than three chars throws IndexOutOfRangeException.
            int major = Convert.ToByte(data[1]);
            int minor = Convert.ToByte(data[2]);
            String version = major.ToString() + "." + minor.ToString();
            StrOutCallbackFn((ushort)SerialJoin.SOFTWARE_VERSION, version);
        }

        private void handleSystemModelFB(string data)
        {
            StrOutCallbackFn((ushort)SerialJoin.SYSTEM_MODEL, data);
        }

        /// <summary>
        /// Maps bytes 1 to 6 to source names. Any other byte gives an empty name, which skips the
        /// join updates but still counts as a mismatch against a pending target.
        /// </summary>
        private void handleSourceFB(string data)
        {
            DBG.d("handleSourceFB:  data " + data);
            string inputStr = "";
            bool newValue = false;
            switch (data)
            {
                case ("\x01"):
                    {
                        inputStr = "DIG1";
                        break;
                    }
                case ("\x02"):
                    {
                        inputStr = "DIG2";
                        break;
                    }
                case ("\x03"):
                    {
                        inputStr = "DIG3";
                        break;
                    }
                case ("\x04"):
                    {
                        inputStr = "DIG4";
                        break;
                    }
                case ("\x05"):
                    {
                        inputStr = "NET";
                        break;
                    }
                case ("\x06"):
                    {
                        inputStr = "USB";
                        break;
                    }

            }
            DBG.d("Source feedback: " + inputStr);

            // While a target is set, a mismatch restarts the retry timer. A match clears the
            // target if _targetSourceCheck is already 1, and otherwise sets it to 1 and waits for
            // another match. For example, after fnSetInput("NET") a DIG1 reply starts the timer,
            // _onResendSource resends NET and resets the count, the next NET reply sets the count
            // to 1, and a further NET reply from the poll clears the target.
            if (this._targetSource != "")
            {

                if (this._targetSource != inputStr)
                {
                    this._sourceTimer.Stop();
                    this._sourceTimer.CreateTimerWithRepeat(1000, 2000);
                }
                else
                {
                    if (_targetSourceCheck == 0)
                    {
                        _targetSourceCheck = 1;
                    }
                    else
                    {
                        this._targetSource = "";
                        this._sourceTimer.Stop();
                    }
                }
            }


            if (inputStr != "")
            {
                this.StrOutCallbackFn((ushort)SerialJoin.CURRENT_SOURCE, inputStr);
                // Raises the join of the reported source and lowers the other five.
                foreach (KeyValuePair<string, DigitalJoin> entry in SOURCE_FB)
                {
                    ushort value = (ushort)(inputStr == entry.Key ? 1 : 0);
                    this.DigitalOutCallbackFn((ushort)entry.Value, value);
                }

                if (this._currentSource != inputStr)
                {
                    newValue = true;
                    this._currentSource = inputStr;
                }

                //our contact with the STID is infrequent as convenient, but we do have to check its status while on NET
                //or USB - so create a timer to do this and remove it when not needed.
                if (newValue & this.limitPoll == (int)PollMode.FULL)
                {
                    // Only a change of source in FULL mode starts or stops this poll, so repeated
                    // replies for the same source leave the timer running; in HOME or EXTENSION
                    // mode it is never started here.
                    if (_currentSource.Contains("NET") || _currentSource.Contains("USB"))
                    {
                        this._netPollTimer.CreateTimerWithRepeat(5000, 10000);
                    }
                    else
                    {
                        this._netPollTimer.Stop();
                    }
                }

            }
        }

        /// <summary>
        /// Stops the timer and resets the confirmation count. It then sends the target as a direct
        /// source command from SOURCE_DATA rather than an RC5 key, and asks for the source so
        /// handleSourceFB can check again.
        /// </summary>
        private void _onResendSource(AsyncTimer firedBy)
        {
            this._sourceTimer.Stop();
            DBG.d("resend target source: " + _targetSource);
            string src = SOURCE_DATA[_targetSource];
            this._targetSourceCheck = 0;
            this.queueCommand("\u001D", src, "RESEND_SOURCE_ZONE1", 0);
            this.queueCommand("\u001D", "\xf0", "REQUEST_CURRENT_SOURCE_ZONE1");
        }


        /// <summary>
        /// Requests the six now-playing fields with data bytes 0xF0 to 0xF5 under code "d", plus
        /// the transport state. The replies come back as 0x64 and 0x1C and are routed to
        /// handleNowPlayingFB and handleTransportStatus.
        /// </summary>
        private void _onSendNetStatus(AsyncTimer firedBy)
        {
            this.queueCommand("d", "\xf0", "NET TITLE");
            this.queueCommand("d", "\xf1", "NET ARTIST");
            this.queueCommand("d", "\xf2", "NET ALBUM");
            this.queueCommand("d", "\xf3", "NET APPLICATION");
            this.queueCommand("d", "\xf4", "NET SAMPLE RATE");
            this.queueCommand("d", "\xf5", "NET AUDIO ENCODER");
            this.queueCommand("\u001C", "\xf0", "TRANSPORT REQUEST");
        }


        /// <summary>
        /// Clears the volume guard at once so the next step may be sent, but defers the panel
        /// update. Each reply stops and recreates _volTimer, and _onSendVolFB publishes
        /// _masterVol1FB when the timer fires, so a burst of replies reaches the panel as the
        /// latest value. Empty data throws at data[0].
        /// </summary>
        private void handleVolumeFB(string data)
        {
            this._levelRequestPending.Remove("VOL");
            this._masterVol1FB = Convert.ToByte(data[0]);
            this._volTimer.Stop();
            this._volTimer.CreateTimer(2000);
        }

        /// <summary>
        /// Copies the reported level into _masterVol1, so the next fnVolumeInc step starts from the
        /// unit's value rather than the last value sent.
        /// </summary>
        private void _onSendVolFB(AsyncTimer firedBy)
        {
            this._volTimer.Stop();
            this.StrOutCallbackFn((ushort)SerialJoin.VOLUME_TXT, _masterVol1FB.ToString() + "%");

            this._masterVol1 = this._masterVol1FB;
            this.AnalogOutCallbackFn((ushort)AnalogJoin.VOLUME, this._masterVol1FB);
        }

        private void handleMuteFB(ushort zone, string data)
        {
            // Only zone 1 replies count. A zero byte is shown as muted and a one byte as unmuted,
            // and _muteState follows so that MUTE TOGGLE sends the opposite; other bytes change
            // nothing.
            if (zone == 1)
            {
                switch (data)
                {
                    case ("\x00"):
                        {
                            this.DigitalOutCallbackFn((ushort)DigitalJoin.MUTE_IS_ON, 1);
                            this.DigitalOutCallbackFn((ushort)DigitalJoin.MUTE_IS_OFF, 0);
                            _muteState = true;
                            break;
                        }
                    case ("\x01"):
                        {
                            this.DigitalOutCallbackFn((ushort)DigitalJoin.MUTE_IS_ON, 0);
                            this.DigitalOutCallbackFn((ushort)DigitalJoin.MUTE_IS_OFF, 1);
                            _muteState = false;
                            break;
                        }
                }
            }
        }


        private void handleInputDetectFB(char mode)
        {
            DBG.d("handleInputDetectFB: " + mode);
            ushort state = Convert.ToUInt16(mode);
            this.DigitalOutCallbackFn((ushort)DigitalJoin.INPUT_DETECTED_IS_SELECTED, state);
        }

        private void handleAutoShutdownFB(char mode)
        {
            DBG.d("handleAutoShutdownFB: " + mode);
            // Values above 5 are shown as 0, the same range fnAutoShutdown accepts; for example, a
            // reply of 7 reports 0.
            this._autoShutdown = Convert.ToUInt16(mode);
            if (this._autoShutdown > 5)
            {
                this._autoShutdown = 0;
            }
            this.AnalogOutCallbackFn((ushort)AnalogJoin.AUTO_SHUTDOWN, this._autoShutdown);
        }

        private short scale(ushort val)
        {
            //Values above 128 are mapped to negative values
            short sval;

            if (val <= 128)
            {
                // 0 through 128 comes back unchanged
                sval = (short)val;
            }
            else
            {
                // 129 through 255 comes back as -1 through -127
                sval = (short)(-1 * (val - 128));
            }
            return sval;
        }

        private void handleNowPlayingFB(string data, string tag)
        {
            // ignore Now Playing CL Messages
            Byte zone = data.Length > 0 ? Convert.ToByte(data[0]) : (Byte)0;
            // A leading byte from 0xF0 to 0xF5 matches a data byte sent by _onSendNetStatus. It is
            // removed, and when the reply has no tag it becomes the tag. For example, data
            // "\xf1Song" with an empty tag reaches NET_ARTIST as "Song", while a non-empty tag
            // such as "NET TITLE" decides the field itself.
            if (zone >= 0xF0 && zone <= 0xF5)
            {
                data = data.Substring(1);

                if (tag == null || tag.Length == 0)
                    tag = ((char)zone).ToString();
            }

            // Named tags and bare selector bytes map to the same six joins; anything else is only
            // logged.
            switch (tag)
            {
                case "NET TITLE":
                case "\xf0":
                    {
                        StrOutCallbackFn((ushort)SerialJoin.NET_TITLE, data);
                        break;
                    }
                case "NET ARTIST":
                case "\xf1":
                    {
                        StrOutCallbackFn((ushort)SerialJoin.NET_ARTIST, data);
                        break;
                    }
                case "NET ALBUM":
                case "\xf2":
                    {
                        StrOutCallbackFn((ushort)SerialJoin.NET_ALBUM, data);
                        break;
                    }
                case "NET APPLICATION":
                case "\xf3":
                    {
                        StrOutCallbackFn((ushort)SerialJoin.NET_APPLICATION, data);
                        break;
                    }
                case "NET SAMPLE RATE":
                case "\xf4":
                    {
                        StrOutCallbackFn((ushort)SerialJoin.NET_SAMPLE_RATE, data);
                        break;
                    }
                case "NET AUDIO ENCODER":
                case "\xf5":
                    {
                        StrOutCallbackFn((ushort)SerialJoin.NET_AUDIO_ENCODER, data);
                        break;
                    }
                default:
                    {
                        DBG.d("Unknown NP feedback: " + data);
                        break;
                    }
            }
        }

        private void handleTransportStatus(string data)
        {
            // Bytes 0 to 3 select stopped, transitioning, playing and paused. Other values leave
            // all four joins unchanged.
            switch (data)
            {
                case ("\x00"):
                    {
                        this.DigitalOutCallbackFn((ushort)DigitalJoin.STOPPED, 1);
                        this.DigitalOutCallbackFn((ushort)DigitalJoin.TRANSITIONING, 0);
                        this.DigitalOutCallbackFn((ushort)DigitalJoin.PLAYING, 0);
                        this.DigitalOutCallbackFn((ushort)DigitalJoin.PAUSED, 0);
                        break;
                    }
                case ("\x01"):
                    {
                        this.DigitalOutCallbackFn((ushort)DigitalJoin.STOPPED, 0);
                        this.DigitalOutCallbackFn((ushort)DigitalJoin.TRANSITIONING, 1);
                        this.DigitalOutCallbackFn((ushort)DigitalJoin.PLAYING, 0);
                        this.DigitalOutCallbackFn((ushort)DigitalJoin.PAUSED, 0);
                        break;
                    }
                case ("\x02"):
                    {
                        this.DigitalOutCallbackFn((ushort)DigitalJoin.STOPPED, 0);
                        this.DigitalOutCallbackFn((ushort)DigitalJoin.TRANSITIONING, 0);
                        this.DigitalOutCallbackFn((ushort)DigitalJoin.PLAYING, 1);
                        this.DigitalOutCallbackFn((ushort)DigitalJoin.PAUSED, 0);
                        break;
                    }
                case ("\x03"):
                    {
                        this.DigitalOutCallbackFn((ushort)DigitalJoin.STOPPED, 0);
                        this.DigitalOutCallbackFn((ushort)DigitalJoin.TRANSITIONING, 0);
                        this.DigitalOutCallbackFn((ushort)DigitalJoin.PLAYING, 0);
                        this.DigitalOutCallbackFn((ushort)DigitalJoin.PAUSED, 1);
                        break;
                    }
            }

        }

        /// <summary>
        /// Sends the three limits given to Create*Connection as single chars at priority 1; with
        /// the default of 99, each is sent as the char 0x63.
        /// </summary>
        private void sendStartupParameters()
        {
            //Set the volume limits
            this.queueCommand("e", ((char)_maxTurnOnVol).ToString(), "MAX_TURN_ON_VOL", 1);
            this.queueCommand("g", ((char)_maxTurnOnStreamingVol).ToString(), "MAX_TURN_ON_STREAMING_VOL", 1);
            this.queueCommand("f", ((char)_maxVol).ToString(), "MAX_VOL", 1);
        }

        /// <summary>
        /// Holds the last volume sent or taken from feedback and is the base for fnVolumeInc.
        /// </summary>
        private ushort _masterVol1 = 0;
        /// <summary>
        /// Mute state used for toggling, written by fnMute and handleMuteFB.
        /// </summary>
        private bool _muteState = false;

        #endregion

        #endregion
        #region Global Variable Declaration
        /// <summary>
        /// PollMode stored as an int and read by Poll and handleSourceFB, so a change takes effect
        /// at the next poll and the next source change.
        /// </summary>
        public int limitPoll = (int) PollMode.FULL;
        /// <summary>
        /// Either 0 or 1. It counts matching source replies while _targetSource is set.
        /// </summary>
        private int _targetSourceCheck = 0;

        /// <summary>
        /// Counts Poll calls; 0 means the next Poll sends every query.
        /// </summary>
        private int _pollState = 0;

        /// <summary>
        /// Holds the latest reported volume until _volTimer publishes it.
        /// </summary>
        private ushort _masterVol1FB = 0;

        /// <summary>
        /// Power state from the last reply, false until one arrives.
        /// </summary>
        private bool _PowerOn = false;

        /// <summary>
        /// Volume limits sent by sendStartupParameters and overwritten by each Create*Connection
        /// call.
        /// </summary>
        private int _maxTurnOnVol = 99;
        private int _maxTurnOnStreamingVol = 99;
        private int _maxVol = 99;

        /// <summary>
        /// Set only by CreateTCPConnection and released in Dispose.
        /// </summary>
        private Janus.Comms.TCPSocketClient comms = null;
        #endregion

        #region External Methods called from SIMPLSharpString methods to create the TCP connection.
        /// <summary>
        /// Used to externally create the TCP connection at runtime.
        /// </summary>
        public void CreateTCPConnection(string Ip_Address, ushort Port, int maxTurnOnVol, int maxTurnOnStreamingVol, int maxVol)
        {
            // The limits are stored before the address check, so they take effect even when the
            // call returns early.
            _maxTurnOnVol = maxTurnOnVol;
            _maxTurnOnStreamingVol = maxTurnOnStreamingVol;
            _maxVol = maxVol;


            if (!validateIPv4Address(Ip_Address))
            {
                DBG.d("CreateTCPConnection, Bad address passed as argument - " + Ip_Address);

                return;
            }
            else
            {
                DBG.i("CreateTCPConnection,  " + Ip_Address + " port = " + Port.ToString());
            }

            // An earlier handler and TCP client are closed and released before they are replaced.
            releaseComms();

            // create a normal TCP Socket connection
            comms = new TCPSocketClient();
            comms.Initialise(Ip_Address, Port, 32000); // 32KB receive buffer

            // Replaces the constructor's handler. Subscribing before OpenComms lets
            // ConnectionStateChanged receive the first state change.
            _msgHandlerNew = new NetworkStreamerMsgHandler(this);

            _msgHandlerNew.onConnectStateChanged += new MessageHandlerBase.ConnectStateChangedEventHandler(ConnectionStateChanged);
            _msgHandlerNew.Initialize(comms);
            _msgHandlerNew.OpenComms();

            // Queues a poll right away; on a first connection _pollState is still 0, so this is
            // the full query set.
            this.Poll();
        }
        #endregion

        #region SerialPort Connection

        /// <summary>
        /// Follows the same sequence as CreateTCPConnection over a J_SerialPort, with no address to
        /// check. Outgoing bytes leave through serialOut on join 1, and incoming bytes arrive
        /// through SetSerialRx.
        /// </summary>
        public void CreateSerialConnection(int maxTurnOnVol, int maxTurnOnStreamingVol,
            int maxVol)
        {
            this._maxTurnOnVol = maxTurnOnVol;
            this._maxTurnOnStreamingVol = maxTurnOnStreamingVol;
            this._maxVol = maxVol;

            _serialPort = new J_SerialPort();
            _serialPort.SerialTxDelegate = serialOut;

            DBG.d("Serial connection created");

            _msgHandlerNew = new NetworkStreamerMsgHandler(this);

            _msgHandlerNew.onConnectStateChanged += new MessageHandlerBase.ConnectStateChangedEventHandler(ConnectionStateChanged);
            _msgHandlerNew.Initialize(_serialPort);
            _msgHandlerNew.OpenComms();

            this.Poll();
        }

        #endregion

        private bool validateIPv4Address(string address)
        {
            Regex pattern = new Regex(@"^\d{1,3}(\.\d{1,3}){3}$");
            Match match = pattern.Match(address);
            return match.Success;
        }

        /// <summary>
        /// Closes the handler's comms before the handler is disposed, then releases the TCP client.
        /// </summary>
        private void releaseComms()
        {
            if (_msgHandlerNew != null)
            {
                _msgHandlerNew.CloseComms();
                _msgHandlerNew.Dispose();
            }

            if (comms != null)
            {
                comms.Dispose();
            }
        }

        #region Dispose Events & Destroy
        /// <summary>
        /// This is called by the SIMPLSharpString destructor event. When a module is destroyed a function call is made to this function.
        /// This is where you will perform any functions that need to be done at program exit.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Boolean variable disposed set to false when class is initially instructed to dispose, and then calls Dispose(disposing).
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Called anytime the class is disposed, implements the Dispose Protected method with a Virtual Disposable Method.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag makes a second call do nothing. The timers are stopped before the
            // handler and the TCP client are released.
            if (!disposed)
            {
                this._netPollTimer.Stop();
                this._sourceTimer.Stop();
                this._volTimer.Stop();

                releaseComms();

                disposed = true;
            }
        }
        #endregion

        #region SIMPL methods
        /// <summary>
        /// Connect, Disconnect and Reconnect act on the current handler; before a Create*Connection
        /// call, that is the constructor's handler, which Initialize has not given a transport.
        /// </summary>
        public void Connect()
        {
            if (_msgHandlerNew != null) _msgHandlerNew.OpenComms();
        }

        public void Disconnect()
        {
            if (_msgHandlerNew != null) _msgHandlerNew.CloseComms();
        }

        public void Reconnect()
        {
            if (_msgHandlerNew != null)
            {
                _msgHandlerNew.CloseComms();
                _msgHandlerNew.OpenComms();
            }
        }

        /// <summary>
        /// MIN and MAX bound the range fnSetVolume accepts.
        /// </summary>
        public enum Volume
        {
            MIN = 0,
            MAX = 99,
            INCREMENT = 1,
            OFFSET = 0
        }
        #endregion
    }
}
