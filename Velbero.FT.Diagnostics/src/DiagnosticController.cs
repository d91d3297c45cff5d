/*
 * Samples the unit's analog channels on a one-minute timer. Each reading is packed into a
 * transmitter record, and its bytes go to subscribers through DiagnosticTransmitterDataReceived.
 * Start creates the timer, and TimerElapsed decides which ticks run CheckDiagnosticReadings, which
 * reads in a fixed order and then derives state of charge from the stored external voltage and
 * temperature. The latest battery transmitters and mPwrStatus are shared state: DetermineStatus
 * judges the readings with mPwrStatus as the previous level, and a change is written to
 * PowerStatusFile and announced through PowerStatusChanged. The public Get methods read channels
 * directly and leave that state alone, apart from GetCurrentPowerStatus.
 */
using System;
using System.Threading;
using Velbero.FT.Configuration;
using Velbero.FT.CPU.ADC;
using Velbero.FT.Transmitters;
using Velbero.FT.Engineering.Calculators.Diagnostic;

namespace Velbero.FT.Diagnostics
{
	public class DiagnosticController
	{

		/// <summary>
		/// Thresholds in volts, read once from configuration by the constructor; DetermineStatus
		/// tests them from green down to red.
		/// </summary>
		public double PowerGreenVoltage;
		public double PowerAmberVoltage;
		public double PowerRedVoltage;

		/// <summary>
		/// Signal strength set from outside this class; int.MinValue means none yet, and
		/// CheckDiagnosticReadings then sends no RSSI record.
		/// </summary>
		public int RSSI;

		/// <summary>
		/// Null until Start runs, so calling Stop first throws.
		/// </summary>
		private Timer mTimer;
		private TimerCallback mTimerCallback;

		/// <summary>
		/// Latest readings, replaced by each check; CalculatePowerStatus and CheckBatterySOC work
		/// from the values left here.
		/// </summary>
		private ExternalBatteryVoltageTransmitter mExtBattery;
		private InternalBatteryVoltageTransmitter mIntBattery;
		private SolarPanelVoltageTransmitter mSolarPanel;
		private FTEnclosureTemperatureTransmitter mFTTemp;

		private int mSerialNo;

		/// <summary>
		/// Ticks since readings last ran; 0 makes the next tick run them.
		/// </summary>
		private int mPollCount;
		/// <summary>
		/// Ticks between reading runs, taken from the diagnostic transmit interval setting.
		/// </summary>
		private int mPollMin;

		/// <summary>
		/// Previous power level, seeded from PowerStatusFile so the first comparison after a
		/// restart uses the stored level.
		/// </summary>
		private Power.Status mPwrStatus;

        public event DiagnosticTransmitterDataEventHandler DiagnosticTransmitterDataReceived;
        public event PowerStatusChangeEventHandler PowerStatusChanged;
        public event StatusChangeEventHandler StatusChange;
		
		/// <summary>
		/// Settings are read once here; only the state-of-charge correction factors are read again
		/// on each use.
		/// </summary>
		public DiagnosticController()
		{
            mSerialNo = Reader.SerialNoAsInteger;

            mPollMin = Reader.DiagnosticInstrumentTransmitInterval;

            PowerGreenVoltage = Reader.PowerSaveModeOffVoltage;
            PowerAmberVoltage = Reader.PowerSaveModeOnVoltage;
            PowerRedVoltage = Reader.PowerOffVoltage;

            mPwrStatus = PowerStatusFile.PowerStatus;

            RSSI = int.MinValue;
		}

		public void Start()
		{
			mPollCount = 0;
			mTimerCallback = new TimerCallback(TimerElapsed);
			// The first tick comes after one minute, then every minute; callbacks run on a
			// thread-pool thread, not the caller of Start.
			mTimer = new Timer(mTimerCallback, null, 60000, 60000);
            OnStatusChange(new StatusChangeEventArgs(FieldTransceiverStatus.StartingDiagnosticController, DateTime.Now));
		}

