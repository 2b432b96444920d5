/*
 * Stand-in for the driver framework's audio/video switcher device type
 * (Crestron.RAD.DeviceTypes.AudioVideoSwitcher): driver and protocol bases, the extender that
 * carries a zone's state to the host, and the data-file root object.
 */
using System;
using System.Collections.Generic;
using Crestron.RAD.Common;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.DeviceTypes.AudioVideoSwitcher.Extender;
using Crestron.RAD.DeviceTypes.AudioVideoSwitcher.RootObject;
using Newtonsoft.Json;

namespace Crestron.RAD.DeviceTypes.AudioVideoSwitcher.RootObject
{
    public class AudioVideoSwitcherRootObject : DatFileRootObject
    {
        public new AudioVideoSwitcherCrestronSerialDeviceApi CrestronSerialDeviceApi { get; set; }
    }

    public class AudioVideoSwitcherCrestronSerialDeviceApi : CrestronSerialDeviceApi
    {
        public new AudioVideoSwitcherApi Api { get; set; }
    }

    public class AudioVideoSwitcherApi : Api
    {
        public new Feedback Feedback { get; set; }
    }
}

namespace Crestron.RAD.DeviceTypes.AudioVideoSwitcher.Attribute
{
    /// <summary>User attribute ids; imported by the receiver driver, not used by it.</summary>
    public static class UserAttributeIds
    {
    }
}

namespace Crestron.RAD.DeviceTypes.AudioVideoSwitcher.ExtendedProperties
{
    /// <summary>Extended extender properties; imported by the receiver driver, not used by it.</summary>
    public static class ExtendedPropertyIds
    {
    }
}

namespace Crestron.RAD.DeviceTypes.AudioVideoSwitcher.Extender
{
    /// <summary>One input or output of a switcher; the host sees each state change.</summary>
    public class AudioVideoExtender
    {
        private bool _muted;
        private bool _powerIsOn;
        private uint _volumePercent;

        public event Action<AudioVideoExtender, string> StateChanged;

        public string ApiIdentifier { get; set; }

        public string Name { get; set; }

        public bool Muted
        {
            get { return _muted; }
            set { _muted = value; Changed("Muted"); }
        }

        public bool PowerIsOn
        {
            get { return _powerIsOn; }
            set { _powerIsOn = value; Changed("PowerIsOn"); }
        }

        public uint VolumePercent
        {
            get { return _volumePercent; }
            set { _volumePercent = value; Changed("VolumePercent"); }
        }

        private void Changed(string property)
        {
            var handler = StateChanged;
            if (handler != null)
                handler(this, property);
        }
    }
}

namespace Crestron.RAD.DeviceTypes.AudioVideoSwitcher
{
    /// <summary>Driver base: the framework sets its data and logging, then calls Initialize.</summary>
    public abstract class AAudioVideoSwitcher : IDisposable
    {
        protected AAudioVideoSwitcher()
        {
            InternalCustomLogger = Console.WriteLine;
        }

        public event Action<string> RxOut;

        public byte Id { get; set; }
        public int Port { get; set; }
        public bool EnableLogging { get; set; }
        public bool EnableRxDebug { get; set; }
        public bool EnableTxDebug { get; set; }
        public TcpTransport ConnectionTransport { get; set; }
        public AAudioVideoSwitcherProtocol AudioVideoSwitcherProtocol { get; set; }
        public AudioVideoSwitcherRootObject AudioVideoSwitcherData { get; set; }

        protected bool InternalEnableLogging
        {
            get { return EnableLogging; }
        }

        protected Action<string> InternalCustomLogger { get; set; }

        public void ConvertJsonFileToDriverData(string jsonString)
        {
            AudioVideoSwitcherData = JsonConvert.DeserializeObject<AudioVideoSwitcherRootObject>(jsonString, new Newtonsoft.Json.Converters.StringEnumConverter());
        }

        protected void SendRxOut(string message)
        {
            var handler = RxOut;
            if (handler != null)
                handler(message);
        }

        public void Dispose()
        {
            if (AudioVideoSwitcherProtocol != null)
                AudioVideoSwitcherProtocol.Dispose();
        }
    }

    /// <summary>Protocol base: holds the extenders built from the data file and the link state.</summary>
    public abstract class AAudioVideoSwitcherProtocol : IDisposable
    {
        private readonly List<AudioVideoExtender> _extenders = new List<AudioVideoExtender>();

        /// <summary>
        /// This constructor keeps neither the transport nor the id. The framework's protocol base
        /// holds both for the protocol's later sends.
        /// </summary>
        protected AAudioVideoSwitcherProtocol(TcpTransport transport, byte id)
        {
        }

        public event Action<string> RxOut;

        public event Action<bool> ConnectedChanged;

        public bool EnableLogging { get; set; }
        public Action<string> CustomLogger { get; set; }
        public bool IsConnected { get; private set; }

        public virtual void Initialize(object driverData)
        {
            var root = driverData as AudioVideoSwitcherRootObject;
            if (root == null || root.audioVideoSwitcher == null)
                return;
            foreach (var list in new[] { root.audioVideoSwitcher.inputs, root.audioVideoSwitcher.outputs })
                if (list != null)
                    foreach (var item in list)
                        _extenders.Add(new AudioVideoExtender { ApiIdentifier = item.id, Name = item.friendlyName });
        }

        public AudioVideoExtender GetExtenderByApiIdentifier(string apiIdentifier)
        {
            return _extenders.Find(extender => extender.ApiIdentifier == apiIdentifier);
        }

        protected void ConnectionChanged(bool connected)
        {
            IsConnected = connected;
            Log("Connection changed: " + connected);
            var handler = ConnectedChanged;
            if (handler != null)
                handler(connected);
        }

        protected void Log(string message)
        {
            if (EnableLogging)
                (CustomLogger ?? Console.WriteLine)(message);
        }

        public virtual void RouteAudioInput(string inputId, string outputId) { }
        public virtual void ExtenderSetVolume(AudioVideoExtender extender, uint volume) { }
        public virtual void ExtenderMute(AudioVideoExtender extender) { }
        public virtual void ExtenderMuteOn(AudioVideoExtender extender) { }
        public virtual void ExtenderMuteOff(AudioVideoExtender extender) { }
        public virtual void ExtenderPowerOn(AudioVideoExtender extender) { }
        public virtual void ExtenderPowerOff(AudioVideoExtender extender) { }
        public virtual void ExtenderPressVolumeUp(AudioVideoExtender extender) { }
        public virtual void ExtenderPressVolumeDown(AudioVideoExtender extender) { }
        public virtual void SetUserAttribute(string attributeId, string attributeValue) { }
        public virtual void SetUserAttribute(string attributeId, bool attributeValue) { }

        public virtual void Dispose()
        {
        }
    }
}
