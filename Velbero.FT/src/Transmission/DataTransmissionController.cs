/*
 * Routes sensor readings from field transmitters to as many as four outputs, each switched on by a
 * public flag: a long-distance modem, a TCP/IP gateway, a Modbus slave register map and an analog
 * output board. Start brings up the enabled channels in a fixed order (modem, gateway, Modbus
 * slave, analog output), and Stop takes them down in the same order. TransmitReading decodes each
 * raw reading into a typed transmitter object. When the Modbus slave is on, it writes the values
 * into registers and sends re-encoded records; otherwise it forwards the raw bytes through the
 * modem and gateway. Events from the modem, gateway, slave and analog board are passed on to
 * subscribers through the protected On methods. IsTimeSynchronised is shared state: Start clears
 * it and the modem start-up waits on it, but nothing here sets it true, so outside code must.
 */
using System;
using Velbero.FT;
using Velbero.FT.Modem;
using Velbero.FT.TCPIP;
using Velbero.FT.Configuration;
using Velbero.FT.Zystem;
using Velbero.FT.CPU.LED;
using Velbero.FT.Transmitters;
using Velbero.MODBUS;
using Velbero.MODBUS.Slave;
using Velbero.FT.CPU.SwitchControl;
using System.IO.Ports;
using Velbero.FT.Analog.Output;

namespace Velbero.FT.Transmission
{
    /// <summary>
    /// Keeps one controller per channel. The modem, gateway and analog output controllers are
    /// created on first use and reused by later Start calls, so their event handlers are attached
    /// only once. The Modbus slave is built anew on each Start.
    /// </summary>
    public class DataTransmissionController
    {
        #region Declarations

        /// <summary>
        /// Each event is raised through its matching protected On method, which skips the call when
        /// there are no subscribers. Most are relays of the same-named events from the channel
        /// controllers.
        /// </summary>
        public event StatusChangeEventHandler StatusChange;
        public event RTSTimerElapsedEventHandler RTSTimerElapsed;
        public event ApplicationCommandDataEventHandler ApplicationCommandDataReceived;
        public event MODBUSRequestEventHandler MODBUSRequestReceived;
        public event DisconnectedEventHandler Disconnected;
        public event GatewayConnectedEventHandler GatewayConnected;
        public event SignalStrengthEventHandler SignalStrengthReceived;
        public event LEDChangedEventHandler LEDChanged;
        public event TimeSynchronizationNotRequiredEventHandler TimeSynchronizationNotRequired;
        public event AnalogOutputChannelValueChange AnalogOutputValueChanged;
        public event TransmitterDataEventHandler TransmitterDataReceived;
        public event ConnectedEventHandler Connected;
        public event ConnectedEventHandler ModemReconnected;
        public event ResetModemEventHandler ResetModem;

        /// <summary>
        /// Model.None turns the modem channel off. Any other model makes Start power and connect
        /// that modem, and makes every send path go through it. Stop and IsConnected read this
        /// field again when called, so changing it between Start and Stop changes which channels
        /// they act on.
        /// </summary>
        public Modem.Model LongDistanceModem;
        /// <summary>
        /// When true, TransmitReading(type, reading) decodes every reading and writes it into the
        /// slave's registers. The modem and gateway then get re-encoded records instead of the raw
        /// bytes, and the analog board gets nothing from that method.
        /// </summary>
        public bool IsModbusSlave;
        /// <summary>
        /// When true, Start blocks until the gateway connects and authenticates, and every send
        /// path also goes through the gateway.
        /// </summary>
        public bool IsEthernetGateway;
        /// <summary>
        /// Start clears this flag. StartModem and AuthenticateModemWithServer each poll it for up
        /// to 30 s and fail when it is still false.
        /// </summary>
        public bool IsTimeSynchronised;
        /// <summary>
        /// Enables the analog output board. In TransmitReading it is used only when IsModbusSlave
        /// is false.
        /// </summary>
        public bool HasMTAnalogOutput;

        /// <summary>
        /// Null until Start runs with a modem model set. Stop, IsConnected and the send paths read
        /// it without a null check, relying on the flags to say when it exists.
        /// </summary>
        protected TransmissionModemController mModem;
        protected GatewayConnection mGateway;
        protected MODBUSSlave mMODBUSSlave;
        protected AnalogOutputController mAOCntrl;
        /// <summary>
        /// Holds the value set before the analog controller exists. StartAnalogOutputter copies it
        /// into the controller when it first builds it.
        /// </summary>
        private bool mAnalogChannelViewDisplay;
        #endregion

        public DataTransmissionController()
        {
            
        }

        public virtual void Dispose()
        {


            
        }

        public bool AnalogChannelViewDisplay
        {
            set
            {
                mAnalogChannelViewDisplay = value;
                // Before StartAnalogOutputter has run, only the field above is stored.
                if (mAOCntrl != null)
                {
                    mAOCntrl.IsDisplayView = mAnalogChannelViewDisplay;
                }
            }
        }

        /// <summary>
        /// When true, each LED change made here is also raised as LEDChanged, and each gateway
        /// connecting attempt raises a status change. When false, the physical LEDs still change
        /// but no event is raised.
        /// </summary>
        public bool DisplayOverview = false;
        public Velbero.FT.External.Drivers.Serial.Device ExternalDevice = Velbero.FT.External.Drivers.Serial.Device.None;

        #region Start/Stop Operations

        public bool Start()
        {
            // ret is false when any subsystem started here fails. Each one is still started, so a
            // modem failure is not hidden by a successful Modbus start.
            bool ret = true;
            try
            {
                // Cleared first so the modem start-up waits for a fresh time reply and does not
                // accept a value left from an earlier run.
                IsTimeSynchronised = false;

                if (LongDistanceModem != Modem.Model.None)
                {
                    InitModem();
                    // Plain assignment is enough here because ret is still true at this point;
                    // each later channel combines its result with &&.
                    ret = StartModem();
                 
                }
                if (IsEthernetGateway)
                {
                    InitGateway();
                    // Start blocks here until the gateway connects and authenticates; StartGateway
                    // retries every 3 s itself, and this loop calls it again 500 ms after an
                    // exception. With the server unreachable, Start does not return.
                    while (!StartGateway())
                    {
                        System.Threading.Thread.Sleep(500);
                    }         
                }

                if (IsModbusSlave)
                {
                    // StartModbusSlave is placed before the && so it runs even after an earlier
                    // channel has failed.
                    ret = StartModbusSlave() && ret;
                    System.Threading.Thread.Sleep(500);

                    // With no modem and no gateway, no server time request is made, so subscribers
                    // are told that time sync is not needed. The same check follows the analog
                    // output start, so with both the slave and the analog board enabled the event
                    // is raised twice.
                    if (!IsEthernetGateway && LongDistanceModem == Modem.Model.None)
                    {
                        OnTimeSynchronizationNotRequired(new EventArgs());
                    }
                }

                if (HasMTAnalogOutput)
                {
                    // This status is raised before the board is started, so subscribers see it
                    // even when StartAnalogOutputter then returns false.
                    OnStatusChange(new StatusChangeEventArgs(FieldTransceiverStatus.AnalogOutputDeviceEnabled, DateTime.Now));

                    if (DisplayOverview)
                        OnLEDChanged(new LEDChangedEventArgs((short)6, true));

                    ret = StartAnalogOutputter() && ret;
                    System.Threading.Thread.Sleep(500);

                    if (!IsEthernetGateway && LongDistanceModem == Modem.Model.None)
                    {
                        OnTimeSynchronizationNotRequired(new EventArgs());
                    }
                }

                return ret;
            }
            catch (Exception ex)
            {
                // An exception from any step ends start-up at that point. Channels after the
                // failing one are not started, and false is returned.
                FTDebug.WriteLine("DataTransmissionController.Start() : EXCEPTION : " + ex.Message);
                return false;
            }
        }

