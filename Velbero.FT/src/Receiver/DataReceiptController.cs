/*
 * Starts the field transceiver's receive side: the universal (RTCom) modem, the long-distance
 * receive modem and a MODBUS master, each only if its flag is set. It then passes their callbacks
 * on through its own events. Start powers each link on through SwitchController, creates its
 * driver object on first use, subscribes to it once and connects it. When HasUniversal is set, the
 * other links start only after the universal modem connects. Driver callbacks are raised again
 * through the On* methods with this controller as sender, and begin/end activity callbacks switch
 * the hardware LEDs and, when DisplayOverview is set, raise LEDChanged. Stop disconnects and
 * powers down but keeps the driver objects, so a later Start reuses them.
 */
using System;
using Velbero.MODBUS.Master;
using Velbero.MODBUS;
using Velbero.FT.Zystem;
using Velbero.FT.Modem;
using Velbero.FT.Transmitters;
using Velbero.FT.CPU.SwitchControl;
using Velbero.FT.Configuration;
using Velbero.FT.Modem.RTCom;
using Velbero.FT.CPU.LED;
using Velbero.FT.External.Drivers.Serial;

namespace Velbero.FT.Receiver
{
    /// <summary>
    /// Summary description for the DataReceiptController class.
    /// </summary>
    public class DataReceiptController
    {
        #region Constants

        /// <summary>
        /// LED numbers passed to LEDController: one tracks the universal modem, the other the
        /// long-distance receive modem.
        /// </summary>
        private const short UniversalLED = 2;
        private const short ModemLED = 3;

        #endregion

        #region Public attributes

        /// <summary>
        /// Set before Start: when true, the universal modem must connect first, and a failed
        /// connect ends the start sequence before any other link is tried.
        /// </summary>
        public bool HasUniversal;

        /// <summary>
        /// Model.None turns the long-distance receive modem off in both Start and Stop; any other
        /// model is passed to the ReceiveModemController constructor when the modem is first
        /// created.
        /// </summary>
        public Modem.Model LongDistanceModem = Model.None;
        /// <summary>
        /// Turns the MODBUS master on or off in both Start and Stop.
        /// </summary>
        public bool IsModbusMaster;
        public Device ExternalDevice;

        /// <summary>
        /// Controls only the LEDChanged event raised to clients; the hardware LEDs are switched
        /// through LEDController whether or not this is set.
        /// </summary>
        public bool DisplayOverview;

        #endregion

        #region Protected attributes
        /// <summary>
        /// The three driver objects are created on first start and kept across Stop and Start, so
        /// their event handlers are attached only once; Dispose is where they are released.
        /// </summary>
        protected Universal mRTCom;
        protected FT.Modem.ReceiveModemController mModem;
        protected MODBUSMaster mModbus;

        #endregion

        #region Private attributes
        /// <summary>
        /// These delegates hold the client subscriptions: the public add/remove accessors below
        /// only forward to them, and the On* methods raise them.
        /// </summary>
        private event TransmitterDataEventHandler TransmitterDataReceivedEvent;
        private event TransmitterDataEventHandler BufferedTransmitterDataReceivedEvent;
        private event ApplicationCommandDataEventHandler ApplicationCommandDataReceivedEvent;
        private event StatusChangeEventHandler StatusChangeEvent;
        private event Velbero.MODBUS.MODBUSRequestEventHandler MODBUSRequestSentEvent;
        private event Velbero.MODBUS.MODBUSTransmitterDataAvailableEventHandler MODBUSDataReceivedEvent;
        private event LEDChangedEventHandler LEDChangedEvent;

        #endregion


        #region Events

        /// <summary>
        /// Event triggered to allow transmitters to be received by the client.
        /// </summary>
        public event TransmitterDataEventHandler TransmitterDataReceived
        {
            add
            {
                TransmitterDataReceivedEvent += value;
            }
            remove
            {
                TransmitterDataReceivedEvent -= value;
            }
        }

