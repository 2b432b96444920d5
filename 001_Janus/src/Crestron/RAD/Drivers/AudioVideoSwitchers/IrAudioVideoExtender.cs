/*
 * Presents an infrared-controlled extender to the driver framework as a device that implements the
 * switching, power, volume, tone and speaker-protect interfaces but supports none of them.
 * Identity and port-detail values sit in fields that only assembly-internal setters fill. Every
 * Supports flag reads false, and every state getter returns false, zero, null or the enum's zero
 * value. Each action method, the two public timing setters and Dispose take the same path: if a
 * logger was supplied and its logging is enabled, they pass their own name to
 * LogUnsupportedFeature, which writes one error line, and then they return without changing any
 * state. Event subscriptions are kept in private delegate fields, and the add and remove accessors
 * lock the instance.
 */
using System;
using System.Collections.Generic;
using Crestron.RAD.Common;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Logging;
using Crestron.RAD.Common.Events;
using System.Runtime.CompilerServices;

namespace Crestron.RAD.Drivers.AudioVideoSwitchers
{
    /// <summary>
    /// Each interface listed here is satisfied with constant answers or logging-only methods, so
    /// code holding this object through any of these interfaces gets a consistent "nothing
    /// supported" picture.
    /// </summary>
    internal class IrAudioVideoExtender : IAudioVideoExtender, Crestron.RAD.Common.Interfaces.IAudioVideoSwitchingCapabilities, Crestron.RAD.Common.Interfaces.IPower, Crestron.RAD.Common.Interfaces.IPower2, Crestron.RAD.Common.Interfaces.IVolume, Crestron.RAD.Common.Interfaces.IVolume2, Crestron.RAD.Common.Interfaces.IAudio, Crestron.RAD.Common.Interfaces.IAudio2, Crestron.RAD.Common.Interfaces.IAudio3, Crestron.RAD.Common.Interfaces.ISpeakerProtect, Crestron.DeviceDrivers.API.IDeviceCapability, IDisposable
    {
        internal string _numberAsString;
        internal string NumberAsString { get { return _numberAsString; } set { _numberAsString = value; } }
        /// <summary>
        /// May be null. Every caller of LogUnsupportedFeature checks it first, because that method
        /// dereferences it without a check.
        /// </summary>
        private Logger _logger;
        /// <summary>
        /// Backing delegates for the public events. Each one is null until a handler is added, and
        /// it goes back to null when the last handler is removed.
        /// </summary>
        private EventHandler<ValueEventArgs<bool>> _audioIsClippingChanged;
        private EventHandler<ValueEventArgs<string>> _audioSourceExtenderIdChanged;
        private EventHandler<ValueEventArgs<DcFaultState>> _dcFaultStateChanged;
        private EventHandler<ValueEventArgs<string>> _videoSourceExtenderIdChanged;
        private EventHandler<ListChangedEventArgs<IAudioVideoExtender>> _routableInputsChanged;
        private EventHandler<ListChangedEventArgs<IAudioVideoExtender>> _routableOutputsChanged;
        private EventHandler<ValueEventArgs<bool>> _coolingDownChanged;
        private EventHandler<ValueEventArgs<bool>> _powerIsOnChanged;
        private EventHandler<ValueEventArgs<bool>> _warmingUpChanged;
        private EventHandler<ValueEventArgs<bool>> _mutedChanged;
        private EventHandler<ValueEventArgs<string>> _volumeDbChanged;
        private EventHandler<ValueEventArgs<uint>> _volumePercentChanged;
        private EventHandler<ValueEventArgs<bool>> _bassDbChanged;
        private EventHandler<ValueEventArgs<int>> _bassPercentChanged;
        private EventHandler<ValueEventArgs<bool>> _loudnessStateChanged;
        private EventHandler<ValueEventArgs<bool>> _toneControlStateChanged;
        private EventHandler<ValueEventArgs<string>> _trebleDbChanged;
        private EventHandler<ValueEventArgs<int>> _treblePercentChanged;
        private EventHandler<ValueEventArgs<bool>> _isSpeakerProtectOnChanged;
        /// <summary>
        /// Along with the identity fields below, these stay null until assembly-internal setters
        /// assign them. _type starts at its enum's zero value.
        /// </summary>
        private ICollection<AudioInputDetail> _audioInputDetails;
        private ICollection<AudioOutputDetail> _audioOutputDetails;
        private string _id;
        private string _manufacturer;
        private string _model;
        private string _name;
        private AudioVideoExtenderType _type;
        private ICollection<VideoInputDetail> _videoInputDetails;
        private ICollection<VideoOutputDetail> _videoOutputDetails;

