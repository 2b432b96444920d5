/*
 * Drives the receiver through a NetworkStreamerCS object rather than through the RAD transport.
 * The driver class builds a TcpTransport and a Protocol; the Protocol stops that transport, and
 * once initialized it opens its own TCP connection to the same address on port 50000. Requests
 * from the control system (input routing, volume set and step, mute, power, support console text)
 * become fn* calls on the streamer. The streamer reports back through callbacks registered in
 * Protocol.Initialize, which update the extender "OUTPUT#1" and the connection state. Volume is
 * converted by Scale between the framework's 0–100 percent and a 0–_maxVol level.
 */
using System;
using System.Collections.Generic;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Logging;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.DeviceTypes.AudioVideoSwitcher;
using Crestron.RAD.DeviceTypes.AudioVideoSwitcher.Attribute;
using Crestron.RAD.DeviceTypes.AudioVideoSwitcher.Extender;
using Crestron.SimplSharp;
using Crestron.RAD.DeviceTypes.AudioVideoSwitcher.ExtendedProperties;
using Janus.Crestron.Arcam.STSeries;

namespace Crestron.RAD.Drivers.AVReceivers
{
    /// <summary>
    /// Entry point seen by the RAD framework; it only wires the transport and protocol together in
    /// Initialize and leaves all device behaviour to Protocol.
    /// </summary>
    public class AvReceiver_Arcam_ST60_IP : AAudioVideoSwitcher, ITcp
    {
        
		public AvReceiver_Arcam_ST60_IP()
		{
		}
		
		/// <summary>
		/// Explicit ITcp implementation that reports the port held by the base driver.
		/// </summary>
		int ITcp.Port
        {
            get { return base.Port; }
        }
		
		/// <summary>
		/// Order matters: ConnectionTransport and the protocol must exist, and RxOut must be
		/// subscribed, before AudioVideoSwitcherProtocol.Initialize runs, because that call reaches
		/// Protocol.Initialize, which creates the streamer and starts its connection.
		/// </summary>
		public void Initialize(IPAddress ipAddress, int port)
		{
			var transport = new TcpTransport {EnableLogging = EnableLogging, EnableRxDebug = EnableRxDebug, EnableTxDebug = EnableTxDebug};
            transport.Initialize(ipAddress, port);
            ConnectionTransport = transport;
            AudioVideoSwitcherProtocol = new Protocol(transport, Id, ipAddress.ToString()) {
                EnableLogging = InternalEnableLogging
                , CustomLogger = InternalCustomLogger
            };
            AudioVideoSwitcherProtocol.RxOut += SendRxOut;
            AudioVideoSwitcherProtocol.Initialize(AudioVideoSwitcherData);
		}
    }
	
	
	
    class Protocol : AAudioVideoSwitcherProtocol
    {
	
		/// <summary>
		/// Static logger shared by every Protocol instance.
		/// </summary>
		protected static readonly Janus.Debug.Debug DBG = Janus.Debug.Debug.DBG;
        /// <summary>
        /// Null until Initialize runs; Dispose and every command method call through it.
        /// </summary>
        public NetworkStreamerCS instance;

		
		protected string _ipAddress;
		/// <summary>
		/// Maps framework input ids to the source names passed to fnSetInput; any id not listed
		/// here makes RouteAudioInput log an error instead.
		/// </summary>
		protected Dictionary<string, string> inputLookup = new Dictionary<string, string> {
			{ "input1", "DIG1" },
			{ "input2", "DIG2" },
			{ "input3", "DIG3" },
			{ "input4", "DIG4" },
			{ "input5", "USB" },
			{ "input6", "NET" },
		};
		/// <summary>
		/// Top of the device volume range; both volume directions scale against it.
		/// </summary>
		protected uint _maxVol = 99;
		
		public Protocol(TcpTransport transport, byte id, string ipAddress) : base(transport, id)
        {
            _ipAddress = ipAddress;
			// The transport handed to the base class is stopped here, so traffic goes over the
			// connection the streamer opens in Initialize.
			transport.Stop();
        }
		
		public override void Dispose()
		{
            base.Dispose();
            // Releases the streamer after the base class; it assumes Initialize has already
            // created it.
            instance.Dispose();
        }
		
