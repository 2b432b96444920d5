/*
 * Stand-in for the driver framework's IR driver base (Crestron.RAD.Common.BasicDriver) and its
 * data-file objects. The IR port is a device: here it only prints each code it would emit.
 */
using System;
using System.Collections.Generic;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Logging;
using Crestron.SimplSharp.Reflection;
using Newtonsoft.Json;

namespace Crestron.RAD.Common.BasicDriver
{
    public class IrCommand
    {
        public IrCommand(string name, StandardCommandsEnum standardCommand, CommonCommandGroupType group)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class ValidatedRxData
    {
        /// <summary>
        /// Both arguments are dropped here, so this stub exposes neither value. The framework's
        /// class keeps them as its Ready and Data properties.
        /// </summary>
        public ValidatedRxData(bool ready, string data)
        {
        }
    }

    public class DatFileRootObject : BaseRootObject
    {
        public PowerWaitPeriod power { get; set; }
        public DatFileAudioVideoSwitcher audioVideoSwitcher { get; set; }
    }

    public class DatFileAudioVideoSwitcher
    {
        public int msBetweenRouteCommands { get; set; }
        public List<DatFileAudioVideoExtender> inputs { get; set; }
        public List<DatFileAudioVideoExtender> outputs { get; set; }
    }

    public class DatFileAudioVideoExtender
    {
        public string id { get; set; }
        public AudioVideoExtenderType type { get; set; }
        public string friendlyName { get; set; }
        public string manufacturer { get; set; }
        public string model { get; set; }
        public DatFileConnections connections { get; set; }
    }

    public class DatFileConnections
    {
        public DatFileInputs inputs { get; set; }
        public DatFileOutputs outputs { get; set; }
    }

    public class DatFileInputs
    {
        public List<AudioInputDetail> audio { get; set; }
        public List<VideoInputDetail> video { get; set; }
    }

    public class DatFileOutputs
    {
        public List<AudioOutputDetail> audio { get; set; }
        public List<VideoOutputDetail> video { get; set; }
    }

    /// <summary>
    /// Base of IR drivers: holds the data file, the power times and the logger, and sends IR
    /// commands by name to the IR port.
    /// </summary>
    public abstract class ABasicIrDriver : IDisposable
    {
        private uint _warmUpTime;
        private uint _coolDownTime;

        protected ABasicIrDriver()
        {
            Logger = new Logger();
            IrPort = code => Console.WriteLine("IR port emits " + code);
        }

        public event Action IrDriverHasLoaded;

        /// <summary>The IR output the codes go to; a plain stand-in that prints them.</summary>
        public Action<string> IrPort { get; set; }

        public Logger Logger { get; private set; }

        public bool DatFileIsAvailable { get; private set; }

        public bool EnableLogging
        {
            get { return Logger.LoggingEnabled; }
            set { Logger.LoggingEnabled = value; }
        }

        public bool EnableTxDebug { get; set; }

        public bool EnableRxDebug { get; set; }

        public uint WarmUpTime
        {
            get { return _warmUpTime; }
            set { _warmUpTime = value; WarmupTimeChanged(); }
        }

        public uint CoolDownTime
        {
            get { return _coolDownTime; }
            set { _coolDownTime = value; CooldownTimeChanged(); }
        }

        public abstract CType AbstractClassType { get; }

        public abstract void ConvertJsonFileToDriverData(string jsonString);

        public void Initialize(BaseRootObject rootObject)
        {
            DatFileIsAvailable = rootObject != null;
            SetDeviceSpecificProperties(rootObject as DatFileRootObject);
            if (IrDriverHasLoaded != null)
                IrDriverHasLoaded();
        }

        protected abstract void SetDeviceSpecificProperties(DatFileRootObject rootObject);

        protected abstract void PowerStateChanged();

        protected abstract void CooldownTimeChanged();

        protected abstract void WarmupTimeChanged();

        protected void ProcessIrCommand(IrCommand command)
        {
            if (EnableTxDebug)
                Log("TX IR " + command.Name);
            IrPort(command.Name);
        }

        public void SendCustomCommand(string customCommandString)
        {
            ProcessIrCommand(new IrCommand(customCommandString, StandardCommandsEnum.NotAStandardCommand, CommonCommandGroupType.Other));
        }

        protected JsonSerializerSettings CreateSerializerSettings()
        {
            return new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
        }

        protected void Log(string message)
        {
            if (EnableLogging)
                Console.WriteLine(AbstractClassType.Type.Name + ": " + message);
        }

        protected void LogMessage(string message)
        {
            Log(message);
        }

        protected void LogCommandNotSupported(string commandName)
        {
            Log("Command not supported: " + commandName);
        }

        public virtual void Dispose()
        {
        }
    }
}

namespace Crestron.RAD.Common.Transports
{
    /// <summary>
    /// The framework's TCP transport. The receiver driver stops it at once and talks through its
    /// own connection, so it never opens one.
    /// </summary>
    public class TcpTransport
    {
        public bool EnableLogging { get; set; }
        public bool EnableRxDebug { get; set; }
        public bool EnableTxDebug { get; set; }

        /// <summary>
        /// The address and port are ignored, so this stub has no endpoint to connect to. The
        /// framework's transport stores them for its connection.
        /// </summary>
        public void Initialize(Crestron.SimplSharp.IPAddress ipAddress, int port)
        {
        }

        public void Stop()
        {
        }
    }
}

namespace Crestron.DeviceDrivers.API
{
    public interface IDeviceCapability { }
}