        /// <summary>
        /// A null logger is accepted. The guarded calls then skip logging instead of throwing.
        /// </summary>
        public IrAudioVideoExtender(Logger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Writes one error entry. For example, "PowerOn" becomes "IrAudioVideoExtender - Feature
        /// not supported: PowerOn". It dereferences _logger directly, so it must only run after the
        /// null and LoggingEnabled check that every caller in this class performs.
        /// </summary>
        private void LogUnsupportedFeature(string featureName)
        {
            _logger.Error($"IrAudioVideoExtender - Feature not supported: {featureName}");
        }

        #region IAudioVideoExtender Members

        /// <summary>
        /// Returns the same collection object that was last assigned internally, or null if none
        /// was. Callers that change it change the stored instance.
        /// </summary>
        public ICollection<AudioInputDetail> AudioInputDetails
        {
            get
            {
                return _audioInputDetails;
            }
            internal set
            {
                _audioInputDetails = value;
            }
        }

        /// <summary>
        /// Constant false, matching SupportsAudioIsClippingFeedback, so it carries no information
        /// about the device's audio.
        /// </summary>
        public bool AudioIsClipping
        {
            get
            {
                return false;
            }
        }

        public event EventHandler<ValueEventArgs<bool>> AudioIsClippingChanged
        {
            // Synchronized locks the instance during add and remove, so subscribers on different
            // threads cannot lose each other's changes to the delegate field.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                _audioIsClippingChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                _audioIsClippingChanged -= value;
            }
        }

        /// <summary>
        /// Same contract as AudioInputDetails: it returns the stored reference, which is null until
        /// internal code assigns a collection.
        /// </summary>
        public ICollection<AudioOutputDetail> AudioOutputDetails
        {
            get
            {
                return _audioOutputDetails;
            }
            internal set
            {
                _audioOutputDetails = value;
            }
        }

        /// <summary>
        /// Returns null rather than an empty string, so callers that compare source ids must handle
        /// null.
        /// </summary>
        public string AudioSourceExtenderId
        {
            get
            {
                return null;
            }
        }