		public void Stop()
		{
			mTimer.Dispose();
            OnStatusChange(new StatusChangeEventArgs(FieldTransceiverStatus.StoppingDiagnosticController, DateTime.Now));
		}

        /// <summary>
        /// Takes one external reading and compares it with the level loaded from the file. A change
        /// is stored without raising PowerStatusChanged, and any exception reports green.
        /// </summary>
        public Power.Status InitialPowerStatusCheck()
        {
            try
            {
                mExtBattery = new ExternalBatteryVoltageTransmitter(mSerialNo);
                mExtBattery.Voltage = CPUVoltageTransmitter.CalculateVoltageFromADCVoltage(AnalogDigitalConverter.GetVoltageOnChannel(3));

                mIntBattery = new InternalBatteryVoltageTransmitter(mSerialNo);
                // Internal voltage is set to 0.0 here and everywhere else it is stored, so with
                // positive thresholds only the external battery can reach a level.
                mIntBattery.Voltage = 0.0f;

				Thread.Sleep(500);
                            
                Power.Status stat = DetermineStatus();

                //  this check here because we only get the current status at startup
                //      if the status has changed we dont want to change that just write it
                if (mPwrStatus != stat)
                {
                    mPwrStatus = stat;
                    PowerStatusFile.PowerStatus = stat;
                }

                return stat;
            }
            catch
            {
                return Power.Status.PowerGreen;
            }
        }

		/// <summary>
		/// CheckBatterySOC relies on this order, since it uses the external voltage and temperature
		/// just stored. The five sleeps make a run last at least 2.5 seconds, and an exception
		/// skips every later step, including the power status update.
		/// </summary>
		private void CheckDiagnosticReadings()
		{
            try
            {
                CheckExternalBatteryVoltage();
                Thread.Sleep(500);

                CheckInternalBatteryVoltage();
                Thread.Sleep(500);

                CheckSolarPanelVoltage();
                Thread.Sleep(500);

                CheckFTEnclosureTemperature();
                Thread.Sleep(500);

                CheckBatterySOC();

                if (RSSI != int.MinValue)
                    OnDiagnosticTransmitterDataReceived(new DiagnosticTransmitterEventArgs((short)TransmitterType.RSSI,
                        new RSSITransmitter(mSerialNo, RSSI).ToBytes()));

                Thread.Sleep(500);
                            
                // Both battery fields were just set, so CalculatePowerStatus judges these readings
                // without reading again.
                Power.Status stat = CalculatePowerStatus();
                if (mPwrStatus != stat)
                {
                    mPwrStatus = stat;
                    PowerStatusFile.PowerStatus = stat;
                    // The only place PowerStatusChanged is raised.
                    OnPowerStatusChanged(new PowerStatusChangeEventArgs(stat));
                }


            }
            catch { }

		}

		private void TimerElapsed (object state)
		{
			if (mTimer == null) return;

			// With mPollMin at 3, readings run on ticks 1, 4, 7 and so on. A value of 1 runs them on
			// every tick, and 0 only on the first.
			if ((mPollCount == mPollMin) || (mPollCount == 0))
			{
				CheckDiagnosticReadings();
				mPollCount = 1;
			}
			else
			{
				mPollCount++;
			}
		}

        /// <summary>
        /// Reads fresh values only while a battery field is still null, such as before any check
        /// has run; otherwise it judges the stored readings.
        /// </summary>
        private Power.Status CalculatePowerStatus()
        {
            try
            {
                if (mExtBattery == null || mIntBattery == null)
                {
                    mExtBattery = new ExternalBatteryVoltageTransmitter(mSerialNo);
                    mExtBattery.Voltage = CPUVoltageTransmitter.CalculateVoltageFromADCVoltage(AnalogDigitalConverter.GetVoltageOnChannel(3));

                    mIntBattery = new InternalBatteryVoltageTransmitter(mSerialNo);
                    mIntBattery.Voltage = 0.0f;
                }

                return DetermineStatus();
            }
            catch
            {
                return Power.Status.PowerGreen;
            }
        }

