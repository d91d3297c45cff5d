using Charon.Communications;
using Velbero.FT.Analog.Forms;
using Velbero.FT.StackDaq;
using Velbero.FT.StackDaq.DataModules;

namespace Velbero.FT.Analog.Output
{
	/// <summary>
	/// Analog Output Channel to output 0-10 Volts
	/// </summary>
	internal class AnalogOutputChannel0To10V
	{
		/// <summary>
		/// The address of the mono transmitter this channel reports on
		/// </summary>
		public int MonoTransmitterAddress;

		/// <summary>
		/// The minimum input value that represents a 0V output
		/// </summary>
		protected float mMinVal;

		/// <summary>
		/// The maximum input value that represents a 10V output
		/// </summary>
		protected float mMaxVal;

		/// <summary>
		/// The IO board
		/// </summary>
		protected StackDaqAnalogOutputModule mIOBoard;

		/// <summary>
		/// The output channel to use on the IO board
		/// </summary>
		protected short mIOChannel;

		/// <summary>
		/// The 0-10V default startup output
		/// </summary>
		protected float mDefaultVoltage;

		/// <summary>
		/// One-shot timer that drops the output to 0 V when no reading arrives within
		/// ChannelResetInterval.
		/// </summary>
		protected System.Threading.Timer mTimer;
		protected System.Threading.TimerCallback mTimerCallback;

		protected SerialConnection mCnn;

		/// <summary>
		/// Milliseconds of silence before the output is forced to 0 V; 120000 is two minutes.
		/// </summary>
		public int ChannelResetInterval = 120000;


		public event AnalogOutputChannelValueChange AnalogOutputValueChanged;


		public AnalogOutputChannel0To10V()
		{

		}

		/// <summary>
		/// Constructor for the output channel object
		/// </summary>
		/// <param name="mt">The mono transmitter</param>
		/// <param name="minval">The minimum input value</param>
		/// <param name="maxval">The maximum input value</param>
		/// <param name="channel">The output channel</param>
		public AnalogOutputChannel0To10V(int mt, float minval, float maxval, short channel, float volts, StackDaqAnalogOutputModule board)
		{
			MonoTransmitterAddress = mt;
			mMinVal = minval;
			mMaxVal = maxval;
			mIOChannel = channel;
			mIOBoard = board;
			mDefaultVoltage = volts;
		}

		/// <summary>
		/// Set the default voltage for this channel
		/// </summary>
		/// <param name="cnn">The serial connection to use</param>
		public bool SetDefaultValue(ref SerialConnection cnn)
		{
			mCnn = cnn;

			mTimerCallback = new System.Threading.TimerCallback(TimerElapsed);
			// Period Timeout.Infinite makes the timer one-shot; each reading re-arms it through Change.
			mTimer = new System.Threading.Timer(mTimerCallback,null,ChannelResetInterval,System.Threading.Timeout.Infinite);
			
			// Uses the stored mCnn, so later writes and the reset timer share this connection.
			return mIOBoard.SetDefaultVoltage(ref mCnn, mIOChannel, mDefaultVoltage);
		}

		/// <summary>
		/// Stops the reset timer; the controller's next Start makes new channels with new timers.
		/// </summary>
		public void Stop()
		{
			if (mTimer != null)
			{
				mTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
			}
		}

		/// <summary>
		/// Set the analog output value
		/// </summary>
		/// <param name="cnn">The serial connection to use</param>
		/// <param name="val">The output input value</param>
		public bool SetOutputValue(ref SerialConnection cnn, float val)
		{
			try
			{
				// Re-arm the watchdog before writing, so even a failed write postpones the zero
				// reset.
				mTimer.Change(ChannelResetInterval,System.Threading.Timeout.Infinite);

				// Calculate the actual voltage
				float VToSet = ((val - mMinVal)/(mMaxVal - mMinVal))* 10;

				// Clamp to 0..10 V; with min 0 and max 200, an input of 50 gives 2.5 V and 250
				// gives 10 V.
				VToSet = (VToSet>10)?10:VToSet;
				VToSet = (VToSet<0)?0:VToSet;
				// Writes through mCnn, the connection stored by SetDefaultValue, not the cnn
				// argument; SetDefaultValue must run first.
				bool res = mIOBoard.SetVoltage(ref mCnn, mIOChannel, VToSet);

				if(res)
				{
				// The event fires only when the board accepted the voltage, so the display shows
				// written values only.
				OnAnalogOutputValueChanged(new AnalogOutputChannelValueChangeEventArgs(mIOBoard.Address, MonoTransmitterAddress, mIOChannel, VToSet));
				}

				return  res;

			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Runs on a thread-pool thread; it re-arms itself so the output keeps being zeroed every
		/// interval until readings resume.
		/// </summary>
		private void TimerElapsed(object state)
		{
			mTimer.Change(ChannelResetInterval,System.Threading.Timeout.Infinite);
			mIOBoard.SetVoltage(ref mCnn, mIOChannel, 0);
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