        public void Stop()
        {
            try
            {
                // All channels share one try block. An exception from any of them, such as a null
                // controller when a flag was switched on after Start, is swallowed and skips every
                // channel after it.
                if (LongDistanceModem != Velbero.FT.Modem.Model.None)
                {
                    // Cuts modem power and waits 10 s, so Stop takes at least 10 s whenever a
                    // modem is configured.
                    StopModemController();
                }

                if (IsEthernetGateway)
                {
                    mGateway.Stop();
                }

                if (IsModbusSlave)
                {
                    mMODBUSSlave.Stop();
                }

                if (HasMTAnalogOutput)
                {
                    // This also switches off the modem port power, which the analog board shares.
                    StopAnalogOutputter();
                }
            }
            catch { }
        }

        public bool IsConnected
        {
            get
            {
                // Every configured channel must be connected: with both modem and gateway, one
                // dropped link makes the result false. With neither configured, the property
                // returns true.
                if ((LongDistanceModem != Modem.Model.None) && (!IsEthernetGateway))
                {
                    return mModem.IsConnected;
                }
                else if ((LongDistanceModem == Modem.Model.None) && (IsEthernetGateway))
                {
                    return mGateway.IsConnected;
                }
                else if ((LongDistanceModem != Modem.Model.None) && (IsEthernetGateway))
                {
                    return (mModem.IsConnected && mGateway.IsConnected);
                }
                else
                    return true;
            }
        }

        #endregion

        #region Transmit Reading Operations

