/*
 * Drives the analog output channels listed in the transmitter map over one serial port. Start
 * opens the port and builds a 0–10V channel for each map entry whose board is an analog output
 * module. It writes each channel's default voltage and stores the channel by transmitter address.
 * Pressure and temperature readings are then routed to the channel for their transmitter's
 * address, with LED 6 turned off and back on around each write and a status event raised. Stop
 * halts the channels' reset timers and closes the port, and a later Start builds a new channel
 * table.
 */
using System;
using System.Collections;
using Charon.Communications;
using Velbero.FT.Analog.Forms;
using Velbero.FT.CPU;
using Velbero.FT.CPU.LED;
using Velbero.FT.StackDaq;
using Velbero.FT.StackDaq.DataModules;
using Velbero.FT.Transmitters;

namespace Velbero.FT.Analog.Output
{
	/// <summary>
	/// Controller for the Analog Output Boards
	/// </summary>
	public class AnalogOutputController
	{
		/// <summary>
		/// The com port the boards are associated with
		/// </summary>
		public short ComPort;

		public bool IsDisplayView;

		/// <summary>
		/// Read once here, so changes to the map file take effect only in a new controller.
		/// </summary>
		private TransmitterAnalogOutputMap mTransAOMap;

		private Hashtable mChannels;

		private SerialConnection mSerCnn;

		public event StatusChangeEventHandler StatusChange;
		public event LEDChangedEventHandler LEDChanged;
		public event AnalogOutputChannelValueChange AnalogOutputValueChanged;

		public AnalogOutputController()
		{
			mTransAOMap = new TransmitterAnalogOutputMap("\\Storage Card\\Velbero\\IO\\AO\\TransmitterAO.map");
			mSerCnn = new SerialConnection();
			mSerCnn.LicenseKey = "YOUR-LICENSE-KEY";
		}

		public bool Start()
		{
			try
			{
				mChannels = new Hashtable();
				// The port is opened before any channel is built, and if opening throws, Start
				// returns false with no channels.
				mSerCnn.Open("COM" + ComPort.ToString(), 9600, Parity.None, 8, StopBits.One);

				for(int i = 0; i < mTransAOMap.Transmitters.Count; i++)
				{
					TransmitterAnalogOutputMapItem item = (TransmitterAnalogOutputMapItem)mTransAOMap.Transmitters[i];
					// Map entries whose board is not an SD-DAC analog output board are skipped
					// without notice.
					if(StackDaqBoardList.IsStackDaqDataModuleOfType(item.BoardAddress, StackDaqModuleType.AnalogOutput))
					{
						AnalogOutputChannel0To10V channel = new AnalogOutputChannel0To10V(item.TransmitterAddress, item.MinValue, item.MaxValue, item.AOChannel,item.DefaultVoltage, (StackDaqAnalogOutputModule)StackDaqBoardList.GetStackDaqDataModuleByAddress(item.BoardAddress));
						channel.AnalogOutputValueChanged += new AnalogOutputChannelValueChange(channel_AnalogOutputValueChanged);

						// Only a channel that gets its default value also gets its reset timer
						// armed.
						if(mSerCnn.IsOpen)
						{
							channel.SetDefaultValue(ref mSerCnn);
						}

						// A second map entry with the same transmitter address makes Add throw, so
						// Start returns false before LED 6 is lit.
						mChannels.Add(channel.MonoTransmitterAddress,channel);
					}
				}

				LEDController.ChangeLEDStatus(6,true);

				return true;				
			}
			catch
			{
				return false;
			}
		}

		public void Stop()
		{
			if (mChannels != null)
			{
				// Halting the timers first keeps channel resets from firing once the port is
				// closed.
				foreach (AnalogOutputChannel0To10V channel in mChannels.Values)
				{
					channel.Stop();
				}
			}

			if (mSerCnn.IsOpen)
			{
				mSerCnn.Close();
			}

			LEDController.ChangeLEDStatus(6,false);
		}

		/// <summary>
		/// The reading to write to the analog outputs
		/// </summary>
		/// <param name="trans">A pressure transmitter</param>
		public void WriteVelberoPressureReadingToAO(ref PressureTransmitter trans)
		{
			try
			{
				// Before Start, mChannels is null and the lookup throws; the catch swallows that,
				// as it does every other failure here.
				if (mChannels.ContainsKey(trans.Address))
				{
					AnalogOutputChannel0To10V channel = (AnalogOutputChannel0To10V)mChannels[trans.Address];
					if(mSerCnn.IsOpen)
					{
						LEDController.ChangeLEDStatus(6,false);
						OnLEDChanged(new LEDChangedEventArgs(6,false));
						// The result of SetOutputValue is ignored, so status AnalogChannelSet is raised even
						// when the board write failed.
						channel.SetOutputValue(ref mSerCnn, trans.CalculatedPressure);
						OnStatusChange(new StatusChangeEventArgs(FieldTransceiverStatus.AnalogChannelSet, DateTime.Now));

						LEDController.ChangeLEDStatus(6,true);
						OnLEDChanged(new LEDChangedEventArgs(6,true));
					}
				}
			}
			catch
			{

			}
		}

		/// <summary>
		/// The reading to write to the analog outputs
		/// </summary>
		/// <param name="trans">A temperature transmitter</param>
		public void WriteVelberoTemperatureReadingToAO(ref TemperatureTransmitter trans)
		{
			try
			{
			
				if (mChannels.ContainsKey(trans.Address))
				{	
					AnalogOutputChannel0To10V channel = (AnalogOutputChannel0To10V)mChannels[trans.Address];
					if(mSerCnn.IsOpen)
					{
						OnLEDChanged(new LEDChangedEventArgs(6,false));
						LEDController.ChangeLEDStatus(6,false);
						float val;
						// The configured external position selects the reading: 1 uses
						// Temperature1, and any other value uses Temperature2.
						if(Velbero.FT.Configuration.Reader.ExternalTemperaturePosition==1)
							val = trans.Temperature1;
						else
							val = trans.Temperature2;

						channel.SetOutputValue(ref mSerCnn, val);
						OnStatusChange(new StatusChangeEventArgs(FieldTransceiverStatus.AnalogChannelSet, DateTime.Now));

						OnLEDChanged(new LEDChangedEventArgs(6,true));
						LEDController.ChangeLEDStatus(6,true);
					}
				}
			}
			catch
			{

			}
		}

		private void channel_AnalogOutputValueChanged(object sender, AnalogOutputChannelValueChangeEventArgs e)
		{
			// Channel updates are re-raised with the controller as sender only in display view,
			// and otherwise they are dropped.
			if(IsDisplayView)
				OnAnalogOutputValueChanged(e);
		}

		protected virtual void OnStatusChange(StatusChangeEventArgs e)
		{
			if (StatusChange != null)
			{
				StatusChange(this, e);
			}
		}

		protected virtual void OnLEDChanged(LEDChangedEventArgs e)
		{
			if (LEDChanged != null)
			{
				LEDChanged(this, e);
			}
		}

		protected virtual void OnAnalogOutputValueChanged(AnalogOutputChannelValueChangeEventArgs e)
		{
			if (AnalogOutputValueChanged != null)
			{
				AnalogOutputValueChanged(this, e);
			}
		}

	}
}