        public override void Initialize(object driverData)
        {
            base.Initialize(driverData);
            instance = new NetworkStreamerCS();
            // Each callback runs on the streamer's behalf and translates its numbered feedback
            // into extender or connection state.
            instance.DigitalOutCallbackFn = new NetworkStreamerCS.Digital_TwoIntParamDelegate(digitalFeedbackProc);
            instance.AnalogOutCallbackFn = new NetworkStreamerCS.Analog_TwoIntParamDelegate(analogFeedbackProc);
            instance.StrOutCallbackFn = new NetworkStreamerCS.StringParamDelegate(stringFeedbackProc);
            instance.StrOutArrayCallbackFn = new NetworkStreamerCS.StringArrayParamDelegate(stringArrayProc);
			instance.limitPoll = 1;
			// Connects on port 50000 regardless of the port given to the driver's Initialize; only
			// the address comes from there.
			instance.CreateTCPConnection(_ipAddress, 50000, 99, 99, 99);
        }
		
		private void digitalFeedbackProc(ushort type, ushort value)
        {
            DBG.i("digitalFeedbackProc - Type : "+type+" - Value : "+value);
            // Types 36/37 set mute on/off and 2/3 set power on/off, each only when value is 1, so
            // a value of 0 for them changes nothing; type 1 reports connected for 1 and
            // disconnected for anything else; other types are ignored.
            switch (type)
            {
                case 36:
                    {
                        if (value == 1)
                        {
                            AudioVideoExtender extender = GetExtenderByApiIdentifier("OUTPUT#1");
                            extender.Muted = true;
                        }
                    }
                    return;
					
				case 37:
					{
						if (value == 1)
						{
							AudioVideoExtender extender = GetExtenderByApiIdentifier("OUTPUT#1");
							extender.Muted = false;
						}
					}
					return;
					
                case 2:
                    {
                        if (value == 1)
						{
							AudioVideoExtender extender = GetExtenderByApiIdentifier("OUTPUT#1");
							extender.PowerIsOn = true;
						}
					}
					return;
					
                case 3:
                    {
                        if (value == 1)
                        {
                            AudioVideoExtender extender = GetExtenderByApiIdentifier("OUTPUT#1");
                            extender.PowerIsOn = false;
                        }
                    }
                    return;
				
                case 1:
                    {
                        if (value == 1)
                        {
							ConnectionChanged(true);
							// Leaves the switch so the disconnected call below is skipped when the
							// link is up.
							break;
						}
						
						ConnectionChanged(false);
                    }
                    return;
            }
        }
		
		private void analogFeedbackProc(ushort type, ushort value)
        {
            switch (type)
            {
                // Only type 1 is handled, and it is read as the zone 1 volume level.
                case 1:
                    {
                        OnZoneVolumeFeedback(1, value);
                        return;
                    }
            }
        }

        private void stringFeedbackProc(ushort type, SimplSharpString value)
        {
        }

        private void stringArrayProc(ushort type, ushort idx, SimplSharpString value)
        {

        }

        private void OnZoneVolumeFeedback(int zone, ushort value)
        {
            DBG.i("OnZoneVolumeFeedback zone " + zone + " <- vol " + value);
            AudioVideoExtender extender = GetExtenderByApiIdentifier("OUTPUT#1");
            // Device level back to percent, truncated by the cast: a level of 50 gives 50 × 100/99
            // ≈ 50.5, reported as 50.
            var attenuation = (uint)Scale(value, 0, _maxVol, 0, 100);
            DBG.d(string.Format("_onVolumeFeedback - avExtender : {0} - level : {1}", extender.ApiIdentifier, attenuation));
			extender.VolumePercent = attenuation;

        }
		
		
		
		public override void RouteAudioInput(string inputId, string outputId)
        {
			DBG.i("RouteVideoInput, inputId ====> "+inputId + " , outputId ====> "+outputId);
            try
            {
				// A null input is treated as a request to power the unit off rather than to select
				// a source.
				if(inputId == null)
				{
					DBG.d("Powering Off (temp Fix only)");
					instance.fnPower("OFF");
					return;
				}
				DBG.d("RouteVideoInput, inputId ====> "+inputLookup[inputId]);
                // An id missing from inputLookup throws KeyNotFoundException, which the catch
                // below turns into an error log; outputId is only logged.
                instance.fnSetInput(inputLookup[inputId]);
            }
            catch
            {
                DBG.e("RouteVideoInput - Invalid , inputId ====> "+inputId + " , outputId ====> "+outputId);
            }
        }