        /// <summary>
        /// Event triggered to allow buffered transmitters to be received by the client.
        /// </summary>
        public event TransmitterDataEventHandler BufferedTransmitterDataReceived
        {
            add
            {
                BufferedTransmitterDataReceivedEvent += value;
            }
            remove
            {
                BufferedTransmitterDataReceivedEvent -= value;
            }
        }

        /// <summary>
        /// Event triggered to allow application command data to be received by the client.
        /// </summary>
        public event ApplicationCommandDataEventHandler ApplicationCommandDataReceived
        {
            add
            {
                ApplicationCommandDataReceivedEvent += value;
            }
            remove
            {
                ApplicationCommandDataReceivedEvent -= value;
            }
        }

        /// <summary>
        /// Event triggered to allow status changes to be received by the client.
        /// </summary>
        public event StatusChangeEventHandler StatusChange
        {
            add
            {
                StatusChangeEvent += value;
            }
            remove
            {
                StatusChangeEvent -= value;
            }
        }

        public event Velbero.MODBUS.MODBUSRequestEventHandler MODBUSRequestSent
        {
            add
            {
                MODBUSRequestSentEvent += value;
            }
            remove
            {
                MODBUSRequestSentEvent -= value;
            }
        }

        public event Velbero.MODBUS.MODBUSTransmitterDataAvailableEventHandler MODBUSDataReceived
        {
            add
            {
                MODBUSDataReceivedEvent += value;
            }
            remove
            {
                MODBUSDataReceivedEvent -= value;
            }
        }

        public event LEDChangedEventHandler LEDChanged
        {
            add
            {
                LEDChangedEvent += value;
            }
            remove
            {
                LEDChangedEvent -= value;
            }
        }

        #endregion

        #region Constructor and Destructor

