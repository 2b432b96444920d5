/*
 * Stand-in for the driver framework's Crestron.RAD.Common namespaces: enums, events, logger,
 * interfaces, the data-file root objects and the JSON contract resolver, with only the members
 * this project's drivers implement or call.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Crestron.RAD.Common.Enums
{
    public enum CommonCommandGroupType { Other }

    public enum StandardCommandsEnum { NotAStandardCommand }

    public enum AudioVideoExtenderType { Unknown, HdmiInput, AudioInput, DmInput, HdmiOutput, AudioOutput, DmOutput }

    public enum DcFaultState { None }

    public enum TemperatureUnit { Celsius }

    public enum CommandAction { Press, Release, Hold }
}

namespace Crestron.RAD.Common.Attributes.Programming
{
    /// <summary>Marks a programmable member; imported by the driver files, not applied.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public class ProgrammableOperationAttribute : Attribute
    {
    }
}

namespace Crestron.RAD.Common.Events
{
    public class ValueEventArgs<T> : EventArgs
    {
        public ValueEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }

    public class ListChangedEventArgs<T> : EventArgs
    {
    }

    public class AuthenticationEventArgs : EventArgs
    {
    }
}

namespace Crestron.RAD.Common.Logging
{
    public class Logger
    {
        public bool LoggingEnabled { get; set; }

        public void Error(string message)
        {
            Console.WriteLine("ERROR: " + message);
        }

        public void Debug(string message)
        {
            if (LoggingEnabled)
                Console.WriteLine(message);
        }
    }
}

namespace Crestron.RAD.Common.Interfaces
{
    public interface ITcp
    {
        int Port { get; }
    }

    public interface IAudioVideoExtender
    {
        string Id { get; }
        string Name { get; }
    }

    public interface IAudioVideoSwitcher
    {
        ICollection<IAudioVideoExtender> GetRoutableInputs();
        ICollection<IAudioVideoExtender> GetRoutableOutputs();
        void RouteAudioInput(string inputId, string outputId);
        void RouteVideoInput(string inputId, string outputId);
    }

    public interface IVolume
    {
        void SetVolume(uint volume);
    }

    public interface ICustomCommand
    {
        void SendCustomCommand(string customCommandString);
    }

    public interface IBasicLogger
    {
        bool EnableTxDebug { get; set; }
        bool EnableRxDebug { get; set; }
    }

    public interface IAudioVideoSwitchingCapabilities { }
    public interface IHardwareDiagnostics { }
    public interface IPower { }
    public interface IPower2 { }
    public interface IBasicInformation { }
    public interface IBasicInformation2 { }
    public interface ICustomCommandCollection { }
    public interface ICustomCommandCollection2 { }
    public interface IConnection { }
    public interface IConnection2 { }
    public interface IConnection3 { }
    public interface IAuthentication { }
    public interface IAuthentication2 { }
    public interface IAuthentication3 { }
    public interface IVolume2 { }
    public interface IAudio { }
    public interface IAudio2 { }
    public interface IAudio3 { }
    public interface ISpeakerProtect { }
    public interface IPort { }

    public class AudioInputDetail { }
    public class AudioOutputDetail { }
    public class VideoInputDetail { }
    public class VideoOutputDetail { }
}

namespace Crestron.RAD.Common
{
    public class BaseRootObject
    {
        public CrestronSerialDeviceApi CrestronSerialDeviceApi { get; set; }
    }

    public class CrestronSerialDeviceApi
    {
        public Api Api { get; set; }
    }

    public class Api
    {
        public Feedback Feedback { get; set; }
        public PowerWaitPeriod PowerWaitPeriod { get; set; }
    }

    public class Feedback
    {
    }

    public class PowerWaitPeriod
    {
        public uint WarmUpTime { get; set; }
        public uint CoolDownTime { get; set; }
    }
}

namespace Crestron.RAD.Common.ContractResolvers
{
    /// <summary>Skips each named property on the type that declares it.</summary>
    public class IgnoreTypeContractResolver : DefaultContractResolver
    {
        private readonly List<KeyValuePair<string, Type>> _ignored = new List<KeyValuePair<string, Type>>();

        public void IgnoreType(string propertyName, Type declaringType)
        {
            _ignored.Add(new KeyValuePair<string, Type>(propertyName, declaringType));
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            if (_ignored.Exists(entry => entry.Key == member.Name && entry.Value == member.DeclaringType))
                property.Ignored = true;
            return property;
        }
    }
}