        public override void ExtenderSetVolume(AudioVideoExtender extender, uint volume)
        {
            DBG.i(string.Format("Extender {0} to Volume {1}", extender.ApiIdentifier, volume));
			try
			{
				// Percent to device level, rounded up: 50% gives 49.5, sent as 50; 1% gives 0.99,
				// sent as 1, so any nonzero percent reaches at least level 1; 100% gives 99.
				uint attenuation = (uint)Math.Ceiling(Scale(volume, 0, 100, 0, _maxVol));
				instance.fnSetVolume((ushort)attenuation);
			}
			catch
			{
				DBG.e(string.Format("Could not set {0} volume to {1}", extender.ApiIdentifier, volume));
			}
        }

        public override void ExtenderMute(AudioVideoExtender extender)
        {
            // Toggles on the device; ExtenderMuteOn and ExtenderMuteOff below send explicit states
            // instead.
            instance.fnMute("MUTE TOGGLE");
        }

        public override void ExtenderMuteOn(AudioVideoExtender extender)
        {
			Log("MuteOn");
			instance.fnMute("MUTE ON");
        }

        public override void ExtenderMuteOff(AudioVideoExtender extender)
        {
			Log("MuteOff");
			instance.fnMute("MUTE OFF");
        }

        public override void ExtenderPowerOn(AudioVideoExtender extender)
        {
            instance.fnPower("ON");
        }

        public override void ExtenderPowerOff(AudioVideoExtender extender)
        {
            instance.fnPower("OFF");
        }

        public override void ExtenderPressVolumeUp(AudioVideoExtender extender)
        {
            // Each press sends one step command; the new level arrives later through analog
            // feedback.
            instance.fnVolumeInc("UP");
        }

        public override void ExtenderPressVolumeDown(AudioVideoExtender extender)
        {
            instance.fnVolumeInc("DOWN");
        }
		

        public override void SetUserAttribute(string attributeId, string attributeValue)
        {
			Log("attributeId"+attributeId);
			// Empty or null values stop here, before the attribute id is examined.
			if (string.IsNullOrEmpty(attributeValue))
            {
                if (EnableLogging) Log("User attribute value was null or empty");
                return;
            }

            switch (attributeId)
            {
                case "Support":
                    {
                        // Only the "Support" attribute does anything; its text goes to the
                        // streamer's console unchanged, and other ids are ignored.
                        instance.ConsoleCommand((SimplSharpString)attributeValue);
                        break;
                    }
            }
        }
        public override void SetUserAttribute(string attributeId, bool attributeValue)
        {
            //empty
        }


        internal uint ConvertVolumeToUint(double value, uint outputMin, uint outputMax)
        {
            // Input range
            uint inputMin = 0;
            uint inputMax = 100;

            // Linear map from 0–100 to the output range, rounded to nearest: 25 into 0–99 gives
            // 24.75, returned as 25.
            return (uint)Math.Round((value - inputMin) * (outputMax - outputMin) / (inputMax - inputMin) + outputMin);
        }
		
		/* Scales a raw value from one range to another*/
		//raw = source value
		//rawMin = low range for source
		//rawMax = high range for source
		//scaledMin = low range for target
		//scaledMax = high range for target

        public static float Scale(float raw, float rawMin, float rawMax, float scaledMin, float scaledMax)
        {
            // Float arithmetic throughout, so a zero-width source range yields infinity or NaN
            // rather than an exception.
            var srcRange = rawMax - rawMin;
            var targetRange = scaledMax - scaledMin;
			
            //calculation to figure out where the new point falls inside of the new range
			return (raw - rawMin) * (targetRange / srcRange) + scaledMin;
        }
		
////////////////////////END CONVERSION////////////////////////////////// 
		
		
       
		internal ValidatedRxData DriverValidateResponse(string buffer, CommonCommandGroupType commandGroup)
        {
            // Returns an invalid result with empty data for every buffer and command group.
            return new ValidatedRxData(false, string.Empty);
        }
		
    }
	
}
