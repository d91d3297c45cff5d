/*
 * Runs a field unit by tying together a diagnostic controller, a data receipt controller, a
 * transmission controller and a data logging controller, and relaying their events to its own
 * public events, most of them only while DisplayOverview is true. Start brings the parts up in a
 * fixed order: diagnostics, transmission, logger, then a blocking wait for time synchronization,
 * and only after that the receiver. Readings from the receiver, the transmission link and
 * diagnostics are logged, then sent on through the transmission controller; while
 * mHasBeenDisconnected is set, live readings are only logged. After a reconnect or time response,
 * CheckForDowntimeData resends what the logger holds. Power status reports drive a persisted
 * power-save counter that decides when to suspend the CPU. Incoming data feeds a counter that
 * pulses the watchdog pin.
 */
using System.Threading;
using System;
using Velbero.FT;

using Velbero.FT.Analog.Output;
using Velbero.FT.Configuration;
using Velbero.FT.CPU;
using Velbero.FT.CPU.LED;
using Velbero.FT.CPU.Power;
using Velbero.FT.CPU.SwitchControl;

using Velbero.FT.Data;
using Velbero.FT.Diagnostics;
using Velbero.FT.Diagnostics.Power;
using Velbero.FT.Modem;
using Velbero.FT.MODBUS;
using Velbero.FT.Receiver;
using Velbero.FT.Transmission;
using Velbero.FT.Transmitters;

using Velbero.FT.Zystem;
using Velbero.FT.Application.Commands;
using Velbero.FT.Application.Commands.Gateway;
using Velbero.MODBUS;



namespace Velbero.FT
{
    /// <summary>
    /// Owns one instance of each sub-controller, creating each lazily in its Init method, and
    /// re-raises their events as its own so a host subscribes in one place.
    /// </summary>
    public class FieldTransceiver
    {
        #region Event Handlers


        //Transmitter data received event
        public event TransmitterDataEventHandler TransmitterDataReceived;
        /// <summary>
        /// Each On method below raises its event only when it has at least one subscriber; with
        /// none, the call does nothing. Whether DisplayOverview gates the raise is decided by the
        /// callers, not here.
        /// </summary>
        protected virtual void OnTransmitterDataReceived(TransmitterDataEventArgs e)
        {
            if (TransmitterDataReceived != null)
            {
                TransmitterDataReceived(this, e);
            }
        }

        //Transmitter data transmitted event
        public event TransmitterDataEventHandler TransmitterDataTransmitted;
        protected virtual void OnTransmitterDataTransmitted(TransmitterDataEventArgs e)
        {
            if (TransmitterDataTransmitted != null)
            {
                TransmitterDataTransmitted(this, e);
            }
        }

        //MODBUS request sent event 
        public event MODBUSRequestEventHandler MODBUSRequestSent;
        protected virtual void OnMODBUSRequestSent(MODBUSRequestEventArgs e)
        {
            if (MODBUSRequestSent != null)
            {
                MODBUSRequestSent(this, e);
            }
        }

        //MODBUS request received event
        public event MODBUSRequestEventHandler MODBUSRequestReceived;
        /// <summary>
        /// Called for every MODBUS request from the transmission controller, with no
        /// DisplayOverview check, unlike OnMODBUSRequestSent.
        /// </summary>
        protected virtual void OnMODBUSRequestReceived(MODBUSRequestEventArgs e)
        {
            if (MODBUSRequestReceived != null)
            {
                MODBUSRequestReceived(this, e);
            }
        }

        //MODBUS data received event
        public event MODBUSTransmitterDataAvailableEventHandler MODBUSDataReceived;
        protected virtual void OnMODBUSDataReceived(MODBUSTransmitterDataAvailableEventArgs e)
        {
            if (MODBUSDataReceived != null)
            {
                MODBUSDataReceived(this, e);
            }
        }

        //Activate the watchdog event
        public event ActivateWatchdogEventHandler ActivateWatchdog;
        protected virtual void OnActivateWatchdog(EventArgs e)
        {
            if (ActivateWatchdog != null)
            {
                ActivateWatchdog(this, e);
            }
        }

        //Status change event
        public event StatusChangeEventHandler StatusChange;
        protected virtual void OnStatusChange(StatusChangeEventArgs e)
        {
            if (StatusChange != null)
            {
                StatusChange(this, e);
            }
        }

        //LEDs changed
        public event LEDChangedEventHandler LEDChanged;
        /// <summary>
        /// The receiver and transmission controllers forward LED changes without a DisplayOverview
        /// check; only EnterPowerSaveMode gates its own LED report on it.
        /// </summary>
        protected virtual void OnLEDChanged(LEDChangedEventArgs e)
        {
            if (LEDChanged != null)
            {
                LEDChanged(this, e);
            }
        }

        //Analog output value change 
        public event AnalogOutputChannelValueChange AnalogOutputValueChanged;
        /// <summary>
        /// Raised for every analog output change from the transmission controller, with no
        /// DisplayOverview check.
        /// </summary>
        protected virtual void OnAnalogOutputValueChanged(AnalogOutputChannelValueChangeEventArgs e)
        {
            if (AnalogOutputValueChanged != null)
            {
                AnalogOutputValueChanged(this, e);
            }
        }

        #endregion
        #region Private Member Variables

        /// <summary>
        /// Created by the constructor, so the public diagnostic getters and the RSSI handler can
        /// use it even when diagnostics are not started.
        /// </summary>
        protected DiagnosticController mDiagMngr;

        /// <summary>
        /// One-shot stay-awake timer armed by PowerStatusChange on the last PowerAmber of a cycle
        /// and disposed on PowerGreen.
        /// </summary>
        protected Timer mPowerSaveTimer;
        protected TimerCallback mPowerSaveTimerCallback;