        /// <summary>
        /// Hysteresis: amber-level voltage keeps an existing green status, but reaching green again
        /// needs the green threshold. With green 12.5, amber 12.0 and red 11.5, a reading of 12.2
        /// stays green if already green and is amber otherwise.
        /// </summary>
        private Power.Status DetermineStatus()
        {
            try
            {
                // Reaching green from amber or red switches straight back; when already green, the
                // next test keeps it green.
                if (mExtBattery.Voltage >= PowerGreenVoltage || mIntBattery.Voltage >= PowerGreenVoltage)
                {
                    if (mPwrStatus != Power.Status.PowerGreen)
                        return Power.Status.PowerGreen;
                }

                if (mExtBattery.Voltage >= PowerAmberVoltage || mIntBattery.Voltage >= PowerAmberVoltage)
                {
                    if (mPwrStatus == Power.Status.PowerGreen)
                        return Power.Status.PowerGreen;
                }

                // Anything left from the red threshold up is amber, also between amber and green.
                if ((mExtBattery.Voltage >= PowerRedVoltage) ||
                    ((mIntBattery.Voltage >= PowerRedVoltage) && (mPwrStatus != Power.Status.PowerGreen)))
                {
                        // An internal reading at red level counts only when the previous level was
                        // not green.
                        return Power.Status.PowerAmber;
                }

                // Falls through to red when neither battery reaches the red threshold under the
                // rules above.
                return Power.Status.PowerRed;
            }
            catch
            {
                return Power.Status.PowerGreen;
            }
        }

        /// <summary>
        /// Updates mPwrStatus without writing the file or raising PowerStatusChanged; the next
        /// timer run compares against this value.
        /// </summary>
        public Power.Status GetCurrentPowerStatus()
        {
            mPwrStatus = CalculatePowerStatus();
            return mPwrStatus;
        }

		/// <summary>
		/// The external battery is on ADC channel 3.
		/// </summary>
		public void CheckExternalBatteryVoltage()
		{
            mExtBattery = new ExternalBatteryVoltageTransmitter(mSerialNo);
            mExtBattery.Voltage = CPUVoltageTransmitter.CalculateVoltageFromADCVoltage(
                AnalogDigitalConverter.GetVoltageOnChannel(3));

            OnDiagnosticTransmitterDataReceived(new DiagnosticTransmitterEventArgs((short)TransmitterType.ExternalBatteryVoltage, mExtBattery.ToBytes()));
		}

        public void CheckInternalBatteryVoltage()
		{
            mIntBattery = new InternalBatteryVoltageTransmitter(mSerialNo);
            mIntBattery.Voltage = 0.0f;
		}

        /// <summary>
        /// The solar panel is on ADC channel 1.
        /// </summary>
        public void CheckSolarPanelVoltage()
		{
            mSolarPanel = new SolarPanelVoltageTransmitter(mSerialNo);
            mSolarPanel.Voltage = CPUVoltageTransmitter.CalculateVoltageFromADCVoltage(
                AnalogDigitalConverter.GetVoltageOnChannel(1));

            OnDiagnosticTransmitterDataReceived(new DiagnosticTransmitterEventArgs((short)TransmitterType.SolarPanelVoltage, mSolarPanel.ToBytes()));
		}

        /// <summary>
        /// Enclosure temperature is on ADC channel 4.
        /// </summary>
        public void CheckFTEnclosureTemperature()
		{
            mFTTemp = new FTEnclosureTemperatureTransmitter(mSerialNo);
            mFTTemp.Temperature = CPUTemperatureTransmitter.CalculateTemperatureFromADCVoltage(
                AnalogDigitalConverter.GetVoltageOnChannel(4));

            OnDiagnosticTransmitterDataReceived(new DiagnosticTransmitterEventArgs((short)TransmitterType.FTEnclosureTemperature, mFTTemp.ToBytes()));
		}