        /// <summary>
        /// Transmits the specifie reading combined with the reading transmitter
        /// associated with the specified transmitter type
        /// </summary>
        /// <param name="type"></param>
        /// <param name="reading"></param>
        public void TransmitReading(Int16 type, Byte[] reading)
        {
            try
            {
                if (IsModbusSlave)
                {
                    // The raw bytes are decoded according to type. If the decode throws or gives
                    // null, reading Address throws, the outer catch swallows it, and nothing is
                    // written or sent for this reading.
                    Transmitter transmitter = TransmitterProcessor.GetTransmitterObject(type, reading);

                    // Readings from these three addresses are not written to registers. Their raw
                    // bytes go straight to the modem and gateway through the byte-only overload.
                    if (transmitter.Address == 121356 || transmitter.Address == 121366 || transmitter.Address == 121358)
                    {
                        TransmitReading(reading);
                        return;
                    }

                    // Each case writes the decoded values into the slave's registers first. It
                    // then packs them into a calculated-parameter record whose size matches the
                    // value count (single, double or triple) and sends that through the modem and
                    // gateway instead of the raw reading.
                    switch (transmitter.Type)
                    {
                        case TransmitterType.Pressure:
                            #region Pressure

                            PressureTransmitter pressure = (PressureTransmitter)transmitter;

                            //write velbero pressure reading to modbus register
                            mMODBUSSlave.WriteVelberoPressureReadingToMODBUS(ref pressure);

                            // Three values are packed for pressure: calculated pressure, raw
                            // output voltage and raw battery voltage, each widened to double.
                            TransmitCalculatedParameters(new TripleCalculatedParameterTransmitter(pressure.Address,
                                TransmitterType.Pressure, Convert.ToDouble(pressure.CalculatedPressure),
                                Convert.ToDouble(pressure.RawOutputVoltage),
                                Convert.ToDouble(pressure.RawBatteryVoltage),
                                pressure.LowBattery, pressure.Time).ToBytes());

                            #endregion
                            break;

                        case TransmitterType.Temperature:
                            #region Temperature

                            TemperatureTransmitter temperature = (TemperatureTransmitter)transmitter;

                            //write velbero temperature reading to the modbus register
                            mMODBUSSlave.WriteVelberoTemperatureReadingToMODBUS(ref temperature);

                            // Temperature carries two probe values, so the two-value record is
                            // used.
                            TransmitCalculatedParameters(new DoubleCalculatedParameterTransmitter(temperature.Address,
                                TransmitterType.Temperature, Convert.ToDouble(temperature.Temperature1),
                                Convert.ToDouble(temperature.Temperature2),
                                temperature.LowBattery, temperature.Time).ToBytes());

                            #endregion
                            break;

                        case TransmitterType.CPUTemperature:

                            #region CPUTemperature

                            CPUTemperatureTransmitter cputemp = (CPUTemperatureTransmitter)transmitter;

                            mMODBUSSlave.WriteVelberoReadingToMODBUS(cputemp.Address, Convert.ToSingle(cputemp.Temperature));

                            // false takes the low-battery position here; the pulse-count case
                            // passes the transmitter's own flag in that position.
                            TransmitCalculatedParameters(new SingleCalculatedParameterTransmitter(cputemp.Address,
                                TransmitterType.CPUTemperature, Convert.ToDouble(cputemp.Temperature), false,
                                cputemp.Time).ToBytes());

                            #endregion
                            break;

                        case TransmitterType.CPUVoltage:

                            #region CPUVoltage

                            CPUVoltageTransmitter cpuvolt = (CPUVoltageTransmitter)transmitter;

                            mMODBUSSlave.WriteVelberoReadingToMODBUS(cpuvolt.Address, cpuvolt.Voltage);

                            TransmitCalculatedParameters(new SingleCalculatedParameterTransmitter(cpuvolt.Address,
                                TransmitterType.CPUVoltage, Convert.ToDouble(cpuvolt.Voltage), false,
                                cpuvolt.Time).ToBytes());

                            #endregion
                            break;

                        case TransmitterType.MODBUS:

                            #region MODBUS

                            MODBUSTransmitter modbus = (MODBUSTransmitter)transmitter;

                            mMODBUSSlave.WriteVelberoMODBUSReadingToMODBUS(ref modbus);

                            // Modbus readings are not packed into one record. Each mapped register
                            // value is sent as its own record, 50 ms apart.
                            TransmitMappedModbusRegisters(ref modbus);

                            #endregion
                            break;

                        case TransmitterType.BatterySOC:

                            #region BatterySOC

                            BatterySOCTransmitter availcapcty = (BatterySOCTransmitter)transmitter;

                            mMODBUSSlave.WriteVelberoReadingToMODBUS(availcapcty.Address, availcapcty.StateOfCharge);

                            TransmitCalculatedParameters(new SingleCalculatedParameterTransmitter(availcapcty.Address,
                                TransmitterType.BatterySOC, Convert.ToDouble(availcapcty.StateOfCharge), false,
                                availcapcty.Time).ToBytes());

                            #endregion
                            break;

                        case TransmitterType.PulseFlow:
                            #region Pulse and Flow

                            PulseFlowTransmitter pulseflow = (PulseFlowTransmitter)transmitter;

                            mMODBUSSlave.WriteVelberoPulseFlowReadingToMODBUS(ref pulseflow);

                            TransmitCalculatedParameters(new TripleCalculatedParameterTransmitter(pulseflow.Address,
                                TransmitterType.PulseFlow, Convert.ToDouble(pulseflow.PulseCount),
                                Convert.ToDouble(pulseflow.CumulativeFlow),
                                Convert.ToDouble(pulseflow.FlowRate),
                                pulseflow.LowBattery, pulseflow.Time).ToBytes());

                            #endregion
                            break;

                        case TransmitterType.PulseCount:

                            #region Pulse Count

                            PulseTransmitter pulsecntr = (PulseTransmitter)transmitter;

                            mMODBUSSlave.WriteVelberoReadingToMODBUS(pulsecntr.Address, Convert.ToSingle(pulsecntr.PulseCount));

                            // Pulse count is the only case whose send depends on IsConnected. The
                            // register write above happens whatever the link state.
                            if (IsConnected)
                            {
                                TransmitCalculatedParameters(new SingleCalculatedParameterTransmitter(pulsecntr.Address,
                                    TransmitterType.PulseCount, Convert.ToDouble(pulsecntr.PulseCount),
                                    pulsecntr.LowBattery, pulsecntr.Time).ToBytes());
                            }

                            #endregion
                            break;

                        case TransmitterType.RSSI:

                            #region RSSI

                            RSSITransmitter rssi = (RSSITransmitter)transmitter;

                            mMODBUSSlave.WriteVelberoReadingToMODBUS(rssi.Address, Convert.ToSingle(rssi.RSSI));

                            TransmitCalculatedParameters(new SingleCalculatedParameterTransmitter(rssi.Address,
                                TransmitterType.RSSI, Convert.ToDouble(rssi.RSSI), false,
                                rssi.Time).ToBytes());

                            #endregion
                            break;

                        // Types not listed are neither written to registers nor sent.
                        default: break;
                    }                    
                }
                else
                {
                    // Without the Modbus slave, the raw bytes go to each configured channel. Each
                    // channel has its own try, so a modem failure does not stop the gateway send.
                    if (LongDistanceModem != Modem.Model.None)
                    {
                        //transmit the reading to the server using a modem if selected
                        try
                        {
                            mModem.TransmitData(reading);
                        }
                        catch { }
                    }

                    if (IsEthernetGateway)
                    {
                        //tranmit the reading to the server using tcpip gateway
                        try
                        {
                            TransmitEthernetGatewayReading(reading);
                        }
                        catch { }
                    }

                    if (HasMTAnalogOutput)
                    {
                        try
                        {
                            // The analog board decodes the reading again on its own. Only pressure
                            // and temperature readings change its outputs; other types are decoded
                            // and dropped.
                            Transmitter transmitter2 = TransmitterProcessor.GetTransmitterObject(type, reading);

                            switch (transmitter2.Type)
                            {
                                case TransmitterType.Pressure:
                                    PressureTransmitter pressure = (PressureTransmitter)transmitter2;

                                    //perform write on analog board
                                    mAOCntrl.WriteVelberoPressureReadingToAO(ref pressure);

                                    break;

                                case TransmitterType.Temperature:
                                    TemperatureTransmitter temperature = (TemperatureTransmitter)transmitter2;

                                    mAOCntrl.WriteVelberoTemperatureReadingToAO(ref temperature);

                                    break;
                            }

                        }
                        catch
                        {

                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Trasmits the specified reading
        /// </summary>
        /// <param name="reading"></param>
        public void TransmitReading(Byte[] reading)
        {
            //transmit the reading to the server using a modem if selected
            try
            {
                // Sends the bytes unchanged to each configured channel. The gateway path still
                // expands a reading whose first byte marks it as Modbus into mapped-register
                // records.
                if (LongDistanceModem != Modem.Model.None)
                {
                    mModem.TransmitData(reading);
                }
            }
            catch { }

            //tranmit the reading to the server using tcpip gateway
            try
            {
                if (IsEthernetGateway)
                {
                    TransmitEthernetGatewayReading(reading);
                }
            }
            catch { }
        }

        /// <summary>
        /// Parses raw Modbus reading bytes and sends only the mapped register values; nothing goes
        /// out as one whole record. Any parse or send failure is swallowed.
        /// </summary>
        public void TransmitMODBUSReading(Byte[] reading)
        {
            try
            {
                //convert the reading to modbus transmitter instance
                MODBUSTransmitter modbus = new MODBUSTransmitter(reading);

                //transmit the mapped modbus registers
                TransmitMappedModbusRegisters(ref modbus);
            }
            catch { }
        }        

        /// <summary>
        /// Splits one Modbus reading's register block into typed values using the map entries for
        /// its address. Each value is sent as a separate third-party record through the modem and
        /// gateway.
        /// </summary>
        private void TransmitMappedModbusRegisters(ref MODBUSTransmitter modbus)
        {
            MODBUSZDVSingleInstrumentMapEntry[] modbusentries = null;
            MODBUSZDVSingleInstrumentMapEntry modbusentry;
            byte[] tbytes;
            object value;
            DataType type = DataType.ZDV_None;
            int h, k;

            try
            {
                //get a copy of the registers
                byte[] tregs = new byte[modbus.RegisterData.Length];
                // Parsing reads this copy; the modbus object itself is disposed after the loop.
                Array.Copy(modbus.RegisterData, 0, tregs, 0, tregs.Length);

                //get the packed registers according to the number of all packed entries found
                modbusentries = MODBUSZDVInstrumentMap.GetNestedTransmitterIDsByTransmitterID(modbus.Address);

                if (modbusentries != null)
                {
                    // h is the byte cursor into tregs. Each entry moves it by 2 or 4 bytes, or by
                    // 8 for the two-part date. For example, a float, an Int16 and an Int32 entry
                    // read bytes 0-3, 4-5 and 6-9. An entry of unknown type reads nothing and
                    // leaves the next entry at the same offset.
                    h = 0;

                    for (k = 0; k < modbusentries.Length; k++)
                    {
                        // A failure inside one entry skips only that entry, and the loop goes on
                        // with the next.
                        try
                        {
                            modbusentry = modbusentries[k];

                            #region Extract from register

                            switch (modbusentry.RegisterType)
                            {
                                case RegisterDataType.FloatingPoint:
                                    tbytes = GetRegisterDataToBytes(ref tregs, ref h, 4);
                                    type = DataType.ZDV_Float;
                                    value = BigEndian.ConvertToIEEEFloat(tbytes);
                                    break;
                                case RegisterDataType.FloatingPointReverse:
                                    tbytes = GetRegisterDataToBytes(ref tregs, ref h, 4);
                                    type = DataType.ZDV_Float;
                                    value = BigEndian.ConvertToIEEEFloatReverse(tbytes);
                                    break;
                                case RegisterDataType.Int16:
                                    tbytes = GetRegisterDataToBytes(ref tregs, ref h, 2);
                                    type = DataType.ZDV_Int16;
                                    value = BigEndian.ConvertToInt16(tbytes);
                                    break;
                                case RegisterDataType.Int32:
                                    tbytes = GetRegisterDataToBytes(ref tregs, ref h, 4);
                                    type = DataType.ZDV_Int32;
                                    value = BigEndian.ConvertToInt32(tbytes);
                                    break;
                                case RegisterDataType.Int32Reverse:
                                    tbytes = GetRegisterDataToBytes(ref tregs, ref h, 4);
                                    type = DataType.ZDV_Int32;
                                    value = BigEndian.ConvertToInt32Reverse(tbytes);
                                    break;
                                case RegisterDataType.UINT16:
                                    tbytes = GetRegisterDataToBytes(ref tregs, ref h, 2);
                                    type = DataType.ZDV_Int16;
                                    value = BigEndian.ConvertToUInt16(tbytes);
                                    break;
                                case RegisterDataType.UINT32:
                                    tbytes = GetRegisterDataToBytes(ref tregs, ref h, 4);
                                    type = DataType.ZDV_Int32;
                                    // UINT32 reuses the signed conversion and then casts, so a
                                    // register that reads as -1 becomes 4294967295. The Reverse
                                    // variant uses a dedicated unsigned converter.
                                    value = (uint)BigEndian.ConvertToInt32(tbytes);
                                    break;
                                case RegisterDataType.UINT32Reverse:
                                    tbytes = GetRegisterDataToBytes(ref tregs, ref h, 4);
                                    type = DataType.ZDV_Int32;
                                    value = BigEndian.ConvertToUInt32Reverse(tbytes);
                                    break;
                                case RegisterDataType.UnixTimeSec:
                                    tbytes = GetRegisterDataToBytes(ref tregs, ref h, 4);
                                    // The value is seconds since midnight on 1 January 1970, read
                                    // in reverse word order. For example, 86400 lands one day
                                    // later. The resulting DateTime has an unspecified Kind.
                                    uint ut = BigEndian.ConvertToUInt32Reverse(tbytes);
                                    DateTime dt = new DateTime(1970, 1, 1);
                                    type = DataType.ZDV_DateTime;
                                    value = dt.AddSeconds(ut);
                                    break;
                                case RegisterDataType.RoxarTimeDate:
                                    // Reads two 4-byte groups. The first is a seconds count; the
                                    // second holds the date bytes that GetRoxarModbusDateTime
                                    // decodes. Together they take 8 bytes.
                                    tbytes = GetRegisterDataToBytes(ref tregs, ref h, 4);
                                    uint time = BigEndian.ConvertToUInt32Reverse(tbytes);
                                    tbytes = GetRegisterDataToBytes(ref tregs, ref h, 4);
                                    type = DataType.ZDV_DateTime;
                                    value = GetRoxarModbusDateTime(time, tbytes);
                                    break;
                                default:
                                    {
                                        // A null value means the entry is not sent, but the cursor
                                        // has still not moved.
                                        value = null;
                                    } break;
                            }

                            #endregion

                            // Entries with address 0 still use up their bytes but are never sent,
                            // so a map can step over registers it does not want.
                            if ((value != null) && (modbusentry.TransmitterAddress != 0))
                            {
                                //get transmitter in bytes
                                tbytes = new ThirdPartyTransmitter(modbusentry.TransmitterAddress, type, value, modbus.Time).ToBytes();

                                //transmit the reading
                                TransmitCalculatedParameters(tbytes);

                                //put the thread to sleep for 50ms
                                System.Threading.Thread.Sleep(50);
                            }
                        }
                        catch { }
                    }

                    // Runs only when map entries were found; a reading with no map is not disposed
                    // here.
                    modbus.Dispose();
                }
            }
            catch { }
        }

        /// <summary>
        /// regcount is a byte count: callers pass 4 for a two-register value. It copies that many
        /// bytes from pos and moves pos past them. When the block is too short, the copy throws,
        /// pos stays unchanged and null is returned.
        /// </summary>
        private byte[] GetRegisterDataToBytes(ref byte[] registers, ref int pos, int regcount)
        {
            try
            {
                byte[] tbytes = new byte[regcount];
                Array.Copy(registers, pos, tbytes, 0, regcount);
                pos += regcount;

                return tbytes;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Parses and converts the specified byte data into the correct DateTime format
        /// </summary>
        /// <param name="time"></param>
        /// <param name="datebytes"></param>
        /// <returns></returns>
        private DateTime GetRoxarModbusDateTime(uint time, byte[] datebytes)
        {
            try
            {
                // The first date byte counts years from 1900, followed by the month and the day.
                // Any further bytes are ignored. The time value is added as seconds to midnight of
                // that day, so 3600 gives 01:00.
                int year = datebytes[0] + 1900;
                int month = datebytes[1];
                int day = datebytes[2];

                return (new DateTime(year, month, day, 0, 0, 0).AddSeconds(time));
            }
            catch
            {
                // An out-of-range month or day makes the constructor throw. MinValue is returned
                // instead and is still sent by the caller as a reading value.
                return DateTime.MinValue;
            }
        }

        private void TransmitCalculatedParameters(Byte[] trans)
        {
            #region Transmitting Calculated Parameters

            try
            {
                // Each channel is tried on its own and failures are swallowed, so callers get no
                // sign that a record was lost.
                if (LongDistanceModem != Modem.Model.None)
                {
                    mModem.TransmitData(trans);
                }
            }
            catch { }

            //tranmit the reading to the server using tcpip gateway
            try
            {
                if (IsEthernetGateway)
                {
                    TransmitEthernetGatewayReading(trans);
                }
            }
            catch { }

            #endregion
        }

        private void TransmitEthernetGatewayReading(Byte[] reading)
        {
            #region Transmit Ethernet Gateway Reading

            // The LAN LED is lit for the send attempt and cleared afterwards, even when the
            // gateway is not connected. Exceptions are not caught here; every caller wraps this
            // call in a try.
            LEDController.ChangeLEDStatus((Int16)LEDController.LANPort, true);

            if (DisplayOverview)
                OnLEDChanged(new LEDChangedEventArgs((Int16)LEDController.LANPort, true));

            // When the gateway is not connected, the reading is not passed to it.
            if (mGateway.IsConnected)
            {
                //transmitting
                OnStatusChange(new StatusChangeEventArgs(FieldTransceiverStatus.SendingData, DateTime.Now));

                //intercept any modbus transmission and transmit the mapped registers instead
                if (reading[0] == (byte)TransmitterType.MODBUS)
                {
                    MODBUSTransmitter modbustrans = (MODBUSTransmitter)TransmitterProcessor.GetTransmitterObject((Int16)reading[0],
                        reading);

                    TransmitMappedModbusRegisters(ref modbustrans);
                }
                else
                {
                    mGateway.SendReading(reading);
                }                
            }

            LEDController.ChangeLEDStatus((Int16)LEDController.LANPort, false);

            if (DisplayOverview)
                OnLEDChanged(new LEDChangedEventArgs((Int16)LEDController.LANPort, false));

            #endregion
        }

        #endregion

        #region Long Distance Modem Functions (GSM & CDMA)

        private void InitModem()
        {
            try
            {
                // Handlers are attached only when the controller is created, so calling InitModem
                // on each Start does not subscribe twice. The port settings below are read from
                // configuration again every time.
                if(mModem == null)
                {
                    // Built for the model set at first start; a later change to LongDistanceModem
                    // does not rebuild the controller.
                    mModem = new TransmissionModemController(LongDistanceModem);
                    mModem.ApplicationCommandDataReceived += new ApplicationCommandDataEventHandler(mModem_ApplicationCommandDataReceived);
                    mModem.ReadyToTransmitTimerElapsed += new ReadyToTransmitEventHandler(mModem_ReadyToTransmitTimerElapsed);
                    mModem.SignalStrengthReceived += new SignalStrengthEventHandler(mModem_SignalStrengthReceived);
                    mModem.BeginReceive += new BeginDataReceiveEventHandler(mModem_BeginReceive);
                    mModem.BeginTransmit += new BeginDataTransmitEventHandler(mModem_BeginTransmit);
                    mModem.EndReceive += new EndDataReceiveEventHandler(mModem_EndReceive);
                    mModem.EndTransmit += new EndDataTransmitEventHandler(mModem_EndTransmit);
                    mModem.Disconnected += new DisconnectedEventHandler(mModem_Disconnected);
                    mModem.Connected += new ConnectedEventHandler(mModem_Connected);
                    mModem.Reconnected += new ConnectedEventHandler(mModem_Reconnected);
                    mModem.ResetModem += new ResetModemEventHandler(mModem_ResetModem);

                }

                mModem.COMPort = Velbero.FT.Configuration.Reader.LDCOMPort;
                mModem.BaudRate = Velbero.FT.Configuration.Reader.LDBaudRate;
                // Scaled by 1000, the seconds-to-milliseconds step, so a configured 60 becomes
                // 60000.
                mModem.TransmitInterval = Velbero.FT.Configuration.Reader.LDModemTransmitInterval * 1000;
            }
            catch (Exception ex)
            {
                FTDebug.WriteLine("DataTransmissionController.InitModem(): EXCEPTION : " + ex.Message);
            }
        }

        /// <summary>
        /// Starts the modem communication channel used to transmit data accross long distances
        /// </summary>
        private bool StartModem()
        {
            try
            {
                FTDebug.WriteLine("DataTransmissionController.StartModem(): MESSAGE : starting modem");

                // The steps run in this order: power on and connect, send the serial number (and
                // ask for time when there is no gateway), wait for time sync, then read signal
                // strength. Any step failing returns false.
                if (ConnectModem())
                {
                    //connected to modem
                    FTDebug.WriteLine("DataTransmissionController.StartModem(): SUCCESS : Connection to modem succeeded");

                    //send serial and master
                    if (AuthenticateModemWithServer())
                    {
                        //authentication to server successful
                        FTDebug.WriteLine("DataTransmissionController.StartModem(): SUCCESS : Authentication with server suceeded");

                        // When authentication already waited for the time, the flag is set and
                        // this loop ends at once. With a gateway configured, authentication asks
                        // for no time, so this is the only wait before StartModem fails.
                        DateTime stdt = DateTime.Now.AddSeconds(30);

                        while (!IsTimeSynchronised && (DateTime.Now < stdt))
                        {
                            System.Threading.Thread.Sleep(250);
                        }

                        if (!IsTimeSynchronised)
                        {
                            return false;
                        }

                        OnStatusChange(new StatusChangeEventArgs(FieldTransceiverStatus.AwaitingData, DateTime.UtcNow));

                        //determine the signal strength
                        mModem.DetermineSignalStrength();

                        return true;
                    }
                    else
                    {
                        //authentication with server failed
                        FTDebug.WriteLine("DataTransmissionController.StartModem(): FAILURE : Authentication with server failed");
                    }
                }
                else
                {
                    FTDebug.WriteLine("DataTransmissionController.StartModem(): FAILURE : Connection to modem failed");
                }

                return false;
            }
            catch (Exception ex)
            {
                FTDebug.WriteLine("DataTransmissionController.StartModem(): EXCEPTION : " + ex.Message);
                return false;
            }            
        }

        /// <summary>
        /// Disconnects the modem from the server
        /// </summary>
        private void StopModemController()
        {
            try
            {
                // Every stop, including each reset through mModem_ResetModem, lasts at least 10 s
                // because of the wait below.
                SwitchController.SwitchOffLDModem();                
                System.Threading.Thread.Sleep(10000);
            }
            catch { }
        }

        /// <summary>
        /// Powers on the modem and connects to it
        /// </summary>
        private bool ConnectModem()
        {
            try
            {
                // Power comes first, then 5 s for the modem to come up, then the serial connect.
                // On success, another 10 s pass before the status is raised, so a successful
                // connect takes at least 15 s.
                SwitchController.SwitchOnLDModem();
                System.Threading.Thread.Sleep(5000);

                if (mModem.Connect())
                {
                    System.Threading.Thread.Sleep(10000);

                    OnStatusChange(new StatusChangeEventArgs(FieldTransceiverStatus.TransmissionModemConnectionConfirmed, DateTime.Now));

                    // The modem LED is turned off once the modem is connected. From then on, the
                    // begin and end handlers light it only during each receive or transmit.
                    LEDController.ChangeLEDStatus((Int16)LEDController.ModemStatusPort, false);

                    if (DisplayOverview)
                        OnLEDChanged(new LEDChangedEventArgs((Int16)LEDController.ModemStatusPort, false));

                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                FTDebug.WriteLine("DataTransmissionController.ConnectModem(): EXCEPTION : " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// This method sends the field transceivers serial number to the server and awaits the 
        /// response.  This function also requests the current UTC time from the server once
        /// the server has deemed the field transceiver capable of communication (serial number
        /// registered on the server).  
        /// </summary>
        /// <returns></returns>
        protected virtual bool AuthenticateModemWithServer()
        {
            #region System.Func.AuthenticateModemWithServer() : Implementation
            bool ret = false;
            try
            {
                OnStatusChange(new StatusChangeEventArgs(FieldTransceiverStatus.AttemptingToConnect, DateTime.Now));

                FTDebug.WriteLine("DataTransmissionController.AuthenticateModemWithServer(): MESSAGE : sending Field Transceiver details.");

                //send the message to the server
                ret = mModem.SendFTSerialNumber((Int16)Velbero.FT.Configuration.Reader.SerialNoAsInteger);

                // A false result from sending the serial number is returned as is; no time is
                // requested.
                if (ret)
                {
                    FTDebug.WriteLine("DataTransmissionController.AuthenticateModemWithServer(): SUCCESS : Field Transceiver details sent.");

                    OnStatusChange(new StatusChangeEventArgs(FieldTransceiverStatus.SendingDeviceName, DateTime.Now));

                    //let the server to process the serial number and initialize the connection
                    System.Threading.Thread.Sleep(3000);

                    //connection to server has been established at this point
                    //request current time from server
                    if (!IsEthernetGateway)
                    {
                        // Time is asked for over the modem only when there is no gateway. With a
                        // gateway, ret keeps the serial-number result, and the gateway's own
                        // authentication makes the time request.
                        OnStatusChange(new StatusChangeEventArgs(FieldTransceiverStatus.SystemTimeRequested, DateTime.Now));

                        FTDebug.WriteLine("SiemensMC55T.RequestMasterTime(): MESSAGE : Requesting Master Time.");

                        // The result of the request is only logged. Whether authentication
                        // succeeds depends on IsTimeSynchronised below.
                        if (mModem.RequestMasterTime((Int16)Velbero.FT.Configuration.Reader.SerialNoAsInteger))
                        {
                            FTDebug.WriteLine("SiemensMC55T.RequestMasterTime(): SUCCESS : Master Time received.");
                        }
                        else
                        {
                            FTDebug.WriteLine("SiemensMC55T.RequestMasterTime(): FAILURE : Master Time not received.");
                        }

                        // The server's time reply is awaited for 30 s, the window StartModem allows
                        // it. Without it authentication fails, so StartModem fails and start-up
                        // goes on; a later reply still sets the time.
                        DateTime stdt = DateTime.Now.AddSeconds(30);

                        while (!IsTimeSynchronised && (DateTime.Now < stdt))
                        {
                            FTDebug.WriteLine("DataTransmissionController.AuthenticateModemWithServer(): MESSAGE : waiting to synchronize time.");
                            System.Threading.Thread.Sleep(1000);
                        }

                        ret = IsTimeSynchronised;
                    }
                }

                return ret;
            }
            catch (Exception ex)
            {
                FTDebug.WriteLine("DataTransmissionController.AuthenticateModemWithServer(): EXCEPTION : " + ex.Message);
                return false;
            }
            #endregion
        }

        //handlers
        private void mModem_ApplicationCommandDataReceived(object sender, TransmitterDataEventArgs e)
        {
            // Server commands from the modem and from the gateway both arrive as
            // ApplicationCommandDataReceived, so subscribers cannot tell which channel they came
            // from.
            OnApplicationCommandDataReceived(e);
        }
        private void mModem_ReadyToTransmitTimerElapsed(object sender, EventArgs e)
        { }        
        private void mModem_SignalStrengthReceived(object sender, SignalStrengthEventArgs e)
        {
            OnSignalStrengthReceived(e);
        }
        private void mModem_BeginReceive(object sender, EventArgs e)
        {
            // The begin and end pairs for receive and transmit light the modem LED for the length
            // of each exchange.
            LEDController.ChangeLEDStatus((Int16)LEDController.ModemStatusPort, true);

            if (DisplayOverview)
                OnLEDChanged(new LEDChangedEventArgs((Int16)LEDController.ModemStatusPort, true));
        }
        private void mModem_BeginTransmit(object sender, EventArgs e)
        {
            LEDController.ChangeLEDStatus((Int16)LEDController.ModemStatusPort, true);

            if (DisplayOverview)
                OnLEDChanged(new LEDChangedEventArgs((Int16)LEDController.ModemStatusPort, true));
        }
        private void mModem_EndReceive(object sender, EventArgs e)
        {
            LEDController.ChangeLEDStatus((Int16)LEDController.ModemStatusPort, false);

            if(DisplayOverview)
                OnLEDChanged(new LEDChangedEventArgs((Int16)LEDController.ModemStatusPort, false));
        }
        private void mModem_EndTransmit(object sender, EventArgs e)
        {
            LEDController.ChangeLEDStatus((Int16)LEDController.ModemStatusPort, false);

            if (DisplayOverview)
                OnLEDChanged(new LEDChangedEventArgs((Int16)LEDController.ModemStatusPort, false));
        }
        private void mModem_Disconnected(object sender, DisconnectedEventArgs e)
        {
            // Passed on unchanged. Unlike a gateway drop, a modem drop starts no reconnect here.
            OnDisconnected(e);
        }
        private void mModem_Connected(object sender, EventArgs e)
        {
            
        }
        private void mModem_Reconnected(object sender, EventArgs e)
        {
            // Raised as ModemReconnected, a separate event from Connected; the plain Connected
            // handler above does nothing.
            OnModemReconnected(e);
        }
        private void mModem_ResetModem(object sender, EventArgs e)
        {
            // A reset is handled here: power off and wait 10 s, then run the full start sequence
            // again. This blocks whoever raised the event for at least 25 s plus authentication
            // and the time wait. The result of StartModem is ignored.
            StopModemController();
            StartModem();
        }
    
        #endregion

        #region Gateway TCPIP Functions

        private void InitGateway()
        {
            // Created once from the configured host and port. Stop does not clear it, so later
            // changes to those settings take effect only in a new controller instance.
            if (mGateway == null)
            {
                //create new instance
                mGateway = new GatewayConnection(Reader.HostServerIPAddress, Reader.HostServerPort);

                //register events
                mGateway.ApplicationCommandData += new ApplicationCommandDataEventHandler(mGateway_ApplicationCommandData);
                mGateway.Connecting += new ConnectingEventHandler(mGateway_Connecting);
                mGateway.Connected += new Velbero.FT.TCPIP.ConnectedEventHandler(mGateway_Connected);
                mGateway.DataReceived += new DataReceivedEventHandler(mGateway_DataReceived);
                mGateway.Disconnected += new DisconnectedEventHandler(mGateway_Disconnected);
                mGateway.TransmitterData += new TransmitterDataEventHandler(mGateway_TransmitterData);
            }
        }

        /// <summary>
        /// StartGateway tries again after every failed connect or failed authentication, each
        /// attempt waiting 3 s first, until one succeeds. It goes back to the start in place, so a
        /// long outage does not grow the stack. Only an exception returns false.
        /// </summary>
        private bool StartGateway()
        {
            #region Start TCPIP Gateway Functions

            try
            {
            Retry:
                System.Threading.Thread.Sleep(3000);

                FTDebug.WriteLine("GatewayConnection.Connect() : MESSAGE : Connecting to " +
                    Reader.HostServerIPAddress.ToString() + ":" + Reader.HostServerPort.ToString());

                // A failed connect calls Disconnect before retrying. A connect that succeeds but
                // fails authentication retries without disconnecting.
                if (mGateway.Connect())
                {
                    //registers the successfull connection
                    FTDebug.WriteLine("DataTransmissionController.StartGateway() : SUCCESS : Gateway Connected");
                    OnStatusChange(new StatusChangeEventArgs(FieldTransceiverStatus.EthernetConnectionConfirmed, DateTime.Now));

                    // The LAN LED is turned off once the socket connects; authentication then
                    // lights it around each send.
                    LEDController.ChangeLEDStatus((Int16)LEDController.LANPort, false);

                    if (DisplayOverview)
                        OnLEDChanged(new LEDChangedEventArgs((Int16)LEDController.LANPort, false));

                    if (AuthenticateGatewayWithServer())
                    {
                        FTDebug.WriteLine("DataTransmissionController.StartGateway() : SUCCESS : Authentication Complete");
                        // Listening starts only after authentication, so server commands are
                        // handled only once the serial number and time request have gone out.
                        mGateway.StartListening();
                        return true;
                    }
                }
                else
                {
                    FTDebug.WriteLine("DataTransmissionController.StartGateway() : FAILURE : Unable to connect");

                    mGateway.Disconnect();
                }
                goto Retry;
            }
            catch (Exception ex)
            {
                FTDebug.WriteLine("DataTransmissionController.StartGateway() : EXCEPTION : " + ex.Message);
                return false;
            }

            #endregion
        }

        /// <summary>
        /// This method sends the field transceivers serial number to the server and awaits the 
        /// response.  This function also requests the current UTC time from the server once
        /// the server has deemed the field transceiver capable of communication (serial number
        /// registered on the server).  
        /// </summary>
        /// <returns></returns>
        protected virtual bool AuthenticateGatewayWithServer()
        {
            #region System.Func.AuthenticateGatewayWithServer() : Implementation
            bool ret = false;
            try
            {
                OnStatusChange(new StatusChangeEventArgs(FieldTransceiverStatus.AttemptingToConnect, DateTime.Now));

                // The LAN LED brackets each send to the server: it is on while the serial number
                // is sent and on again while time is requested.
                LEDController.ChangeLEDStatus((Int16)LEDController.LANPort, true);
                
                if (DisplayOverview)
                    OnLEDChanged(new LEDChangedEventArgs((Int16)LEDController.LANPort, true));

                ret = mGateway.SendFTSerialNumber((Int16)Velbero.FT.Configuration.Reader.SerialNoAsInteger);

                LEDController.ChangeLEDStatus((Int16)LEDController.LANPort, false);

                if (DisplayOverview)
                    OnLEDChanged(new LEDChangedEventArgs((Int16)LEDController.LANPort, false));

                if (ret)
                {
                    //serial number sent confirmed
                    FTDebug.WriteLine("DataTransmissionController.AuthenticateGatewayWithServer() : SUCCESS : FT Serial Number Sent");

                    OnStatusChange(new StatusChangeEventArgs(FieldTransceiverStatus.SendingDeviceName, DateTime.Now));

                    //let the server to process the serial number and initialize the connection
                    System.Threading.Thread.Sleep(100);


                    LEDController.ChangeLEDStatus((Int16)LEDController.LANPort, true);

                    if (DisplayOverview)
                        OnLEDChanged(new LEDChangedEventArgs((Int16)LEDController.LANPort, true));

                    //connection to server has been established at this point
                    //request current time from server
                    OnStatusChange(new StatusChangeEventArgs(FieldTransceiverStatus.SystemTimeRequested, DateTime.Now));

                    // Unlike the modem path, success here means only that the time request was
                    // sent; there is no wait for IsTimeSynchronised.
                    ret = mGateway.RequestMasterTime((Int16)Velbero.FT.Configuration.Reader.SerialNoAsInteger);

                    if (ret)
                    {
                        FTDebug.WriteLine("DataTransmissionController.StartGateway() : SUCCESS : Master Time requested");
                    }
                    else
                    {
                        FTDebug.WriteLine("DataTransmissionController.StartGateway() : FAILURE : Unable to request master time");
                    }

                    LEDController.ChangeLEDStatus((Int16)LEDController.LANPort, false);

                    if (DisplayOverview)
                        OnLEDChanged(new LEDChangedEventArgs((Int16)LEDController.LANPort, false));
                }
                else
                {
                    FTDebug.WriteLine("DataTransmissionController.AuthenticateGatewayWithServer() : FAILURE : Unable to FT Serial Number");
                }

                return ret;
            }
            catch (Exception ex)
            {
                FTDebug.WriteLine("DataTransmissionController.AuthenticateGatewayWithServer() : EXCEPTION : " + ex.Message);
                return false;
            }
            #endregion
        }

        private void mGateway_ApplicationCommandData(object sender, TransmitterDataEventArgs e)
        {
            OnApplicationCommandDataReceived(e);
        }
        private void mGateway_DataReceived(object sender, DataReceivedEventArgs e)
        {
        }
        /// <summary>
        /// Subscribers hear of the drop first. The LAN LED is then left lit, and StartGateway runs
        /// on this handler's thread, returning only after a reconnect and authentication succeed or
        /// an exception occurs.
        /// </summary>
        private void mGateway_Disconnected(object sender, DisconnectedEventArgs e)
        {
            try
            {
                FTDebug.WriteLine("DataTransmissionController.mGateway_Disconnected(): MESSAGE : Ethernet Gateway Disconnected");

                //invoke DC event
                OnDisconnected(e);

                LEDController.ChangeLEDStatus((Int16)LEDController.LANPort, true);

                if (DisplayOverview)
                    OnLEDChanged(new LEDChangedEventArgs((Int16)LEDController.LANPort, true));

                //Try to connect again
                StartGateway();
            }
            catch (Exception ex)
            {
                FTDebug.WriteLine("DataTransmissionController.mGateway_Disconnected(): EXCEPTION : " + ex.Message);
            }
        }
        private void mGateway_TransmitterData(object sender, TransmitterDataEventArgs e)
        {
            System.Console.WriteLine("mGateway_TransmitterData invoked");

            // RSSI readings are decoded here only to print them to the console; every payload is
            // passed on unchanged below.
            if (e.TransmitterType == (short)TransmitterType.RSSI)
            {
                System.Console.WriteLine("mGateway_TransmitterData RSSI Status Transmitter");
                RSSITransmitter t = new RSSITransmitter(e.TransmitterData);
                System.Console.WriteLine("mGateway_TransmitterData value:" + t.RSSI.ToString()+ " time:" + t.Time.ToString());
            }

            OnTransmitterDataReceived(e);
        }
        private void mGateway_Connected(object sender, EventArgs e)
        {
            OnGatewayConnected(e);
        }
        private void mGateway_Connecting(object sender, EventArgs e)
        {
            // Raised only in overview mode, with a value of 0 attached.
            if (DisplayOverview)
            {
                OnStatusChange(new StatusChangeEventArgs(FieldTransceiverStatus.TryingToConnectToVelberoGateway, DateTime.Now,
                    (Int16)0));
            }
        }
        #endregion

        #region ModbusSlave

        private bool StartModbusSlave()
        {
            try
            {
                // A new slave and a new handler subscription are made on every call, unlike the
                // other channels, which reuse their controllers.
                mMODBUSSlave = new MODBUSSlave();

                mMODBUSSlave.RequestReceived += new MODBUSRequestEventHandler(mMODBUSSlave_RequestReceived);

                // All serial and width settings are copied from the configurator before Start,
                // because the slave opens its port with them.
                mMODBUSSlave.BaudRate = MODBUSConfigurator.BaudRate;
                mMODBUSSlave.COMPort = MODBUSConfigurator.COMPort;
                mMODBUSSlave.DataBits = MODBUSConfigurator.Databits;
                mMODBUSSlave.Parity = MODBUSConfigurator.Parity;
                mMODBUSSlave.StopBits = MODBUSConfigurator.StopBits;
                mMODBUSSlave.Is16Bit = MODBUSConfigurator.Is16Bit;
                mMODBUSSlave.Is32Bit = MODBUSConfigurator.Is32Bit;
                mMODBUSSlave.MODBUSTransmitterMapFilePath = @"\Storage Card\Velbero\Modbus\MODBUSTransmitter.map";

                OnStatusChange(new StatusChangeEventArgs(FieldTransceiverStatus.StartingModbusSlave, DateTime.Now));

                // Start returns 0 for success. Any other code is reduced to false here, and no
                // status follows StartingModbusSlave.
                if (mMODBUSSlave.Start(MODBUSConfigurator.SlaveAddress, MODBUSConfigurator.Protocol, @"\Storage Card\Velbero\Modbus\") == 0)
                {
                    OnStatusChange(new StatusChangeEventArgs(FieldTransceiverStatus.StartedModbusSlave, DateTime.Now));
                    return true;
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        private void mMODBUSSlave_RequestReceived(object sender, MODBUSRequestEventArgs e)
        {
            OnMODBUSRequestReceived(e);
        }

        #endregion

        #region Analog Output

        /// <summary>
        /// Starts the connection to the Analog Output Board
        /// </summary>
        public bool StartAnalogOutputter()
        {
            // The first call powers the modem port switch and builds the controller with its
            // handlers. Later calls only refresh the port and start it again.
            if (mAOCntrl == null)
            {
                //power on the modem port to enable 9V for the RS232
                SwitchController.SwitchOnLDModem();

                mAOCntrl = new AnalogOutputController();

                mAOCntrl.StatusChange += new StatusChangeEventHandler(mAOCntrl_StatusChange);
                mAOCntrl.LEDChanged += new LEDChangedEventHandler(mAOCntrl_LEDChanged);
                mAOCntrl.AnalogOutputValueChanged += new AnalogOutputChannelValueChange(mAOCntrl_AnalogOutputValueChanged);
                mAOCntrl.IsDisplayView = mAnalogChannelViewDisplay;
            }

            // Set before each Start so a changed configuration takes effect on restart.
            mAOCntrl.ComPort = Configuration.Reader.IOBoardPort;

            return mAOCntrl.Start();
        }

        /// <summary>
        /// Cuts the switch shared with the modem, then stops the board. mAOCntrl must already
        /// exist, or Stop throws NullReferenceException.
        /// </summary>
        public void StopAnalogOutputter()
        {
            //shut off the modem port
            SwitchController.SwitchOffLDModem();

            mAOCntrl.Stop();
        }

        private void mAOCntrl_StatusChange(object sender, StatusChangeEventArgs e)
        {
            OnStatusChange(e);
        }
        private void mAOCntrl_LEDChanged(object sender, LEDChangedEventArgs e)
        {
            // The board's LED events are passed on only in overview mode, unlike its status and
            // value events.
            if (DisplayOverview)
                OnLEDChanged(e);
        }
        private void mAOCntrl_AnalogOutputValueChanged(object sender, AnalogOutputChannelValueChangeEventArgs e)
        {
            OnAnalogOutputValueChanged(e);
        }

        #endregion

        #region Raise Events

        /// <summary>
        /// Each On method is virtual, so a derived class can override it. Each invokes its event
        /// directly; an exception thrown by a subscriber reaches the start, send or handler path
        /// that raised it.
        /// </summary>
        protected virtual void OnStatusChange(StatusChangeEventArgs e)
        {
            if (StatusChange != null)
                StatusChange(this, e);
        }

        protected virtual void OnRTSTimerElapsed(EventArgs e)
        {
            if (RTSTimerElapsed != null)
                RTSTimerElapsed(this, e);
        }

        protected virtual void OnTimeSynchronizationNotRequired(EventArgs e)
        {
            if (TimeSynchronizationNotRequired != null)
                TimeSynchronizationNotRequired(this, e);
        }

        protected virtual void OnApplicationCommandDataReceived(TransmitterDataEventArgs e)
        {
            if (ApplicationCommandDataReceived != null)
                ApplicationCommandDataReceived(this, e);
        }

        protected virtual void OnMODBUSRequestReceived(MODBUSRequestEventArgs e)
        {
            if (MODBUSRequestReceived != null)
                MODBUSRequestReceived(this, e);
        }

        protected virtual void OnDisconnected(DisconnectedEventArgs e)
        {
            if (Disconnected != null)
                Disconnected(this, e);
        }

        protected virtual void OnGatewayConnected(EventArgs e)
        {
            if (GatewayConnected != null)
                GatewayConnected(this, e);
        }

        protected virtual void OnSignalStrengthReceived(SignalStrengthEventArgs e)
        {
            if (SignalStrengthReceived != null)
                SignalStrengthReceived(this, e);
        }

        protected virtual void OnLEDChanged(LEDChangedEventArgs e)
        {
            if (LEDChanged != null)
                LEDChanged(this, e);
        }

        protected virtual void OnAnalogOutputValueChanged(AnalogOutputChannelValueChangeEventArgs e)
        {
            if (AnalogOutputValueChanged != null)
                AnalogOutputValueChanged(this, e);
        }

        protected virtual void OnTransmitterDataReceived(TransmitterDataEventArgs e)
        {
            if (TransmitterDataReceived != null)
                TransmitterDataReceived(this, e);
        }

        protected virtual void OnModemReconnected(EventArgs e)
        {
            if (ModemReconnected != null)
                ModemReconnected(this, e);
        }

        protected virtual void OnResetModem(EventArgs e)
        {
            if (ResetModem != null)
                ResetModem(this, e);
        }

        #endregion
    }
}