        public event EventHandler<ValueEventArgs<string>> AudioSourceExtenderIdChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                _audioSourceExtenderIdChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                _audioSourceExtenderIdChanged -= value;
            }
        }

        /// <summary>
        /// Returns the enum's zero value. SupportsDcFaultStateFeedback is false, so this value does
        /// not reflect the device.
        /// </summary>
        public DcFaultState DcFaultState
        {
            get
            {
                return default(DcFaultState);
            }
        }

        public event EventHandler<ValueEventArgs<DcFaultState>> DcFaultStateChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                _dcFaultStateChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                _dcFaultStateChanged -= value;
            }
        }

        /// <summary>
        /// Id, Manufacturer, Model and Name only echo what assembly-internal code assigned. Nothing
        /// here validates, trims or derives them, and a null assignment is kept as null.
        /// </summary>
        public string Id
        {
            get
            {
                return _id;
            }
            internal set
            {
                _id = value;
            }
        }

        public string Manufacturer
        {
            get
            {
                return _manufacturer;
            }
            internal set
            {
                _manufacturer = value;
            }
        }

        public string Model
        {
            get
            {
                return _model;
            }
            internal set
            {
                _model = value;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            internal set
            {
                _name = value;
            }
        }

        /// <summary>
        /// Returns null, not an empty collection, so enumerating it without a null check throws
        /// NullReferenceException.
        /// </summary>
        public ICollection<Crestron.RAD.Common.Interfaces.IPort> Ports
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// These capability flags are constant false. Callers that consult them before invoking
        /// actions will skip every feature of this device.
        /// </summary>
        public bool SupportsAudioIsClippingFeedback
        {
            get
            {
                return false;
            }
        }

        public bool SupportsDcFaultStateFeedback
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Holds the enum's zero value until assembly-internal code sets a type.
        /// </summary>
        public AudioVideoExtenderType Type
        {
            get
            {
                return _type;
            }
            internal set
            {
                _type = value;
            }
        }

        public ICollection<VideoInputDetail> VideoInputDetails
        {
            get
            {
                return _videoInputDetails;
            }
            internal set
            {
                _videoInputDetails = value;
            }
        }

        public ICollection<VideoOutputDetail> VideoOutputDetails
        {
            get
            {
                return _videoOutputDetails;
            }
            internal set
            {
                _videoOutputDetails = value;
            }
        }

        /// <summary>
        /// Like AudioSourceExtenderId, this stays null no matter what RouteVideoInput is asked to
        /// do.
        /// </summary>
        public string VideoSourceExtenderId
        {
            get
            {
                return null;
            }
        }

        public event EventHandler<ValueEventArgs<string>> VideoSourceExtenderIdChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                _videoSourceExtenderIdChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                _videoSourceExtenderIdChanged -= value;
            }
        }

        #endregion

        #region IAudioVideoSwitchingCapabilities Members

        /// <summary>
        /// Reported as false. Nothing in this class inspects or detects a configuration.
        /// </summary>
        public bool AutoDetectConfiguration
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Both compatibility lists return null, so this device offers no extender objects to pass
        /// to SetInputExtender or SetOutputExtender.
        /// </summary>
        public ICollection<IAudioVideoExtender> CompatibleInputs
        {
            get
            {
                return null;
            }
        }

        public ICollection<IAudioVideoExtender> CompatibleOutputs
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Logs its name when enabled and returns null either way. Whether logging happens does not
        /// change the result.
        /// </summary>
        public ICollection<IAudioVideoExtender> GetRoutableInputs()
        {
            if (_logger != null && _logger.LoggingEnabled) LogUnsupportedFeature("GetRoutableInputs");
            return null;
        }

        /// <summary>
        /// Returns null even when logging is off, so callers must null-check before enumerating.
        /// </summary>
        public ICollection<IAudioVideoExtender> GetRoutableOutputs()
        {
            if (_logger != null && _logger.LoggingEnabled) LogUnsupportedFeature("GetRoutableOutputs");
            return null;
        }

        /// <summary>
        /// Accepts and stores subscribers under the instance lock, the same way as every other
        /// event here.
        /// </summary>
        public event EventHandler<ListChangedEventArgs<IAudioVideoExtender>> RoutableInputsChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                _routableInputsChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                _routableInputsChanged -= value;
            }
        }

        public event EventHandler<ListChangedEventArgs<IAudioVideoExtender>> RoutableOutputsChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                _routableOutputsChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                _routableOutputsChanged -= value;
            }
        }

        /// <summary>
        /// Both ids are ignored, and null or unknown ids are not rejected. No route is recorded, so
        /// AudioSourceExtenderId stays null afterwards.
        /// </summary>
        public void RouteAudioInput(string inputId, string outputId)
        {
            if (_logger != null && _logger.LoggingEnabled) LogUnsupportedFeature("RouteAudioInput");
        }

        /// <summary>
        /// The inputId and outputId values are discarded without validation. VideoSourceExtenderId
        /// keeps returning null after the call.
        /// </summary>
        public void RouteVideoInput(string inputId, string outputId)
        {
            if (_logger != null && _logger.LoggingEnabled) LogUnsupportedFeature("RouteVideoInput");
        }

        /// <summary>
        /// The index is not bounds-checked and the extender is not stored. Any uint, including 0 or
        /// uint.MaxValue, just produces the log entry.
        /// </summary>
        public void SetInputExtender(uint index, IAudioVideoExtender compatibleExtender)
        {
            if (_logger != null && _logger.LoggingEnabled) LogUnsupportedFeature("SetInputExtender");
        }

        /// <summary>
        /// Same behaviour as SetInputExtender: both arguments are ignored, so a null extender is
        /// not an error.
        /// </summary>
        public void SetOutputExtender(uint index, IAudioVideoExtender compatibleExtender)
        {
            if (_logger != null && _logger.LoggingEnabled) LogUnsupportedFeature("SetOutputExtender");
        }

        #endregion

        #region IPower Members

        /// <summary>
        /// Reported as false, and both routing methods above only log.
        /// </summary>
        public bool SupportsAudioBreakaway
        {
            get { return false; }
        }

        /// <summary>
        /// The setter discards the value and logs "set_CoolDownTime". The getter stays 0, so
        /// setting 5 and then reading gives 0.
        /// </summary>
        public uint CoolDownTime
        {
            get
            {
                return 0;
            }
            set
            {
                if (_logger != null && _logger.LoggingEnabled) LogUnsupportedFeature("set_CoolDownTime");
            }
        }

        public bool CoolingDown
        {
            get { return false; }
        }

        /// <summary>
        /// Stays false even after PowerOn or PowerToggle, because the power actions change no
        /// state.
        /// </summary>
        public bool PowerIsOn
        {
            get { return false; }
        }

        /// <summary>
        /// Calls can come in any order and any number of times. Each call adds at most one log
        /// entry and changes nothing.
        /// </summary>
        public void PowerOff()
        {
            if (_logger != null && _logger.LoggingEnabled) LogUnsupportedFeature("PowerOff");
        }

        public void PowerOn()
        {
            if (_logger != null && _logger.LoggingEnabled) LogUnsupportedFeature("PowerOn");
        }

        /// <summary>
        /// Does not read PowerIsOn to decide a direction. It only logs when enabled.
        /// </summary>
        public void PowerToggle()
        {
            if (_logger != null && _logger.LoggingEnabled) LogUnsupportedFeature("PowerToggle");
        }

        public bool SupportsCoolDownTime
        {
            get { return false; }
        }

        public bool SupportsDiscretePower
        {
            get { return false; }
        }

        /// <summary>
        /// False here, and also for SupportsTogglePower and SupportsDiscretePower, so no power
        /// command path is advertised.
        /// </summary>
        public bool SupportsPowerFeedback
        {
            get { return false; }
        }

        public bool SupportsTogglePower
        {
            get { return false; }
        }

        public bool SupportsWarmUpTime
        {
            get { return false; }
        }

        /// <summary>
        /// Mirrors CoolDownTime: the assigned value is dropped, "set_WarmUpTime" is logged when
        /// enabled, and reads return 0.
        /// </summary>
        public uint WarmUpTime
        {
            get
            {
                return 0;
            }
            set
            {
                if (_logger != null && _logger.LoggingEnabled) LogUnsupportedFeature("set_WarmUpTime");
            }
        }

        /// <summary>
        /// Constant false, so WarmingUp and CoolingDown are never both true, and PowerIsOn never
        /// shows a transition.
        /// </summary>
        public bool WarmingUp
        {
            get { return false; }
        }

        /// <summary>
        /// Subscription is stored under the instance lock. Adding the same handler twice stores it
        /// twice, and one remove takes out one copy.
        /// </summary>
        public event EventHandler<ValueEventArgs<bool>> CoolingDownChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _coolingDownChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _coolingDownChanged -= value;
            }
        }

        public event EventHandler<ValueEventArgs<bool>> PowerIsOnChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _powerIsOnChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _powerIsOnChanged -= value;
            }
        }

        public event EventHandler<ValueEventArgs<bool>> WarmingUpChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _warmingUpChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _warmingUpChanged -= value;
            }
        }

        #endregion

        #region IVolume Members

        /// <summary>
        /// Mute, MuteOn and MuteOff all only log, and Muted keeps returning false after any of
        /// them.
        /// </summary>
        public void Mute()
        {
            if (_logger != null && _logger.LoggingEnabled) LogUnsupportedFeature("Mute");
        }

        public void MuteOff()
        {
            if (_logger != null && _logger.LoggingEnabled) LogUnsupportedFeature("MuteOff");
        }

        public void MuteOn()
        {
            if (_logger != null && _logger.LoggingEnabled) LogUnsupportedFeature("MuteOn");
        }

        public bool Muted
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The volume argument is ignored with no range check. SetVolume(100) or SetVolume(0) both
        /// leave VolumePercent at 0.
        /// </summary>
        public void SetVolume(uint volume)
        {
            if (_logger != null && _logger.LoggingEnabled) LogUnsupportedFeature("SetVolume");
        }

        /// <summary>
        /// With SupportsChangeVolume and SupportsSetVolume both false, VolumeUp, VolumeDown and
        /// SetVolume are advertised as unavailable even though they can be called.
        /// </summary>
        public bool SupportsChangeVolume
        {
            get { return false; }
        }

        public bool SupportsDiscreteMute
        {
            get { return false; }
        }

        public bool SupportsMute
        {
            get { return false; }
        }

        public bool SupportsMuteFeedback
        {
            get { return false; }
        }

        public bool SupportsSetVolume
        {
            get { return false; }
        }

        public bool SupportsVolumeDbFeedback
        {
            get { return false; }
        }

        public bool SupportsVolumePercentFeedback
        {
            get { return false; }
        }

        /// <summary>
        /// Returns null, not a formatted decibel string.
        /// </summary>
        public string VolumeDb
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// The action argument is ignored. Whatever CommandAction is passed, each call produces at
        /// most one log entry and no state change.
        /// </summary>
        public void VolumeDown(CommandAction action)
        {
            if (_logger != null && _logger.LoggingEnabled) LogUnsupportedFeature("VolumeDown");
        }

        /// <summary>
        /// Constant 0 regardless of any SetVolume or VolumeUp call.
        /// </summary>
        public uint VolumePercent
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Like VolumeDown, it ignores the action value and logs "VolumeUp" only when a logger is
        /// present and enabled.
        /// </summary>
        public void VolumeUp(CommandAction action)
        {
            if (_logger != null && _logger.LoggingEnabled) LogUnsupportedFeature("VolumeUp");
        }

        /// <summary>
        /// Handlers can be added and removed freely, and each change is made under the instance
        /// lock.
        /// </summary>
        public event EventHandler<ValueEventArgs<bool>> MutedChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _mutedChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _mutedChanged -= value;
            }
        }

        public event EventHandler<ValueEventArgs<string>> VolumeDbChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _volumeDbChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _volumeDbChanged -= value;
            }
        }

        public event EventHandler<ValueEventArgs<uint>> VolumePercentChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _volumePercentChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _volumePercentChanged -= value;
            }
        }

        #endregion

        #region IVolume2 Members

        /// <summary>
        /// BassDb and TrebleDb both return null rather than a decibel string.
        /// </summary>
        public string BassDb
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// The action is ignored, and BassPercent stays 0 afterwards.
        /// </summary>
        public void BassDown(CommandAction action)
        {
            if (_logger != null && _logger.LoggingEnabled) LogUnsupportedFeature("BassDown");
        }

        /// <summary>
        /// Constant 0, whatever SetBass, BassUp or ResetBassToDefaultValue were asked to do.
        /// </summary>
        public int BassPercent
        {
            get
            {
                return 0;
            }
        }

        public void BassUp(CommandAction action)
        {
            if (_logger != null && _logger.LoggingEnabled) LogUnsupportedFeature("BassUp");
        }

        /// <summary>
        /// LoudnessOff, LoudnessOn and ToggleLoudness only log, and LoudnessState stays false.
        /// </summary>
        public void LoudnessOff()
        {
            if (_logger != null && _logger.LoggingEnabled) LogUnsupportedFeature("LoudnessOff");
        }

        public void LoudnessOn()
        {
            if (_logger != null && _logger.LoggingEnabled) LogUnsupportedFeature("LoudnessOn");
        }

        public bool LoudnessState
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The value is ignored with no range check, so negative and positive inputs alike leave
        /// BassPercent at 0.
        /// </summary>
        public void SetBass(int value)
        {
            if (_logger != null && _logger.LoggingEnabled) LogUnsupportedFeature("SetBass");
        }

        /// <summary>
        /// The value argument is dropped. TreblePrecent keeps reading 0.
        /// </summary>
        public void SetTreble(int value)
        {
            if (_logger != null && _logger.LoggingEnabled) LogUnsupportedFeature("SetTreble");
        }

        /// <summary>
        /// Every tone and loudness capability flag in this region is constant false.
        /// </summary>
        public bool SupportsBassDbFeedback
        {
            get { return false; }
        }

        public bool SupportsBassFeedback
        {
            get { return false; }
        }

        public bool SupportsChangeBass
        {
            get { return false; }
        }

        public bool SupportsChangeTreble
        {
            get { return false; }
        }

        public bool SupportsDiscreteLoudness
        {
            get { return false; }
        }

        public bool SupportsDiscreteToneControl
        {
            get { return false; }
        }

        public bool SupportsLoudnessFeedback
        {
            get { return false; }
        }

        public bool SupportsLoudnessToggle
        {
            get { return false; }
        }

        public bool SupportsSetBass
        {
            get { return false; }
        }

        public bool SupportsSetTreble
        {
            get { return false; }
        }

        public bool SupportsToneControlFeedback
        {
            get { return false; }
        }

        public bool SupportsToneControlToggle
        {
            get { return false; }
        }

        public bool SupportsTrebleDbFeedback
        {
            get { return false; }
        }

        public bool SupportsTrebleFeedback
        {
            get { return false; }
        }

        /// <summary>
        /// Does not consult LoudnessState to flip it. It only logs its name.
        /// </summary>
        public void ToggleLoudness()
        {
            if (_logger != null && _logger.LoggingEnabled) LogUnsupportedFeature("ToggleLoudness");
        }

        public void ToneControlOff()
        {
            if (_logger != null && _logger.LoggingEnabled) LogUnsupportedFeature("ToneControlOff");
        }

        public void ToneControlOn()
        {
            if (_logger != null && _logger.LoggingEnabled) LogUnsupportedFeature("ToneControlOn");
        }

        /// <summary>
        /// Constant false. The ToneControl methods never change it.
        /// </summary>
        public bool ToneControlState
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Logs "ToneControlToggle" when enabled, and ToneControlState is still false afterwards.
        /// </summary>
        public void ToneControlToggle()
        {
            if (_logger != null && _logger.LoggingEnabled) LogUnsupportedFeature("ToneControlToggle");
        }

        public string TrebleDb
        {
            get
            {
                return null;
            }
        }

        public void TrebleDown(CommandAction action)
        {
            if (_logger != null && _logger.LoggingEnabled) LogUnsupportedFeature("TrebleDown");
        }

        /// <summary>
        /// Returns 0 regardless of any SetTreble or TrebleUp call.
        /// </summary>
        public int TreblePrecent
        {
            get
            {
                return 0;
            }
        }

        public void TrebleUp(CommandAction action)
        {
            if (_logger != null && _logger.LoggingEnabled) LogUnsupportedFeature("TrebleUp");
        }

        /// <summary>
        /// No default value is stored or applied. The call only logs, and BassPercent remains 0.
        /// </summary>
        public void ResetBassToDefaultValue()
        {
            if (_logger != null && _logger.LoggingEnabled) LogUnsupportedFeature("ResetBassToDefaultValue");
        }

        /// <summary>
        /// Same as the bass reset: it logs its name when enabled and leaves every treble value
        /// unchanged.
        /// </summary>
        public void ResetTrebleToDefaultValue()
        {
            if (_logger != null && _logger.LoggingEnabled) LogUnsupportedFeature("ResetTrebleToDefaultValue");
        }

        /// <summary>
        /// Tone-related events keep subscribers like every other event here, and the accessors lock
        /// the instance.
        /// </summary>
        public event EventHandler<ValueEventArgs<bool>> BassDbChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _bassDbChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _bassDbChanged -= value;
            }
        }

        public event EventHandler<ValueEventArgs<int>> BassPercentChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _bassPercentChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _bassPercentChanged -= value;
            }
        }

        public event EventHandler<ValueEventArgs<bool>> LoudnessStateChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _loudnessStateChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _loudnessStateChanged -= value;
            }
        }

        public event EventHandler<ValueEventArgs<bool>> ToneControlStateChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _toneControlStateChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _toneControlStateChanged -= value;
            }
        }

        public event EventHandler<ValueEventArgs<string>> TrebleDbChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _trebleDbChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _trebleDbChanged -= value;
            }
        }

        public event EventHandler<ValueEventArgs<int>> TreblePercentChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _treblePercentChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _treblePercentChanged -= value;
            }
        }

        #endregion

        #region ISpeakerProtect Member

        /// <summary>
        /// Constant false. The SpeakerProtect methods below do not change it.
        /// </summary>
        public bool IsSpeakerProtectOn
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Stored under the instance lock. Removing a handler that was never added leaves the field
        /// unchanged.
        /// </summary>
        public event EventHandler<ValueEventArgs<bool>> IsSpeakerProtectOnChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _isSpeakerProtectOnChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _isSpeakerProtectOnChanged -= value;
            }
        }

        /// <summary>
        /// SpeakerProtectOff, SpeakerProtectOn and SpeakerProtectToggle each only log when a logger
        /// is present and enabled.
        /// </summary>
        public void SpeakerProtectOff()
        {
            if (_logger != null && _logger.LoggingEnabled) LogUnsupportedFeature("SpeakerProtectOff");
        }

        public void SpeakerProtectOn()
        {
            if (_logger != null && _logger.LoggingEnabled) LogUnsupportedFeature("SpeakerProtectOn");
        }

        public void SpeakerProtectToggle()
        {
            if (_logger != null && _logger.LoggingEnabled) LogUnsupportedFeature("SpeakerProtectToggle");
        }

        /// <summary>
        /// All three speaker-protect capability flags are constant false.
        /// </summary>
        public bool SupportsDiscreteSpeakerProtect
        {
            get { return false; }
        }

        public bool SupportsSpeakerProtectFeedback
        {
            get { return false; }
        }

        public bool SupportsSpeakerProtectToggle
        {
            get { return false; }
        }

        #endregion

        /// <summary>
        /// Releases nothing and clears no subscriptions. Like the action methods, it only logs
        /// "Dispose" when enabled, so repeated calls just add more log entries.
        /// </summary>
        public void Dispose()
        {
            if (_logger != null && _logger.LoggingEnabled) LogUnsupportedFeature("Dispose");
        }
    }
}