        /// <summary>
        /// Stays null until Start has finished waiting for time synchronization; Stop and the
        /// DisplayOverview setter check for null.
        /// </summary>
        protected DataReceiptController mReceiver;
        protected DataTransmissionController mTransmission;

        protected DataLoggingController mDataLogger;

        /// <summary>
        /// Counts readings between watchdog pulses; ResetWatchdogPin resets it to 0 after each
        /// pulse.
        /// </summary>
        short mWatchdogCount = 0;

        /// <summary>
        /// Set true by Start after COM3 is switched on.
        /// </summary>
        public bool IsOn = false;
        public bool IsInPowerSaveMode = false;

        /// <summary>
        /// Start polls this flag while event handlers set it. Once true it is never set back to
        /// false, and diagnostic readings are dropped until it is.
        /// </summary>
        public bool IsTimeSynchronized = false;

        private bool mDisplayOverview = false;
        private bool mAnalogChannelViewDisplay = false;
        /// <summary>
        /// Set by the ResetModem event. Only the constructor sets it false, so once set it stops
        /// every watchdog pulse that goes through ResetWatchdogPin or PulseWatchdogPinOn.
        /// </summary>
        private bool mReset = false;
        /// <summary>
        /// Set on a disconnect and cleared by CheckForDowntimeData; while true, live readings from
        /// the receiver and transmission link are logged but not sent.
        /// </summary>
        private bool mHasBeenDisconnected = false;

        #endregion

        public FieldTransceiver()
        {
            // All LEDs are switched on at construction; EnterPowerSaveMode later turns them all
            // off except LED 8.
            LEDController.ChangeLEDStatusAll(true);

            IsOn = false;
            IsInPowerSaveMode = false;
            IsTimeSynchronized = false;
            mHasBeenDisconnected = false;

            // Creating the diagnostic controller here means mDiagMngr exists even when Start skips
            // diagnostics because RunFTDiagnostics is off.
            InitDiagnosticController();

            mReset = false;
        }

        #region Public Methods

        public void Dispose()
        {
        }

        /// <summary>
        /// Setting this pushes the value into whichever controllers already exist; controllers
        /// created later copy it in their Init method, so it can be set before or after Start.
        /// </summary>
        public bool DisplayOverview
        {
            get
            {
                return mDisplayOverview;
            }
            set
            {
                mDisplayOverview = value;

                if (mReceiver != null)
                {
                    mReceiver.DisplayOverview = value;
                }

                if (mTransmission != null)
                {
                    mTransmission.DisplayOverview = value;
                }
            }
        }

        /// <summary>
        /// Only the transmission controller uses this flag; InitTransmissionController copies it at
        /// creation, and the setter forwards later changes.
        /// </summary>
        public bool AnalogChannelViewDisplay
        {
            get
            {
                return mAnalogChannelViewDisplay;
            }
            set
            {
                mAnalogChannelViewDisplay = value;

                if (mTransmission != null)
                {
                    mTransmission.AnalogChannelViewDisplay = mAnalogChannelViewDisplay;
                }
            }
        }

        //Startup
        public void Start()
        {
            // Any exception aborts the remaining steps of startup and is only written to the debug
            // log, so a failure part way leaves later controllers uncreated.
            try
            {
                if (DisplayOverview)
                {
                    OnStatusChange(new StatusChangeEventArgs(FieldTransceiverStatus.Startup, DateTime.UtcNow));
                }

                // COM3 is switched on before any controller is created.
                Velbero.FT.CPU.SwitchControl.SwitchController.SwitchOnCOM3();

                IsOn = true;

                if (Reader.RunFTDiagnostics)
                {
                    // InitDiagnosticController has already run in the constructor, so this call
                    // creates nothing new and adds no second set of handlers unless that first
                    // attempt failed.
                    InitDiagnosticController();
                    // Can suspend the CPU through EnterPowerSaveMode before the transmission
                    // controller exists; Stop copes with that because it checks each controller
                    // for null.
                    CheckInitialPowerStatus();
                    mDiagMngr.Start();
                }
                else
                {
                    if (DisplayOverview)
                    {
                        OnStatusChange(new StatusChangeEventArgs(FieldTransceiverStatus.DisablingDiagnosticController, DateTime.UtcNow));
                    }
                }
                    
                // The transmission controller has to exist before StartTransmissionController and
                // before any diagnostic reading arrives. It is also where the master's
                // GatewayTimeResponse, which ends the time-sync wait below, comes in.
                InitTransmissionController();

                // Start switches the long-distance modem on only when it is configured to stay on;
                // Stop switches it off under the same condition.
                if (Reader.LDModemAlwaysOn)
                {
                    Velbero.FT.CPU.SwitchControl.SwitchController.SwitchOnLDModem();
                }

                InitDataLoggingController();

                FTDebug.WriteLine("FieldTransceiver.Start() : SUCCESS : data log controller initiated");

                // If we don't have time, don't boot up the rest of the app
                if (StartTransmissionController() == false)
                {
                    FTDebug.WriteLine("FieldTransceiver.Start() : FAILURE : TransmissionController not started");
                }
                else
                {
                    FTDebug.WriteLine("FieldTransceiver.Start() : SUCCESS : TransmissionController started");
                }

                // Start blocks here, polling once a second, until a GatewayTimeResponse from the master
                // sets the clock or the transmission controller raises
                // TimeSynchronizationNotRequired. If neither ever happens, Start never returns and
                // the receive controller is never created. The wait still runs when
                // StartTransmissionController returned false.
                while (IsTimeSynchronized == false)
                {
                    System.Threading.Thread.Sleep(1000);
                }

                FTDebug.WriteLine("FieldTransceiver.Start() : SUCCESS : Time Synchronized");

                // Runs once the clock is set, so the consolidation uses a synchronized UTC time.
                mDataLogger.ConsolidateLogFiles(DateTime.UtcNow);

                // The receiver is created only after the time sync. Until then mReceiver is null,
                // and an MPFChangeActiveWell command arriving from the master would fail inside
                // the try block of the command handler.
                InitReceiveController();

                FTDebug.WriteLine("FieldTransceiver.Start() : SUCCESS : receive controller initiated");

                // Called right after creation; InitReceiveController does not start the receiver.
                mReceiver.Start();

            }
            catch (Exception exp)
            {
                FTDebug.WriteLine("FieldTransceiver.Start() : EXCEPTION : " + exp.Message);
            }
        }