        /// <summary>
        /// Constructor for the DataReceiptController class.
        /// </summary>
        public DataReceiptController()
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// All three disposals share one try block, so an exception from an earlier one skips the
        /// later ones and is swallowed. The fields are not cleared and no power switch is turned
        /// off here.
        /// </summary>
        public virtual void Dispose()
        {
            try
            {
                if (mRTCom != null)
                {
                    mRTCom.Dispose();
                }

                if (mModem != null)
                {
                    mModem.Dispose();
                }

                if (mModbus != null)
                {
                    mModbus.Dispose();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns false only when the universal modem fails to connect or an exception escapes.
        /// Failures of the long-distance modem or MODBUS master are swallowed inside their Invoke
        /// methods, so Start still returns true for them.
        /// </summary>
        public bool Start()
        {
            try
            {
                if (HasUniversal)
                {
                    // The other links start only after a successful universal connect, in the
                    // order long-distance modem, MODBUS master, external device.
                    if (StartUniversal())
                    {
                        FTDebug.WriteLine("DataReceiptController.Start(): MESSAGE : universal modem started");
                        OnStatusChange(new StatusChangeEventArgs(FieldTransceiverStatus.StartingUniversalModem, DateTime.UtcNow));

                        InvokeLDModem();
                        InvokeModbusMaster();
                        InvokeExternalSerialDevice();
                    }
                    else
                    {
                        // A failed universal start is reported with the ResumeFromPowerSaveMode
                        // status, so the display shows "Resuming from Powersave Mode" rather than
                        // a failure.
                        OnStatusChange(new StatusChangeEventArgs(FieldTransceiverStatus.ResumeFromPowerSaveMode, DateTime.UtcNow));
                        // Returning here leaves the long-distance modem and MODBUS master
                        // unstarted, while the universal modem's power, switched on in
                        // StartUniversal, stays on.
                        return false;
                    }
                }
                else
                {
                    // Without the universal modem the same three Invoke calls run unconditionally,
                    // and each checks its own enable flag.
                    InvokeLDModem();
                    InvokeModbusMaster();
                    InvokeExternalSerialDevice();
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Each link is stopped under the same flag that started it; the driver objects are kept
        /// for reuse by the next Start.
        /// </summary>
        public void Stop()
        {
            try
            {
                if (HasUniversal)
                {
                    StopUniversal();
                }

                if (LongDistanceModem != Model.None)
                {
                    StopReceiveModemController();
                }

                if (IsModbusMaster)
                {
                    StopModbusMaster();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only one status is raised here, StartingLDReceiveModem, and only after the connect
        /// succeeds, so a failed connect gives clients no status.
        /// </summary>
        private void InvokeLDModem()
        {
            try
            {
                if (LongDistanceModem != Model.None)
                {
                    InitReceiveModemController();
                    if (StartReceiveModemController())
                    {
                        OnStatusChange(new StatusChangeEventArgs(FieldTransceiverStatus.StartingLDReceiveModem, DateTime.UtcNow));
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// StartingModbusMaster is raised before the attempt whatever the outcome, and
        /// StartedModbusMaster only when StartModbusMaster reports success.
        /// </summary>
        private void InvokeModbusMaster()
        {
            try
            {
                if (IsModbusMaster)
                {
                    FTDebug.WriteLine("DataReceiptController.InvokeModbusMaster(): MESSAGE : invoking MODBUS master");

                    OnStatusChange(new StatusChangeEventArgs(FieldTransceiverStatus.StartingModbusMaster, DateTime.UtcNow));
                    if (StartModbusMaster())
                    {
                        OnStatusChange(new StatusChangeEventArgs(FieldTransceiverStatus.StartedModbusMaster, DateTime.UtcNow));
                    }

                }
            }
            catch
            {
            }
        }
        private void InvokeExternalSerialDevice()
        {

        }

        /// <summary>
        /// Power is switched on before the driver is created or connected. Handlers are attached
        /// only when mRTCom is first created, so repeated starts do not subscribe twice. Returns
        /// the result of Connect, or false after logging if anything throws.
        /// </summary>
        protected virtual bool StartUniversal()
        {
            try
            {
                SwitchController.SwitchOnUniversal();

                if (mRTCom == null)
                {
                    mRTCom = new Universal();
                    mRTCom.TransmitterDataReceived += new TransmitterDataEventHandler(mRTCom_TransmitterDataReceived);
                    mRTCom.BeginReceive += new BeginDataReceiveEventHandler(mRTCom_BeginReceive);
                    mRTCom.EndReceive += new EndDataReceiveEventHandler(mRTCom_EndReceive);
                }

                bool hasConnected = mRTCom.Connect();

                if (hasConnected)
                {
                    FTDebug.WriteLine("DataReceiptController.StartUniversal() : SUCCESS : Universal started and connected");

                    //sets up the LED
                    LEDController.ChangeLEDStatus(UniversalLED, true);

                    // The hardware LED is lit on every successful connect, but clients hear of it
                    // only when DisplayOverview is set.
                    if (DisplayOverview)
                    {
                        OnLEDChanged(new LEDChangedEventArgs(UniversalLED, true));
                    }
                }
                else
                {
                    FTDebug.WriteLine("DataReceiptController.StartUniversal() : FAILURE : Unable connect Universal Modem");
                }

                return hasConnected;
            }
            catch (Exception ex)
            {
                FTDebug.WriteLine("DataReceiptController.StartUniversal() : EXCEPTION : " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Disconnects before cutting power, and switches power off even when mRTCom was never
        /// created. No try block here, so exceptions reach the caller, where Stop swallows them.
        /// </summary>
        protected void StopUniversal()
        {
            if (mRTCom != null)
            {
                mRTCom.Disconnect();
            }
            SwitchController.SwitchOffUniversal();
        }

        /// <summary>
        /// Raised again through OnTransmitterDataReceived so subscribers see this controller as
        /// sender; the universal, long-distance and MODBUS paths all feed this same client event,
        /// so the source cannot be told from the sender.
        /// </summary>
        private void mRTCom_TransmitterDataReceived(object sender, TransmitterDataEventArgs e)
        {
            OnTransmitterDataReceived(e);
        }

        /// <summary>
        /// The LED goes dark while a receive is in progress and is lit again at EndReceive, so a
        /// lit LED means connected and idle.
        /// </summary>
        private void mRTCom_BeginReceive(object sender, EventArgs e)
        {
            LEDController.ChangeLEDStatus(UniversalLED, false);
            if (DisplayOverview)
            {
                OnLEDChanged(new LEDChangedEventArgs(UniversalLED, false));
            }
        }

        private void mRTCom_EndReceive(object sender, EventArgs e)
        {
            LEDController.ChangeLEDStatus(UniversalLED, true);
            if (DisplayOverview)
            {
                OnLEDChanged(new LEDChangedEventArgs(UniversalLED, true));
            }
        }

        /// <summary>
        /// Instructs the receiving (short distance) modem to transmit
        /// the specified application response packet to the controller.
        /// </summary>
        /// <param name="bytes">The application response packet's raw data.</param>
        public void TransmitApplicationResponse(byte[] bytes)
        {
            try
            {
                // Does nothing if the long-distance modem was never created, and swallows any
                // exception, so the caller gets no sign that the packet was not sent.
                if (mModem != null)
                {
                    mModem.TransmitDataImmediately(bytes);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Powers the long-distance modem on, creates and subscribes the controller only on first
        /// use, then reads the COM port and baud rate from Reader on every call, so settings
        /// changed between Stop and Start take effect. Must run before StartReceiveModemController,
        /// which uses mModem without a null check.
        /// </summary>
        protected virtual void InitReceiveModemController()
        {
            SwitchController.SwitchOnLDModem();

            if (mModem == null)
            {
                mModem = new ReceiveModemController(this.LongDistanceModem);

                mModem.ApplicationCommandDataReceived += new
                    ApplicationCommandDataEventHandler(mModem_ApplicationCommandDataReceived);
                mModem.TransmitterDataReceived += new
                    TransmitterDataEventHandler(mModem_TransmitterDataReceived);
                mModem.ConnectionConfirmationSent += new
                    ConnectionConfirmationSentEventHandler(mModem_ConnectionConfirmationSent);
                mModem.BeginReceive += new BeginDataReceiveEventHandler(mModem_BeginReceive);
                mModem.BeginTransmit += new BeginDataTransmitEventHandler(mModem_BeginTransmit);
                mModem.EndReceive += new EndDataReceiveEventHandler(mModem_EndReceive);
                mModem.EndTransmit += new EndDataTransmitEventHandler(mModem_EndTransmit);
                mModem.BufferedTransmitterDataReceived += new
                    TransmitterDataEventHandler(mModem_BufferedTransmitterDataReceived);
            }

            mModem.COMPort = Reader.LDCOMPort;
            mModem.BaudRate = Reader.LDBaudRate;
        }

        /// <summary>
        /// Connects only when not already connected; a modem that is already connected returns true
        /// without touching the LED. On a new connection the modem LED is lit and, with
        /// DisplayOverview, reported to clients.
        /// </summary>
        protected virtual bool StartReceiveModemController()
        {
            if (mModem.IsConnected == false)
            {
                bool hasConnected = mModem.Connect();

                if (hasConnected)
                {
                    //sets up the LED
                    LEDController.ChangeLEDStatus(ModemLED, true);

                    if (DisplayOverview)
                    {
                        OnLEDChanged(new LEDChangedEventArgs(ModemLED, true));
                    }
                }

                return hasConnected;
            }

            return true;
        }
        /// <summary>
        /// Disconnects only a connected modem, then switches its power off; any exception ends the
        /// method silently and may leave the power on.
        /// </summary>
        private void StopReceiveModemController()
        {
            try
            {
                if (mModem.IsConnected)
                {
                    mModem.Disconnect();
                }

                SwitchController.SwitchOffLDModem();
            }
            catch
            {
            }
        }

        private void mModem_ApplicationCommandDataReceived(object sender, TransmitterDataEventArgs e)
        {
            OnApplicationCommandDataReceived(e);
        }

        /// <summary>
        /// Live data from the long-distance modem goes to the same client event as universal data.
        /// </summary>
        private void mModem_TransmitterDataReceived(object sender, TransmitterDataEventArgs e)
        {
            OnTransmitterDataReceived(e);
        }

        /// <summary>
        /// Turns the modem's confirmation callback into a ConnectionConfirmationSent status for
        /// clients.
        /// </summary>
        private void mModem_ConnectionConfirmationSent(object sender, EventArgs e)
        {
            OnStatusChange(new StatusChangeEventArgs(FieldTransceiverStatus.ConnectionConfirmationSent, DateTime.UtcNow));
        }

        private void mModem_BeginReceive(object sender, EventArgs e)
        {
            LEDController.ChangeLEDStatus(ModemLED, false);

            if (DisplayOverview)
            {
                OnLEDChanged(new LEDChangedEventArgs(ModemLED, false));
            }
        }

        /// <summary>
        /// Transmit and receive are handled the same way: the modem LED is off while either is in
        /// progress and back on when it ends.
        /// </summary>
        private void mModem_BeginTransmit(object sender, EventArgs e)
        {
            LEDController.ChangeLEDStatus(ModemLED, false);

            if (DisplayOverview)
            {
                OnLEDChanged(new LEDChangedEventArgs(ModemLED, false));
            }

        }

        private void mModem_EndReceive(object sender, EventArgs e)
        {
            LEDController.ChangeLEDStatus(ModemLED, true);

            if (DisplayOverview)
            {
                OnLEDChanged(new LEDChangedEventArgs(ModemLED, true));
            }
        }

        private void mModem_EndTransmit(object sender, EventArgs e)
        {
            LEDController.ChangeLEDStatus(ModemLED, true);

            if (DisplayOverview)
            {
                OnLEDChanged(new LEDChangedEventArgs(ModemLED, true));
            }
        }

        /// <summary>
        /// Buffered data is kept on its own client event, apart from live transmitter data.
        /// </summary>
        private void mModem_BufferedTransmitterDataReceived(object sender, TransmitterDataEventArgs e)
        {
            OnBufferedTransmitterDataReceived(e);
        }

        /// <summary>
        /// Handlers, serial settings from MODBUSConfigurator and the transmitter map path are set
        /// only when mModbus is first created, so later starts reuse them. The long-distance
        /// modem's port settings, by contrast, are set again on every start. Protocol and poll rate
        /// are read on every start.
        /// </summary>
        protected virtual bool StartModbusMaster()
        {
            try
            {
                FTDebug.WriteLine("DataReceiptController.StartModbusMaster(): MESSAGE : starting MODBUS master");

                if (mModbus == null)
                {
                    mModbus = new MODBUSMaster();
                    mModbus.MODBUSDataReceived += new Velbero.MODBUS.MODBUSTransmitterDataAvailableEventHandler(mModbus_MODBUSDataReceived);
                    mModbus.RequestSent += new Velbero.MODBUS.MODBUSRequestEventHandler(mModbus_RequestSent);
                    mModbus.LEDChanged += new LEDChangedEventHandler(mModbus_LEDChanged);
                    mModbus.ThirdPartyTransmitterReceived += new TransmitterDataEventHandler(mModbus_ThirdPartyTransmitterReceived);
                    mModbus.CommStatusTransmitterSent += new TransmitterDataEventHandler(mModbus_CommStatusTransmitterSent);

                    mModbus.BaudRate = MODBUSConfigurator.BaudRate;
                    mModbus.COMPort = MODBUSConfigurator.COMPort;
                    mModbus.DataBits = MODBUSConfigurator.Databits;
                    mModbus.Parity = MODBUSConfigurator.Parity;
                    mModbus.StopBits = MODBUSConfigurator.StopBits;
                    mModbus.MODBUSTransmitterMapFilePath = @"\Storage Card\Velbero\Modbus\MODBUSTransmitter.map";
                }

                // Start signals success with a return value of 0; any other value, or an
                // exception, makes this method return false.
                if (mModbus.Start(MODBUSConfigurator.Protocol, MODBUSConfigurator.PollRate, @"\Storage Card\Velbero\Modbus\MODBUSMaster.map") == 0)
                {
                    return true;
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Stops the master but keeps the object, so the next StartModbusMaster calls Start on the
        /// same instance with its first settings.
        /// </summary>
        protected void StopModbusMaster()
        {
            if (mModbus != null)
            {
                mModbus.Stop();
            }
        }

        private void mModbus_MODBUSDataReceived(object sender, Velbero.MODBUS.MODBUSTransmitterDataAvailableEventArgs e)
        {
            OnMODBUSDataReceived(e);
        }

        private void mModbus_RequestSent(object sender, Velbero.MODBUS.MODBUSRequestEventArgs e)
        {
            OnMODBUSRequestSent(e);
        }

        /// <summary>
        /// MODBUS LED changes are passed to clients only with DisplayOverview; no LEDController
        /// call is made here.
        /// </summary>
        private void mModbus_LEDChanged(object sender, LEDChangedEventArgs e)
        {
            if (DisplayOverview)
            {
                OnLEDChanged(e);
            }
        }

        /// <summary>
        /// Third-party transmitters read over MODBUS reach clients through the same event as
        /// transmitters received by modem.
        /// </summary>
        private void mModbus_ThirdPartyTransmitterReceived(object sender, TransmitterDataEventArgs e)
        {
            OnTransmitterDataReceived(e);
        }

        /// <summary>
        /// The StatusTransmitter is built only to check that the data parses. If its constructor
        /// throws, the event is dropped; otherwise the original args are passed on unchanged.
        /// </summary>
        private void mModbus_CommStatusTransmitterSent(object sender, TransmitterDataEventArgs e)
        {
            try
            {
                StatusTransmitter stm = new StatusTransmitter(e.TransmitterData);
                OnTransmitterDataReceived(e);
            }
            catch (Exception)
            {
                //parse not successful
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Each On* method raises its event with this controller as sender and does nothing when no
        /// handler is attached; because they are virtual, subclasses can intercept or hold back a
        /// notification.
        /// </summary>
        protected virtual void OnTransmitterDataReceived(TransmitterDataEventArgs e)
        {
            if (TransmitterDataReceivedEvent != null)
            {
                TransmitterDataReceivedEvent(this, e);
            }
        }

        protected virtual void OnBufferedTransmitterDataReceived(TransmitterDataEventArgs e)
        {
            if (BufferedTransmitterDataReceivedEvent != null)
            {
                BufferedTransmitterDataReceivedEvent(this, e);
            }
        }

        protected virtual void OnApplicationCommandDataReceived(TransmitterDataEventArgs e)
        {
            if (ApplicationCommandDataReceivedEvent != null)
            {
                ApplicationCommandDataReceivedEvent(this, e);
            }
        }

        protected virtual void OnStatusChange(StatusChangeEventArgs e)
        {
            if (StatusChangeEvent != null)
            {
                StatusChangeEvent(this, e);
            }
        }

        protected virtual void OnLEDChanged(LEDChangedEventArgs e)
        {
            if (LEDChangedEvent != null)
            {
                LEDChangedEvent(this, e);
            }
        }

        protected virtual void OnMODBUSDataReceived(Velbero.MODBUS.MODBUSTransmitterDataAvailableEventArgs e)
        {
            if (MODBUSDataReceivedEvent != null)
            {
                MODBUSDataReceivedEvent(this, e);
            }
        }

        protected virtual void OnMODBUSRequestSent(Velbero.MODBUS.MODBUSRequestEventArgs e)
        {
            if (MODBUSRequestSentEvent != null)
            {
                MODBUSRequestSentEvent(this, e);
            }
        }

        #endregion

        /// <summary>
        /// Needs StartModbusMaster to have run at least once; before that mModbus is null and this
        /// throws NullReferenceException.
        /// </summary>
        public void ChangeMODBUSActiveWell(string pWellName)
        {
            mModbus.ChangeActiveWell(pWellName);
        }



    }
}