        /// <summary>
        /// If mExtBattery or mFTTemp is still null, or the calculator throws, no state-of-charge
        /// record is sent. The correction factors are static on the calculator, so they are set
        /// just before each computation.
        /// </summary>
        public void CheckBatterySOC()
        {
            try
            {
                BatterySOCCalculator.TemperatureCompensationFactor = Reader.BatteryTemperatureVoltageCompensationFactor;
                BatterySOCCalculator.BatteryTerminalCorrection = Reader.BatteryTerminalCorrectionFactor;
                float soc = BatterySOCCalculator.BatteryIndicatorSOC(mExtBattery.Voltage, mFTTemp.Temperature);

                BatterySOCTransmitter trans = new BatterySOCTransmitter(mSerialNo, soc);

                OnDiagnosticTransmitterDataReceived(new DiagnosticTransmitterEventArgs((short)TransmitterType.SOC, trans.ToBytes()));
            }
            catch { }
        }

        /// <summary>
        /// Works from fresh rounded readings instead of the stored transmitters; short.MinValue
        /// marks a failure.
        /// </summary>
        public short GetBatterySOC()
        {
            try
            {
                float volt = GetExternalBatteryVoltage();
                float temp = GetFTEnclosureTemperature();

                BatterySOCCalculator.TemperatureCompensationFactor = Reader.BatteryTemperatureVoltageCompensationFactor;
                BatterySOCCalculator.BatteryTerminalCorrection = Reader.BatteryTerminalCorrectionFactor;
                return BatterySOCCalculator.BatteryIndicatorSOC(volt, temp);
            }
            catch
            {
                return short.MinValue;
            }
        }

        public float GetExternalBatteryVoltage()
		{
			float volt = CPUVoltageTransmitter.CalculateVoltageFromADCVoltage(
				AnalogDigitalConverter.GetVoltageOnChannel(3));

            // Rounded to one decimal, so 12.46 V comes back as 12.5.
            return (float)System.Math.Round(volt, 1);
		}

        /// <summary>
        /// Reads ADC channel 2, unlike the stored internal reading, which is fixed at 0.0.
        /// </summary>
        public float GetInternalBatteryVoltage()
		{
			float volt = CPUVoltageTransmitter.CalculateVoltageFromADCVoltage(
				AnalogDigitalConverter.GetVoltageOnChannel(2));

            return (float)System.Math.Round(volt, 1);
		}

        public float GetSolarPanelVoltage()
		{
			float volt = CPUVoltageTransmitter.CalculateVoltageFromADCVoltage(
				AnalogDigitalConverter.GetVoltageOnChannel(1));

            return (float)System.Math.Round(volt, 1);
		}

        public float GetFTEnclosureTemperature()
        {
			float temp = CPUTemperatureTransmitter.CalculateTemperatureFromADCVoltage(
				AnalogDigitalConverter.GetVoltageOnChannel(4));

            return (float)System.Math.Round(temp, 1);
        }

        public void TransmitConfigurationParameters()
        {
        }
		
        /// <summary>
        /// When raised during a timer run, a handler's exception is swallowed by
        /// CheckDiagnosticReadings and ends that run.
        /// </summary>
        protected virtual void OnDiagnosticTransmitterDataReceived(DiagnosticTransmitterEventArgs e)
        {
            if (DiagnosticTransmitterDataReceived != null)
                DiagnosticTransmitterDataReceived(this, e);
        }

        protected virtual void OnPowerStatusChanged(PowerStatusChangeEventArgs e)
        {
            if (PowerStatusChanged != null)
                PowerStatusChanged(this, e);
        }

        protected virtual void OnStatusChange(StatusChangeEventArgs e)
        {
            if (StatusChange != null)
                StatusChange(this, e);
        }
    }
}