        //Stop reading, transmitting etc
        public void Stop()
        {
            // Errors from switching the modem or stopping a controller are swallowed. The data
            // logger and diagnostic controller are not stopped here.
            try
            {
                if (Reader.LDModemAlwaysOn)
                {
                    Velbero.FT.CPU.SwitchControl.SwitchController.SwitchOffLDModem();
                }

                if (mReceiver != null)
                {
                    mReceiver.Stop();
                }
                if (mTransmission != null)
                {
                    mTransmission.Stop();
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Pulses once every 11 calls: with the count at 0, calls 1 to 10 raise it to 10, and call
        /// 11 sees 10, pulses the pin and resets it to 0. The pulse itself is skipped inside
        /// PulseWatchdogPinOn when mReset is set.
        /// </summary>
        private void ResetWatchdogPin()
        {
            try
            {
                if (mWatchdogCount >= 10)
                {
                    PulseWatchdogPinOn();
                    mWatchdogCount = 0;
                }
                else
                {
                    mWatchdogCount++;
                }
            }
            catch
            {
            }
        }

        #endregion

        /// <summary>
        /// Diagnostic Controller allows us to check external battery, solar panel voltage, internal battery and enclosure temperature
        /// </summary>
        #region Diagnostic Controller

        private void InitDiagnosticController()
        {
            // Failures while creating or wiring the controller are swallowed, leaving mDiagMngr
            // null or partly wired.
            try
            {
                // The null check makes this safe to call twice, as the constructor and Start both
                // do, without duplicate handlers.
                if (mDiagMngr == null)
                {
                    mDiagMngr = new DiagnosticController();
                    mDiagMngr.DiagnosticTransmitterDataReceived += new DiagnosticTransmitterDataEventHandler(mDiagMngr_DiagnosticTransmitterDataReceived);
                    mDiagMngr.PowerStatusChanged += new PowerStatusChangeEventHandler(mDiagMngr_PowerStatusChanged);
                    mDiagMngr.StatusChange += new StatusChangeEventHandler(mDiagMngr_StatusChange);
                }
            }
            catch
            {
            }
        }

        //mDiagMngr Events
        private void mDiagMngr_DiagnosticTransmitterDataReceived(object sender, DiagnosticTransmitterEventArgs e)
        {
            // Readings that arrive before the first time synchronization are dropped entirely,
            // neither logged nor sent.
            if (IsTimeSynchronized)
            {
                try
                {
                    // A logging failure is swallowed so the reading is still transmitted.
                    LogDataReading(e.TransmitterData);
                }
                catch
                {
                }

                // Unlike receiver readings, diagnostic readings are sent even while
                // mHasBeenDisconnected is set.
                mTransmission.TransmitReading(e.TransmitterType, e.TransmitterData);

                if (DisplayOverview)
                {
                    OnTransmitterDataTransmitted(new TransmitterDataEventArgs(e.TransmitterType, e.TransmitterData));
                }
            }
        }

        private void mDiagMngr_PowerStatusChanged(object sender, PowerStatusChangeEventArgs e)
        {
            // A false result from PowerStatusChange means the unit must suspend now.
            if (!PowerStatusChange(e.Status))
            {
                EnterPowerSaveMode();
            }
        }

        private void mDiagMngr_StatusChange(object sender, StatusChangeEventArgs e)
        {
            if (DisplayOverview)
            {
                OnStatusChange(e);
            }
        }

        #endregion

        #region Power Management

        /// <summary>
        /// Runs once during Start, before diagnostics start, so the unit can suspend at once if
        /// power is already low.
        /// </summary>
        private void CheckInitialPowerStatus()
        {
            try
            {
                if (DisplayOverview)
                {
                    OnStatusChange(new StatusChangeEventArgs(FieldTransceiverStatus.CheckingBatteryVoltages, DateTime.Now));
                }

                // InitialPowerStatusCheck supplies the status that PowerStatusChange turns into a
                // stay-on or suspend decision.
                if (!PowerStatusChange(mDiagMngr.InitialPowerStatusCheck()))
                {
                    EnterPowerSaveMode();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns true to stay on and false to suspend. Unknown statuses and any exception also
        /// return true, so a failed record read or write never suspends the unit by itself.
        /// </summary>
        protected virtual bool PowerStatusChange(Velbero.FT.Diagnostics.Power.Status status)
        {
            int powerSaveTimerIntervalPeriod = 0;
            short powerSaveConfigInterval = 0;
            short powerSaveCount = 0;

            try
            {
                switch (status)
                {
                    case Velbero.FT.Diagnostics.Power.Status.PowerGreen:

                        // PowerGreen and PowerRed both clear the stored count, so the next PowerAmber
                        // sequence starts from the beginning. PowerGreen also cancels a stay-awake
                        // timer that a PowerAmber armed, as power save is no longer due.
                        PowerSaveCountRecord.Delete();
                        if (mPowerSaveTimer != null)
                        {
                            mPowerSaveTimer.Dispose();
                        }
                        return true;

                    case Velbero.FT.Diagnostics.Power.Status.PowerAmber:

                        // The configured number of PowerAmber checks per cycle, compared below
                        // with the stored count.
                        powerSaveConfigInterval = Reader.PowerSaveIntervalMode;
                        powerSaveCount = PowerSaveCountRecord.ReadPowerSaveIntervalCount();

                        // The power-save schedule runs as a persistent counter. Each PowerAmber
                        // below the configured count increments it and returns false, so the
                        // caller suspends at once. When the counter reaches the configured value,
                        // the unit stays awake for PowerSaveOnTimeOut minutes and the counter
                        // restarts at 1. For example, with PowerSaveIntervalMode 3 the PowerAmber
                        // checks go: count 1 suspends and writes 2, count 2 suspends and writes 3,
                        // count 3 arms the timer, writes 1 and stays on.
                        if (powerSaveConfigInterval == powerSaveCount)
                        {
                            // Minutes to milliseconds: a PowerSaveOnTimeOut of 5 gives 5 * 60 *
                            // 1000 = 300000 ms.
                            powerSaveTimerIntervalPeriod = Reader.PowerSaveOnTimeOut * 60 * 1000;
                            mPowerSaveTimerCallback = new TimerCallback(PowerSaveTimerElapsed);
                            // The timer is reassigned here and disposed when the status is PowerGreen again. On
                            // expiry it calls EnterPowerSaveMode on a thread-pool thread.
                            mPowerSaveTimer = new Timer(mPowerSaveTimerCallback, null, powerSaveTimerIntervalPeriod, 0);
                            // Restarting the stored count at 1 begins the next cycle at its first
                            // suspending check.
                            PowerSaveCountRecord.WritePowerSaveIntervalCount(1);
                            return true;
                        }
                        else
                        {
                            // A lower count means this check suspends the unit; the incremented
                            // count is stored so the next check after resume advances the cycle.
                            powerSaveCount++;
                            PowerSaveCountRecord.WritePowerSaveIntervalCount(powerSaveCount);
                            return false;
                        }

                    case Velbero.FT.Diagnostics.Power.Status.PowerRed:

                        // Clearing the count means the next PowerAmber after recovery begins a
                        // fresh cycle; red power always suspends.
                        PowerSaveCountRecord.Delete();
                        return false;

                    default:

                        return true;
                }
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Thread-pool callback for mPowerSaveTimer; it suspends the unit after the stay-awake
        /// period with no further power check.
        /// </summary>
        protected void PowerSaveTimerElapsed(object stateObj)
        {
            EnterPowerSaveMode();
        }

        /// <summary>
        /// Errors in any step are swallowed, so a failure part way can leave IsInPowerSaveMode true
        /// without the CPU being suspended.
        /// </summary>
        protected void EnterPowerSaveMode()
        {
            try
            {
                IsInPowerSaveMode = true;

                // Receive and transmit are stopped before the CPU is suspended.
                Stop();                                                               //End recv/tran+resource release
                // Called on SwitchController directly, so this pulse happens even when mReset is
                // set, unlike PulseWatchdogPinOn.
                Velbero.FT.CPU.SwitchControl.SwitchController.PulseOnWatchdogPin(1500);//pulse watchdog on for 1.5 secs.

                // Only LED 8 is left lit to mark power save; the LEDChanged report below covers
                // just that LED.
                LEDController.ChangeLEDStatusAll(false);
                LEDController.ChangeLEDStatus(8, true);

                if (DisplayOverview)
                {
                    OnLEDChanged(new LEDChangedEventArgs((short)8, true));
                }
                
                Velbero.FT.Core.CPUSuspend.SetSystemToSuspend();
                // Runs when SetSystemToSuspend returns, so the CPU suspend state is reset right
                // after wake-up.
                ResumeFromPowerSave();
            }
            catch
            {
            }
        }

        protected void ResumeFromPowerSave()
        {
            Velbero.FT.Core.CPUSuspend.Reset();
        }

        #endregion

        #region Data Logger

        /// <summary>
        /// Handlers and configuration flags are set only on first creation, while Start and the
        /// connected flag are applied on every call.
        /// </summary>
        private void InitDataLoggingController()
        {
            if (mDataLogger == null)
            {
                mDataLogger = new DataLoggingController();
                mDataLogger.DowntimeReadingTransmit += new Velbero.FT.Data.DowntimeReadingTransmitEventHandler(mDataLogger_DowntimeReadingTransmit);
                mDataLogger.DowntimeDataTransmitted += new Velbero.FT.Data.DowntimeDataTransmittedEventHandler(mDataLogger_DowntimeDataTransmitted);
                mDataLogger.IsDataLogRequired = Reader.DataLoggerOn;
                mDataLogger.IsDataBufferRequired = Reader.DataBufferingOn;
                mDataLogger.IsGateway = Reader.IsEthernetGateway;
            }

            mDataLogger.Start();
            // Marked connected at startup; mTransmission_Disconnected sets it false.
            mDataLogger.IsCurrentlyConnected = true;
        }

        /// <summary>
        /// Callers wrap this in try blocks; with no logger created yet it throws instead of
        /// skipping the reading.
        /// </summary>
        private void LogDataReading(byte[] reading)
        {
            // The reading is kept only when the logger reports that logging is required.
            if (mDataLogger.DataLoggingRequired)
            {
                mDataLogger.AddReading(reading);
            }
        }

        /// <summary>
        /// Raised by the logger for each buffered reading while TransmitDowntimeData resends a
        /// downtime window.
        /// </summary>
        private void mDataLogger_DowntimeReadingTransmit(object sender, Velbero.FT.Data.DowntimeReadingTransmitEventArgs e)
        {
            // Uses the overload without a transmitter type; the type in the event args is used
            // only for the local transmitted event.
            mTransmission.TransmitReading(e.TransmitterData);

            if (DisplayOverview)
            {
                OnTransmitterDataTransmitted(new TransmitterDataEventArgs(e.TransmitterType, e.TransmitterData));
            }
        }

        private void mDataLogger_DowntimeDataTransmitted(object sender, EventArgs e)
        {
            // Ends the transfer that CheckForDowntimeData started by setting this flag true.
            mDataLogger.TransferringDowntimeData = false;

            if (DisplayOverview)
            {
                OnStatusChange(new StatusChangeEventArgs(FieldTransceiverStatus.DowntimeDataTransmitted, DateTime.Now));
            }
        }

        #endregion

        #region Receive Controller

        /// <summary>
        /// Start calls this after time synchronization. The null check keeps repeat calls from
        /// creating a second receiver or adding duplicate handlers, and configuration is applied
        /// only on first creation.
        /// </summary>
        public void InitReceiveController()
        {
            if (mReceiver == null)
            {
                mReceiver = new DataReceiptController();
                mReceiver.TransmitterDataReceived += new TransmitterDataEventHandler(mReceiver_TransmitterDataReceived);
                mReceiver.BufferedTransmitterDataReceived += new TransmitterDataEventHandler(mReceiver_BufferedTransmitterDataReceived);
                mReceiver.ApplicationCommandDataReceived += new ApplicationCommandDataEventHandler(mReceiver_ApplicationCommandDataReceived);
                mReceiver.StatusChange += new StatusChangeEventHandler(mReceiver_StatusChange);
                mReceiver.MODBUSDataReceived += new MODBUSTransmitterDataAvailableEventHandler(mReceiver_MODBUSDataReceived);
                mReceiver.MODBUSRequestSent += new MODBUSRequestEventHandler(mReceiver_MODBUSRequestSent);
                mReceiver.LEDChanged += new LEDChangedEventHandler(mReceiver_LEDChanged);
                mReceiver.HasUniversal = Reader.HasUniversal;

                // The flag is set only for master mode and never set to false here, so other modes
                // leave the receiver's default.
                if (Reader.MODBUSMode == Mode.Master)
                {
                    mReceiver.IsModbusMaster = true;
                }

                mReceiver.LongDistanceModem = Reader.LDReceiveModemModel;
                mReceiver.ExternalDevice = Reader.ExternalSerialDevice;
                mReceiver.DisplayOverview = DisplayOverview;
            }
        }

        /// <summary>
        /// LED changes are forwarded whether or not DisplayOverview is set.
        /// </summary>
        private void mReceiver_LEDChanged(object sender, LEDChangedEventArgs e)
        {
            OnLEDChanged(e);
        }

        private void mReceiver_StatusChange(object sender, StatusChangeEventArgs e)
        {
            if (DisplayOverview)
            {
                OnStatusChange(e);
            }
        }

        /// <summary>
        /// Readings from the local receiver: each pulses the watchdog counter, is logged, and is
        /// sent on only while connected. All errors are swallowed so a bad reading cannot stop
        /// later ones.
        /// </summary>
        private void mReceiver_TransmitterDataReceived(object sender, TransmitterDataEventArgs e)
        {
            try
            {
                if (!mReset)
                {
                    ResetWatchdogPin(); //watchdog pin
                }

                try
                {
                    LogDataReading(e.TransmitterData);
                }
                catch
                {
                };

                // While disconnected the reading is kept only in the log; CheckForDowntimeData
                // resends it from there later.
                if (!mHasBeenDisconnected)
                {
                    mTransmission.TransmitReading(e.TransmitterType, e.TransmitterData);

                    if (DisplayOverview)
                    {
                        OnTransmitterDataReceived(e);
                        OnTransmitterDataTransmitted(e);
                    }
                }
                else
                {
                    // Only the received event is raised here because nothing was sent.
                    if (DisplayOverview)
                    {
                        OnTransmitterDataReceived(e);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Buffered readings are sent even while mHasBeenDisconnected is set, and they do not count
        /// toward the watchdog.
        /// </summary>
        private void mReceiver_BufferedTransmitterDataReceived(object sender, TransmitterDataEventArgs e)
        {
            try
            {
                try
                {
                    LogDataReading(e.TransmitterData);
                }
                catch
                {
                };

                // MODBUS readings go through a separate transmit method; all other types use the
                // overload that takes no type.
                if (e.TransmitterType == (short)TransmitterType.MODBUS)
                {
                    mTransmission.TransmitMODBUSReading(e.TransmitterData);
                }
                else
                {
                    mTransmission.TransmitReading(e.TransmitterData);
                }

                if (DisplayOverview)
                {
                    OnTransmitterDataTransmitted(e);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// There is no try block here, so an error parsing or answering a command propagates back
        /// to the receiver that raised the event.
        /// </summary>
        private void mReceiver_ApplicationCommandDataReceived(object sender, TransmitterDataEventArgs e)
        {
            // Any application data counts toward the watchdog, even data whose type is ignored
            // below.
            if (!mReset)
            {
                ResetWatchdogPin(); //watchdog pin
            }

            // Only this transmitter type is parsed as a command; data of other types is ignored
            // after the watchdog step.
            if (e.TransmitterType == (short)237)
            {
                FTGCommand cmd = new FTGCommand(e.TransmitterData);

                switch (cmd.CommandType)
                {
                    // Both this case and FieldTransceiverNameSend report ConnectionConfirmed;
                    // other command types fall through the switch with no action.
                    case ApplicationCommandType.ConnectionConfirmation:

                        if (DisplayOverview)
                        {
                            OnStatusChange(new StatusChangeEventArgs(FieldTransceiverStatus.ConnectionConfirmed, DateTime.Now));
                        }
                        break;

                    case ApplicationCommandType.FieldTransceiverNameSend:

                        if (DisplayOverview)
                        {
                            OnStatusChange(new StatusChangeEventArgs(FieldTransceiverStatus.ConnectionConfirmed, DateTime.Now));
                        }
                        break;

                    case ApplicationCommandType.GatewayTimeRequest:

                        if (DisplayOverview)
                        {
                            OnStatusChange(new StatusChangeEventArgs(FieldTransceiverStatus.MasterTimeRequestReceived, DateTime.Now));
                        }

                        // The reply goes back through the receiver rather than the transmission
                        // controller, which is where TimeRequest is answered.
                        FTGMasterTimeResponseCommand masterTimeResponse = new FTGMasterTimeResponseCommand((short)0);

                        byte[] masterTimeResponseBytes = masterTimeResponse.ToBytes();
                        mReceiver.TransmitApplicationResponse(masterTimeResponseBytes);

                        if (DisplayOverview)
                        {
                            // The reply is reported with transmitter type 19 rather than the
                            // incoming type.
                            OnTransmitterDataTransmitted(new TransmitterDataEventArgs(
                                (short)19,
                                masterTimeResponseBytes));
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// MODBUS readings from the receiver are logged and sent even while mHasBeenDisconnected is
        /// set.
        /// </summary>
        private void mReceiver_MODBUSDataReceived(object sender, MODBUSTransmitterDataAvailableEventArgs e)
        {
            if (!mReset)
            {
                ResetWatchdogPin(); //watchdog pin
            }
            try
            {
                LogDataReading(e.TransmitterData);
            }
            catch
            {
            }

            // Always tagged with the MODBUS transmitter type, whatever the event carries.
            mTransmission.TransmitReading((short)TransmitterType.MODBUS, e.TransmitterData);

            if (DisplayOverview)
            {
                OnTransmitterDataTransmitted(new TransmitterDataEventArgs((short)TransmitterType.MODBUS, e.TransmitterData));
                OnMODBUSDataReceived(e);
            }
        }

        /// <summary>
        /// Forwarded only while DisplayOverview is true, unlike MODBUS requests received from the
        /// transmission controller.
        /// </summary>
        private void mReceiver_MODBUSRequestSent(object sender, MODBUSRequestEventArgs e)
        {
            if (DisplayOverview)
            {
                OnMODBUSRequestSent(e);
            }
        }

        #endregion

        #region Transmission Controller

        /// <summary>
        /// Handlers are attached once, on first creation; the configuration below is reapplied on
        /// every call.
        /// </summary>
        private void InitTransmissionController()
        {
            if (mTransmission == null)
            {
                mTransmission = new DataTransmissionController();
                mTransmission.StatusChange += new StatusChangeEventHandler(mTransmission_StatusChange);
                mTransmission.RTSTimerElapsed += new RTSTimerElapsedEventHandler(mTransmission_RTSTimerElapsed);
                mTransmission.ApplicationCommandDataReceived += new ApplicationCommandDataEventHandler(mTransmission_ApplicationCommandDataReceived);
                mTransmission.MODBUSRequestReceived += new MODBUSRequestEventHandler(mTransmission_MODBUSRequestReceived);
                mTransmission.Disconnected += new DisconnectedEventHandler(mTransmission_Disconnected);
                mTransmission.SignalStrengthReceived += new SignalStrengthEventHandler(mTransmission_SignalStrengthReceived);
                mTransmission.LEDChanged += new LEDChangedEventHandler(mTransmission_LEDChanged);
                mTransmission.TimeSynchronizationNotRequired += new TimeSynchronizationNotRequiredEventHandler(mTransmission_TimeSynchronizationNotRequired);
                mTransmission.AnalogOutputValueChanged += new AnalogOutputChannelValueChange(mTransmission_AnalogOutputValueChanged);
                mTransmission.TransmitterDataReceived += new TransmitterDataEventHandler(mTransmission_TransmitterDataReceived);
                mTransmission.ModemReconnected += new ConnectedEventHandler(mTransmission_ModemReconnected);
                mTransmission.ResetModem += new ResetModemEventHandler(mTransmission_ResetModem);
            }

            mTransmission.LongDistanceModem = Reader.LDTransmitModemModel;

            // Only slave mode sets the flag, and it is never set to false here.
            if (Reader.MODBUSMode == Mode.Slave)
            {
                mTransmission.IsModbusSlave = true;
            }

            mTransmission.IsEthernetGateway = Reader.IsEthernetGateway;
            mTransmission.HasMTAnalogOutput = Reader.MTAnalogOutput;
            mTransmission.ExternalDevice = Reader.ExternalSerialDevice;
            mTransmission.DisplayOverview = DisplayOverview;
            mTransmission.AnalogChannelViewDisplay = mAnalogChannelViewDisplay;
        }

        /// <summary>
        /// A missing controller or an exception from Start counts as failure and returns false.
        /// </summary>
        private bool StartTransmissionController()
        {
            try
            {
                return mTransmission.Start();
            }
            catch
            {
                return false;
            }
        }

        //mTransmissionEvents
        private void mTransmission_LEDChanged(object sender, LEDChangedEventArgs e)
        {
            // LED changes are forwarded whether or not DisplayOverview is set.
            OnLEDChanged(e);
        }

        /// <summary>
        /// Resends readings logged since the stored disconnect time. Called after every
        /// GatewayTimeResponse, and after a reconnect only when this run saw the disconnect.
        /// </summary>
        private void CheckForDowntimeData()
        {
            try
            {
                // The stored time file also covers a disconnect recorded before a restart, when
                // mHasBeenDisconnected starts out false.
                if (mHasBeenDisconnected || ConnectionLostTimeFile.Exists())
                {
                    FTDebug.WriteLine("FieldTransceiver.CheckForDowntimeData(): MESSAGE : checking downtime data buffer");

                    // Live readings are sent again from here on, even while the logger is still
                    // resending the downtime window.
                    mHasBeenDisconnected = false;
                    // mDataLogger_DowntimeDataTransmitted clears this flag when the logger
                    // finishes, or the branch below clears it if there is nothing to send.
                    mDataLogger.TransferringDowntimeData = true;

                    if (DisplayOverview)
                    {
                        OnStatusChange(new StatusChangeEventArgs(FieldTransceiverStatus.CheckingForBufferedData, DateTime.Now));
                    }

                    DateTime downTime = ConnectionLostTimeFile.Read();

                    FTDebug.WriteLine("FieldTransceiver.CheckForDowntimeData(): MESSAGE : retransmitting data since " + downTime.ToString());

                    // DateTime.MinValue here means no usable time was stored, so nothing is resent
                    // and the transfer is reported finished straight away.
                    if (downTime > DateTime.MinValue)
                    {
                        // Resends the window from the stored time up to the current UTC time.
                        mDataLogger.TransmitDowntimeData(downTime, DateTime.UtcNow);
                    }
                    else
                    {
                        mDataLogger.TransferringDowntimeData = false;
                        if (DisplayOverview)
                        {
                            OnStatusChange(new StatusChangeEventArgs(FieldTransceiverStatus.DowntimeDataTransmitted, DateTime.Now));
                        }
                    }

                    // Deleted in both branches, so the same window is not resent on the next
                    // check; if an earlier step throws, the file stays for the next attempt.
                    ConnectionLostTimeFile.Delete();
                }
            }
            catch (Exception exp)
            {
                FTDebug.WriteLine("FieldTransceiver.CheckForDowntimeData(): EXCEPTION : " + exp.Message);
            }
        }

        private void mTransmission_StatusChange(object sender, StatusChangeEventArgs e)
        {
            if (DisplayOverview)
            {
                OnStatusChange(e);
            }
        }

        private void mTransmission_RTSTimerElapsed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The command is parsed outside the try block, so a parse error propagates to the
        /// transmission controller, while errors in handling are logged.
        /// </summary>
        private void mTransmission_ApplicationCommandDataReceived(object sender, TransmitterDataEventArgs e)
        {
            FTGCommand cmd = new FTGCommand(e.TransmitterData);

            try
            {
                // Every command from the transmission link counts toward the watchdog.
                if (!mReset)
                {
                    ResetWatchdogPin();
                }

                switch (cmd.CommandType)
                {
                    case ApplicationCommandType.TimeRequest:

                        // A TimeRequest is answered through the transmission controller with a
                        // response command built with 0.
                        FTGMasterTimeResponseCommand cmdresp = new FTGMasterTimeResponseCommand((short)0);
                        mTransmission.TransmitReading(cmdresp.ToBytes());
                        break;

                    case ApplicationCommandType.GatewayTimeResponse:

                        if (DisplayOverview)
                        {
                            OnStatusChange(new StatusChangeEventArgs(FieldTransceiverStatus.ConnectionConfirmed, DateTime.Now));
                        }

                        // Only the first response after startup sets the clock and releases the
                        // wait loop in Start.
                        if (IsTimeSynchronized == false)
                        {
                            if (DisplayOverview)
                            {
                                OnStatusChange(new StatusChangeEventArgs(FieldTransceiverStatus.SynchronizingTime, DateTime.Now));
                            }

                            // The clock is set only once, on the first GatewayTimeResponse after
                            // startup. Later responses only trigger the downtime check.
                            SystemTimeController.SetFTSystemTime(
                                new FTGMasterTimeResponseCommand(e.TransmitterData).MasterTime);

                            if (DisplayOverview)
                            {
                                OnStatusChange(new StatusChangeEventArgs(FieldTransceiverStatus.SystemTimeUpdated, DateTime.Now));
                            }

                            IsTimeSynchronized = true;
                            mTransmission.IsTimeSynchronised = true;
                        }
                        // Runs for every GatewayTimeResponse, so a response after a restart also
                        // resends data from a stored disconnect time.
                        CheckForDowntimeData();

                        break;

                    case ApplicationCommandType.ConnectionConfirmation:
                        FTDebug.WriteLine("FieldTransceiver.mTransmission_ApplicationCommandDataReceived(): MESSAGE : Connection Confirmation Received");
                        if (DisplayOverview)
                        {
                            OnStatusChange(new StatusChangeEventArgs(FieldTransceiverStatus.ConnectionConfirmed, DateTime.Now));
                        }

                        break;

                    case ApplicationCommandType.MPFChangeActiveWell:

                        // The well name is parsed from the command; an exception from the receiver
                        // call below is caught and logged.
                        string wellName = new FTGMPFChangeActiveWellCommand(e.TransmitterData).WellName;

                        mReceiver.ChangeMODBUSActiveWell(wellName);
                        break;
                }
            }
            catch (Exception exp)
            {
                FTDebug.WriteLine("FieldTransceiver.mTransmission_ApplicationCommandDataReceived(): EXCEPTION : " + exp.Message);
            }
        }

        /// <summary>
        /// Forwarded with no DisplayOverview check.
        /// </summary>
        private void mTransmission_MODBUSRequestReceived(object sender, MODBUSRequestEventArgs e)
        {
            OnMODBUSRequestReceived(e);
        }

        /// <summary>
        /// Records the disconnect so the data logged from now on can be resent after reconnection.
        /// </summary>
        private void mTransmission_Disconnected(object sender, DisconnectedEventArgs e)
        {
            try
            {
                DateTime now = DateTime.Now;

                // Raised whether or not DisplayOverview is set, unlike most status changes.
                OnStatusChange(new StatusChangeEventArgs(FieldTransceiverStatus.ConnectionLost, DateTime.Now));

                // The stored time is one minute before the disconnect, in UTC, so the later resend
                // window also covers the last minute before the link was lost.
                ConnectionLostTimeFile.Create(now.ToUniversalTime().AddMinutes(-1));

                // The logger is checked for null here, but LogDataReading below still needs it.
                if (mDataLogger != null)
                {
                    mDataLogger.IsCurrentlyConnected = false;
                }

                // From here on, live readings are only logged and not transmitted, until
                // CheckForDowntimeData clears this flag after a reconnect or a GatewayTimeResponse.
                mHasBeenDisconnected = true;

                FTDebug.WriteLine("FieldTransceiver.mTransmission_Disconnected(): MESSAGE : buffering data due to disconnect");

                // An RSSI reading built with the unit's serial number and 1 is logged with the
                // disconnect time, so the gap is visible in the stored data.
                RSSITransmitter rssit = new RSSITransmitter(Reader.SerialNoAsInteger, 1);
                rssit.Time = now.ToUniversalTime();

                LogDataReading(rssit.ToBytes());
            }
            catch (Exception exp)
            {
                FTDebug.WriteLine("FieldTransceiver.mTransmission_Disconnected(): EXCEPTION : " + exp.Message);
            }
        }

        /// <summary>
        /// Feeds the link signal strength into the diagnostic controller.
        /// </summary>
        private void mTransmission_SignalStrengthReceived(object sender, SignalStrengthEventArgs e)
        {
            mDiagMngr.RSSI = e.RSSI;
        }

        /// <summary>
        /// Marks the unit as synchronized without changing the clock or checking downtime data;
        /// this also releases the wait loop in Start.
        /// </summary>
        private void mTransmission_TimeSynchronizationNotRequired(object sender, EventArgs e)
        {
            IsTimeSynchronized = true;
            mTransmission.IsTimeSynchronised = true;
        }

        /// <summary>
        /// Forwarded with no DisplayOverview check.
        /// </summary>
        private void mTransmission_AnalogOutputValueChanged(object sender, AnalogOutputChannelValueChangeEventArgs e)
        {
            OnAnalogOutputValueChanged(e);
        }

        /// <summary>
        /// Readings that arrive over the transmission link are logged and sent back out through the
        /// same controller while connected. Errors are swallowed.
        /// </summary>
        private void mTransmission_TransmitterDataReceived(object sender, TransmitterDataEventArgs e)
        {
            try
            {
                if (!mReset)
                {
                    ResetWatchdogPin();
                }

                try
                {
                    LogDataReading(e.TransmitterData);
                }
                catch
                {
                };

                // While disconnected the reading is only logged; CheckForDowntimeData resends it
                // later.
                if (!mHasBeenDisconnected)
                {
                    mTransmission.TransmitReading(e.TransmitterType, e.TransmitterData);
                }

                if (DisplayOverview)
                {
                    OnTransmitterDataReceived(e);
                }

                // The transmitted event is raised only when the reading was actually sent.
                if (DisplayOverview && !mHasBeenDisconnected)
                {
                    OnTransmitterDataTransmitted(e);
                }
            }
            catch
            {
            }
        }

        private void mTransmission_ModemReconnected(object sender, EventArgs e)
        {
            try
            {
                // Unlike a GatewayTimeResponse, a reconnect looks for downtime data only when this run
                // saw the disconnect.
                if (mHasBeenDisconnected)
                {
                    CheckForDowntimeData();
                }

                if (DisplayOverview)
                {
                    OnStatusChange(new StatusChangeEventArgs(FieldTransceiverStatus.ConnectionConfirmed, DateTime.Now));
                }
            }
            catch (Exception exp)
            {
                FTDebug.WriteLine("FieldTransceiver.mTransmission_ModemReconnected(): EXCEPTION : " + exp.Message);
            }
        }

        /// <summary>
        /// Sets mReset, which stops all later watchdog pulses from ResetWatchdogPin and
        /// PulseWatchdogPinOn.
        /// </summary>
        private void mTransmission_ResetModem(object sender, EventArgs e)
        {
            FTDebug.WriteLine("FieldTransceiver.mTransmission_ResetModem(): MESSAGE : resetting modem");
            mReset = true;
        }

        #endregion

        #region Relay Switches

        /// <summary>
        /// The switch methods below call SwitchController directly and keep no state of their own.
        /// </summary>
        public void TurnOnUniversal()
        {
            Velbero.FT.CPU.SwitchControl.SwitchController.SwitchOnUniversal();
        }

        public void TurnOffUniversal()
        {
            Velbero.FT.CPU.SwitchControl.SwitchController.SwitchOffUniversal();
        }

        public void TurnOnLDModem()
        {
            Velbero.FT.CPU.SwitchControl.SwitchController.SwitchOnLDModem();
        }

        public void TurnOffLDModem()
        {
            Velbero.FT.CPU.SwitchControl.SwitchController.SwitchOffLDModem();
        }

        public void TurnOnSwitch(int pin)
        {
            Velbero.FT.CPU.SwitchControl.SwitchController.SwitchOnPin(pin);
        }

        public void TurnOffSwitch(int pin)
        {
            Velbero.FT.CPU.SwitchControl.SwitchController.SwitchOffPin(pin);
        }
        #endregion

        #region Diagnostics

        /// <summary>
        /// The diagnostic getters delegate to mDiagMngr, which the constructor creates even when
        /// diagnostics are not started.
        /// </summary>
        public float GetExternalBatteryVoltage()
        {
            return mDiagMngr.GetExternalBatteryVoltage();
        }

        public float GetInternalBatteryVoltage()
        {
            return mDiagMngr.GetInternalBatteryVoltage();
        }

        public float GetSolarPanelVoltage()
        {
            return mDiagMngr.GetSolarPanelVoltage();
        }

        public float GetFTEnclosureTemperature()
        {
            return mDiagMngr.GetFTEnclosureTemperature();
        }

        public short GetBatterySOC()
        {
            return mDiagMngr.GetBatterySOC();
        }

        #endregion

        #region Watchdog

        /// <summary>
        /// Pulses the watchdog pin for 1.5 seconds unless mReset is set.
        /// </summary>
        public void PulseWatchdogPinOn()
        {
            if (!mReset)
            {
                Velbero.FT.CPU.SwitchControl.SwitchController.PulseOnWatchdogPin(1500);
            }
        }

        #endregion

        #region Suspend

        /// <summary>
        /// Suspends the CPU directly, without the Stop, LED changes and CPUSuspend.Reset call that
        /// EnterPowerSaveMode performs.
        /// </summary>
        public void SuspendSystem()
        {
            Velbero.FT.Core.CPUSuspend.SetSystemToSuspend();
        }

        #endregion
    }
}
