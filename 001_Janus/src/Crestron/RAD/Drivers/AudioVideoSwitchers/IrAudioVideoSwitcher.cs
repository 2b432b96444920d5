/*
 * Turns a device data file into a list of switcher inputs and outputs and routes a source to a
 * destination by sending infrared codes. SetDeviceSpecificProperties reads the power times, the
 * pause between route commands and the endpoint lists, and builds one extender per entry whose IR
 * command name comes from its position. GetRoutableInputs and GetRoutableOutputs hand those lists
 * to callers, who pass endpoint ids back to RouteAudioInput or RouteVideoInput. Routing looks the
 * ids up in the same lists and sends the input code, pauses, then sends the output code. Most
 * other interface members return fixed values or only store event subscribers.
 */
using System;
using System.Collections.Generic;
using Crestron.SimplSharp.Reflection;
using Newtonsoft.Json;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Logging;
using Crestron.RAD.Common.Events;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common;
using Crestron.RAD.Common.ContractResolvers;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Converters;
using Crestron.RAD.Common.Transports;
using Crestron.SimplSharp;
using Crestron.RAD.DeviceTypes.AudioVideoSwitcher.RootObject;

namespace Crestron.RAD.Drivers.AudioVideoSwitchers
{
	/// <summary>
	/// Implements many switcher, power, connection and authentication interfaces, but only the
	/// endpoint lists and routing do real work; the rest return constants or store event handlers.
	/// </summary>
	class IrAudioVideoSwitcher : ABasicIrDriver, IAudioVideoSwitcher, IAudioVideoSwitchingCapabilities, IHardwareDiagnostics, IPower, IPower2,
		IBasicInformation, IBasicInformation2, ICustomCommand, ICustomCommandCollection, ICustomCommandCollection2, IBasicLogger, IDisposable,
		IConnection3, IConnection2, IConnection, IAuthentication, IAuthentication2, IAuthentication3, Crestron.DeviceDrivers.API.IDeviceCapability
    {
		/// <summary>
		/// Starts false and can only be changed from inside the assembly through the internal
		/// setter of SupportsAudioBreakaway.
		/// </summary>
		private bool supportsAudioBreakaway;
		/// <summary>
		/// Stays null until the data file lists at least one input, so readers must allow for null
		/// as well as a filled list.
		/// </summary>
		private List<IAudioVideoExtender> inputs;
		private event EventHandler<ListChangedEventArgs<IAudioVideoExtender>> RoutableInputsChangedEvent;
		private List<IAudioVideoExtender> outputs;
		private event EventHandler<ListChangedEventArgs<IAudioVideoExtender>> RoutableOutputsChangedEvent;
		/// <summary>
		/// Pause in milliseconds between the input code and the output code of one route; 500
		/// unless the data file gives a nonzero value.
		/// </summary>
		private int Commandmilliseconds = 500;

		#region Constructors

		public IrAudioVideoSwitcher() : base()
		{
			// The handler stays attached until Dispose removes it.
			IrDriverHasLoaded += LoadRouteNumbersDictionaries;
		}

		#endregion

		#region Overriden properties

		protected override void SetDeviceSpecificProperties(DatFileRootObject rootObject)
		{
			// With no root object nothing is read, so the power times, the pause and both endpoint
			// lists keep their current values.
			if( rootObject == null)
			{
				if (EnableLogging)
					Log("SetDeviceSpecificProperties - specified root object is null");
				return;
			}

			// warm up/cool down
			if( rootObject.power != null )
			{
				WarmUpTime = rootObject.power.WarmUpTime;
				CoolDownTime = rootObject.power.CoolDownTime;
			}
			else if (EnableLogging)
				LogMessage("SetDeviceSpecificProperties - No warmup/cooldown times found in DAT file - using defaults");

			
			// parse and store inputs and outputs
			if( rootObject.audioVideoSwitcher != null )
			{
				// Zero in the data file means the 500 ms default is kept, so a zero pause cannot
				// be configured.
				if (rootObject.audioVideoSwitcher.msBetweenRouteCommands != 0)
					Commandmilliseconds = rootObject.audioVideoSwitcher.msBetweenRouteCommands;
				if( rootObject.audioVideoSwitcher.inputs != null )
				{
					if( rootObject.audioVideoSwitcher.inputs.Count > 0 )
					{
						if (EnableLogging)
							Log(String.Format("SetDeviceSpecificProperties - found {0} input(s)", rootObject.audioVideoSwitcher.inputs.Count));
						// A new list replaces any earlier one, and an empty or missing inputs
						// array leaves the field untouched.
						inputs = new List<IAudioVideoExtender>();

						for( int i = 0; i < rootObject.audioVideoSwitcher.inputs.Count; i++ )
						{
							// The loop position becomes the extender's number, so file order
							// decides which IR code each input sends.
							var input = CreateAudioVideoExtender(i, rootObject.audioVideoSwitcher.inputs[i]);
							inputs.Add(input);
							if (EnableLogging)
								Log(String.Format("SetDeviceSpecificProperties - Added input {0} - {1}", input.Id, input.Name));
						}
					}
				}

				if (rootObject.audioVideoSwitcher.outputs != null)
				{
					if (rootObject.audioVideoSwitcher.outputs.Count > 0)
					{
						if (EnableLogging)
							Log(String.Format("SetDeviceSpecificProperties - found {0} output(s)", rootObject.audioVideoSwitcher.outputs.Count));
						outputs = new List<IAudioVideoExtender>();

						for (int i = 0; i < rootObject.audioVideoSwitcher.outputs.Count; i++)
						{
							// Outputs are numbered from 0 within their own list, independent of
							// the inputs.
							var output = CreateAudioVideoExtender(i, rootObject.audioVideoSwitcher.outputs[i]);
							outputs.Add(output);
							if (EnableLogging)
								Log(String.Format("SetDeviceSpecificProperties - Added output {0} - {1}", output.Id, output.Name));
						}
					}
				}
			}

			return;
		}

		/// <summary>
		/// Only logs a message; it returns quietly when the data file is available and at least one
		/// of the two lists was built.
		/// </summary>
		private void LoadRouteNumbersDictionaries()
		{
			if (DatFileIsAvailable && (inputs != null || outputs != null))
				return;

			if (EnableLogging)
				Log("No DAT file available, or no inputs/outputs defined. ");
		}

		private IrAudioVideoExtender CreateAudioVideoExtender(int index, DatFileAudioVideoExtender datFileExtender)
		{
			// Copies the data file fields one to one; only NumberAsString is derived, from the
			// position and type.
			return new IrAudioVideoExtender(Logger)
			{
				AudioInputDetails = datFileExtender.connections.inputs.audio,
				AudioOutputDetails = datFileExtender.connections.outputs.audio,
				Manufacturer = datFileExtender.manufacturer,
				Model = datFileExtender.model,
				Id = datFileExtender.id,
				Type = datFileExtender.type,
				Name = datFileExtender.friendlyName,
				VideoInputDetails = datFileExtender.connections.inputs.video,
				VideoOutputDetails = datFileExtender.connections.outputs.video,
				NumberAsString = CreateExtenderNumberAsString(index, datFileExtender.type)
			};
		}

		/// <summary>
		/// Gives the IR command name for an endpoint, for example index 2 with type HdmiInput gives
		/// "IN_3" and index 0 with type AudioOutput gives "OUT_1". Index 10 or more, a negative
		/// index, or any other type gives an empty string, and routing then sends no code for that
		/// endpoint.
		/// </summary>
		private string CreateExtenderNumberAsString(int index, AudioVideoExtenderType type)
		{
			if (index < 0 || index > 9)
				return string.Empty;

			switch (type)
			{
				case AudioVideoExtenderType.HdmiOutput:
				case AudioVideoExtenderType.AudioOutput:
				case AudioVideoExtenderType.DmOutput:
					{
						return "OUT_" + (index + 1).ToString();
					}
				case AudioVideoExtenderType.HdmiInput:
				case AudioVideoExtenderType.AudioInput:
				case AudioVideoExtenderType.DmInput:
					{
						return "IN_" + (index + 1).ToString();
					}
			}

			return string.Empty;
		}

		protected override void PowerStateChanged()
        {
        }

        public override CType AbstractClassType
        {
            get
            {
                return GetType();
            }
        }

        /// <summary>
        /// Deserializes the JSON with string enums and non-public default constructors allowed,
        /// takes the warm-up and cool-down times from the power wait period, and passes the result
        /// to Initialize as the base root object.
        /// </summary>
        public override void ConvertJsonFileToDriverData(string jsonString)
        {
			IgnoreTypeContractResolver resolver = new IgnoreTypeContractResolver();
			// Each IgnoreType call tells the resolver to skip the named property on the given type
			// during deserialization.
			resolver.IgnoreType("CrestronSerialDeviceApi", typeof(BaseRootObject));
			resolver.IgnoreType("Api", typeof(CrestronSerialDeviceApi));
			resolver.IgnoreType("Feedback", typeof(Api));

			// converter settings
			var settings = CreateSerializerSettings();
			settings.Converters.Add(new StringEnumConverter());
			settings.ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor;
			settings.ContractResolver = resolver;

			var rootObject = JsonConvert.DeserializeObject<AudioVideoSwitcherRootObject>(jsonString, settings);

			// warmup and cooldown time
			WarmUpTime = rootObject.CrestronSerialDeviceApi.Api.PowerWaitPeriod.WarmUpTime;
			CoolDownTime = rootObject.CrestronSerialDeviceApi.Api.PowerWaitPeriod.CoolDownTime;

			// commands and feedback
			var root = (BaseRootObject)rootObject;
			root.CrestronSerialDeviceApi = (CrestronSerialDeviceApi)rootObject.CrestronSerialDeviceApi;
			root.CrestronSerialDeviceApi.Api = (Api)rootObject.CrestronSerialDeviceApi.Api;
			root.CrestronSerialDeviceApi.Api.Feedback = (Feedback)rootObject.CrestronSerialDeviceApi.Api.Feedback;
			this.Initialize(root);
		}

		#endregion

		public override void Dispose()
		{
			// Removing the handler before base disposal keeps a later load event from reaching
			// this disposed driver.
			IrDriverHasLoaded -= LoadRouteNumbersDictionaries;
			base.Dispose();
		}

        /// <summary>
        /// Switcher id, compatible endpoints and auto-detection are not supported and return null
        /// or false.
        /// </summary>
        public string AudioVideoSwitcherId
		{
			get
			{
                return null;
			}
		}

        public bool AutoDetectConfiguration
        {
            get
            {
                return false;
            }
        }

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
		/// Returns the stored list itself, or null when the data file listed no inputs.
		/// </summary>
		public ICollection<IAudioVideoExtender> GetRoutableInputs()
        {
            return inputs;
        }

		public ICollection<IAudioVideoExtender> GetRoutableOutputs()
        {
            return outputs;
        }

        /// <summary>
        /// Subscribers are kept in the private event field.
        /// </summary>
        public event EventHandler<ListChangedEventArgs<IAudioVideoExtender>> RoutableInputsChanged
        {
            add
            {
                RoutableInputsChangedEvent += value;
            }

            remove
            {
                 RoutableInputsChangedEvent -= value;
            }
        }

        public event EventHandler<ListChangedEventArgs<IAudioVideoExtender>> RoutableOutputsChanged
        {
            add
            {
                 RoutableOutputsChangedEvent += value;
            }

            remove
            {
                 RoutableOutputsChangedEvent -= value;
            }
        }

		/// <summary>
		/// Unknown ids give index -1 and are skipped, so a route with a bad input id still sends
		/// the output code. Example: input id at position 1 and output id at position 0 send
		/// "IN_2", wait Commandmilliseconds (500 by default), then send "OUT_1". The wait blocks
		/// the calling thread.
		/// </summary>
		public void RouteAudioInput(string inputId, string outputId)
		{
			int inputIndex = -1;
			int outputIndex = -1;

			if (inputs != null)
				inputIndex = inputs.FindIndex((input) => input.Id.Equals(inputId));
			if (outputs != null)
				outputIndex = outputs.FindIndex((output) => output.Id.Equals(outputId));

			if (inputIndex > -1 && !string.IsNullOrEmpty(((IrAudioVideoExtender)inputs[inputIndex]).NumberAsString))
			{
				ProcessIrCommand(new IrCommand(
					((IrAudioVideoExtender)inputs[inputIndex]).NumberAsString,
					StandardCommandsEnum.NotAStandardCommand,
					CommonCommandGroupType.Other));

				// The pause runs whenever the output id was found, even if that output has no code
				// to send.
				if (outputIndex > -1)
					CrestronEnvironment.Sleep(Commandmilliseconds);
			}

			if (outputIndex > -1 && !string.IsNullOrEmpty(((IrAudioVideoExtender)outputs[outputIndex]).NumberAsString))
			{
				ProcessIrCommand(new IrCommand(
					((IrAudioVideoExtender)outputs[outputIndex]).NumberAsString,
					StandardCommandsEnum.NotAStandardCommand,
					CommonCommandGroupType.Other));
			}
		}

		/// <summary>
		/// Audio and video follow one IR sequence, so both calls route the same way.
		/// </summary>
		public void RouteVideoInput(string inputId, string outputId)
		{
			RouteAudioInput(inputId, outputId);
		}

		/// <summary>
		/// Extender changes are not supported; the call only logs, and only when logging is on.
		/// </summary>
		public void SetInputExtender(uint index, IAudioVideoExtender compatibleExtender)
        {
			if (EnableLogging)
                LogCommandNotSupported("SetInputExtender");
        }

        public void SetOutputExtender(uint index, IAudioVideoExtender compatibleExtender)
        {
			if (EnableLogging)
                LogCommandNotSupported("SetOutputExtender");
        }

        public bool SupportsAudioBreakaway
        {
            get
            {
                return supportsAudioBreakaway;
            }
            
            internal set
            {
                supportsAudioBreakaway = value;
            }
        }

        #region IHardwareDiagnostics

            /// <summary>
            /// Temperature feedback is not available, so the value, units and support flag are
            /// fixed.
            /// </summary>
            public short CurrentTemperature
            {
                get
                {
                    return 0;
                }
            }

            public event EventHandler<ValueEventArgs<short>> CurrentTemperatureChanged
            {
                add
                {
                    currentTemperatureChangedEvent += value;
                }

                remove
                {
                    currentTemperatureChangedEvent -= value;
                }
            }

            public TemperatureUnit CurrentTemperatureUnits
            {
                get
                {
                    return default(TemperatureUnit);
                }
            }

            public bool SupportsTemperatureFeedback
            {
                get
                {
                    return false;
                }
            }

            #endregion
            #region IPower2

            /// <summary>
            /// Power, connection and authentication events only store subscribers in the backing
            /// fields declared at the end of the class.
            /// </summary>
            public event EventHandler<ValueEventArgs<bool>> CoolingDownChanged
            {
                add
                {
                    coolingDownChangedEvent += value;
                }

                remove
                {
                    coolingDownChangedEvent -= value;
                }
            }


            public event EventHandler<ValueEventArgs<bool>> PowerIsOnChanged
            {
                add
                {
                    powerIsOnChangedEvent += value;
                }

                remove
                {
                    powerIsOnChangedEvent -= value;
                }
            }


            public event EventHandler<ValueEventArgs<bool>> WarmingUpChanged
            {
                add
                {
                    warmingUpChangedEvent += value;
                }

                remove
                {
                    warmingUpChangedEvent -= value;
                }
            }

            #endregion          

			#region IConnection methods

			public event EventHandler<ValueEventArgs<bool>> ConnectedChanged
			{
				add
				{
					connectedChangedEvent += value;
				}

				remove
				{
					connectedChangedEvent -= value;
				}
			}
        

        #endregion

        #region IAuthentication methods

        public event EventHandler<AuthenticationEventArgs> IsAuthenticatedChanged
        {
            add
            {
				isAuthenticatedChangedEvent += value;
            }

			remove
            {
                isAuthenticatedChangedEvent -= value;
            }
        }

        #endregion

		#region ABasicDuet Drivers Methods

		/// <summary>
		/// Empty overrides: changes to warm-up or cool-down time need no action here.
		/// </summary>
		protected override void CooldownTimeChanged()
		{
		}

		protected override void WarmupTimeChanged()
		{
		}

		#endregion

		/// <summary>
		/// Explicit interface members forward to the base class so the interface and the base
		/// behave the same.
		/// </summary>
		void ICustomCommand.SendCustomCommand(string customCommandString)
		{
			base.SendCustomCommand(customCommandString);
		}

		bool IBasicLogger.EnableTxDebug
		{
			get
			{
				return base.EnableTxDebug;
			}

			set
			{
				base.EnableTxDebug = value;
			}
		}

		bool IBasicLogger.EnableRxDebug
		{
			get
			{
				return base.EnableRxDebug;
			}

			set
			{
				base.EnableRxDebug = value;
			}
		}

		/// <summary>
		/// Backing fields for the explicit event accessors above.
		/// </summary>
		private EventHandler<ValueEventArgs<short>> currentTemperatureChangedEvent;
        private EventHandler<ValueEventArgs<bool>> coolingDownChangedEvent;
        private EventHandler<ValueEventArgs<bool>> warmingUpChangedEvent;
        private EventHandler<ValueEventArgs<bool>> powerIsOnChangedEvent;
		private EventHandler<ValueEventArgs<bool>> connectedChangedEvent;
	    private EventHandler<AuthenticationEventArgs> isAuthenticatedChangedEvent;
    }
}
