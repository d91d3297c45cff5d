/*
 * Keeps the device's control settings in static fields and moves them between a key=value text
 * file and compact binary records. Reader parses the file in its static constructor and again
 * whenever ReadConfigurationParameters is called. Writer replaces or appends one line of the same
 * file, rewrites it and then calls Reader again, so the static fields follow the file.
 * ConfigurationParameter builds and parses records made of a two-byte parameter code followed by a
 * value whose width depends on the parameter. ReadValue fills a record from Reader's current
 * fields, and the byte[] constructor turns such a record back into ParameterType and
 * ParameterValue. Parse and I/O errors are caught inside these classes and show up as null, false
 * or unchanged fields rather than as exceptions.
 */
using System;
using System.IO;
using Velbero.FT.Modem;
using Velbero.FT.MODBUS;
using System.Collections;
using System.Threading;
using Velbero.FT.External.Drivers.Serial;

namespace Velbero.FT.Configuration
{
	/// <summary>
	/// Represents each configuration parameter.
	/// Byte conversion for internal transmission
	/// </summary>

	public class ConfigurationParameter
	{
		//Each object of this class represents each parameter in the control parameter file
		private byte[]				mBytes;
		
		/// <summary>
		/// Set by each Parameter constructor and by ProcessBytes. ParameterValue is filled only by
		/// ProcessBytes, so the Parameter constructors leave it null.
		/// </summary>
		public Parameter			ParameterType;
		public object				ParameterValue;

		/// <summary>
		/// ToBytes returns null until ReadValue builds a record for a ParameterType set afterwards.
		/// </summary>
		public ConfigurationParameter()
		{

		}
		/// <summary>
		/// Parses a received record. ParameterValue stays null when the record is only the two-byte
		/// code, or when its value can't be read for that parameter.
		/// </summary>
		public ConfigurationParameter(byte[] bytes)
		{
			mBytes = bytes;
			ProcessBytes(bytes);
		}
		/// <summary>
		/// Builds a code-only, two-byte record with no value bytes.
		/// </summary>
		public ConfigurationParameter(Parameter param)
		{
            ParameterType = param;
            mBytes = ConvertToBytes(param);
		}
		public ConfigurationParameter(Parameter param, short val)
		{
            ParameterType = param;
            mBytes = ConvertToBytes(param, val);
		}
		public ConfigurationParameter(Parameter param, int val)
		{
            ParameterType = param;
            mBytes = ConvertToBytes(param, val);
		}
		public ConfigurationParameter(Parameter param, float val)
		{
            ParameterType = param;
            mBytes = ConvertToBytes(param, val);
		}
		/// <summary>
		/// Narrows the value to float, so the record carries a four-byte single, which is what
		/// DetermineValue reads back for float parameters; precision beyond float is lost.
		/// </summary>
		public ConfigurationParameter(Parameter param, double val)
		{
            ParameterType = param;
            mBytes = ConvertToBytes(param, (float)val);
		}
        /// <summary>
        /// Encodes the text with Encoding.Default and adds no length or terminator, so the value
        /// runs to the end of the record.
        /// </summary>
        public ConfigurationParameter(Parameter param, string val)
        {
            ParameterType = param;
            mBytes = ConvertToBytes(param, val);
        }

		/// <summary>
		/// Returns the stored array itself, not a copy, so any change the caller makes to it
		/// changes this object's record.
		/// </summary>
		public byte[] ToBytes()
		{
			return mBytes;
		}

        /// <summary>
        /// Rebuilds the record from Reader's current static field for ParameterType, as the code
        /// followed by GetValueBytes. Each parameter GetValueBytes handles is written with the
        /// width DetermineValue reads, so passing ToBytes() to the byte[] constructor yields a
        /// value of the same type. For an unhandled parameter GetValueBytes returns null and
        /// val.Length throws; the exception is swallowed and mBytes keeps its earlier value.
        /// </summary>
        public void ReadValue()
        {
            try
            {
                byte[] param = new byte[2];
                param = BitConverter.GetBytes((short)ParameterType);
                byte[] val = GetValueBytes(ParameterType);
                mBytes = new byte[2 + val.Length];
                Array.Copy(param, 0, mBytes, 0, 2);
			    Array.Copy(val, 0, mBytes, 2, val.Length);
            }
            catch { }

        }

		/// <summary>
		/// Example: a parameter whose code is 5 gives {5, 0} on a little-endian platform.
		/// </summary>
		private byte[] ConvertToBytes(Parameter param)
		{
			try
			{
				return BitConverter.GetBytes((short)param);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Four-byte record: the code, then the short. Example on a little-endian platform: the
		/// value 300 (0x012C) puts 0x2C in byte 2 and 0x01 in byte 3.
		/// </summary>
		private byte[] ConvertToBytes(Parameter param, short val)
		{
			try
			{
				byte[] paramByte = new byte[2];
				byte[] valueByte = new byte[2];
				byte[] returnByte = new byte[4];

				paramByte = BitConverter.GetBytes((short)param);
				valueByte = BitConverter.GetBytes(val);

				Array.Copy(paramByte, 0, returnByte, 0, 2);
				Array.Copy(valueByte, 0, returnByte, 2, 2);

				return returnByte;

			}
			catch
			{
				return null;
			}
		}
		/// <summary>
		/// Six-byte record: the code, then the four-byte int. Int-typed parameters such as the baud
		/// rate and the server port are read back with ToInt32.
		/// </summary>
		private byte[] ConvertToBytes(Parameter param, int val)
		{
			try
			{
				byte[] paramByte = new byte[2];
				byte[] valueByte = new byte[4];
				byte[] returnByte = new byte[6];

				paramByte = BitConverter.GetBytes((short)param);
				valueByte = BitConverter.GetBytes(val);

				Array.Copy(paramByte, 0, returnByte, 0, 2);
				Array.Copy(valueByte, 0, returnByte, 2, 4);

				return returnByte;
			}
			catch
			{
				return null;
			}
		}
		/// <summary>
		/// Same six-byte layout as the int overload, so only the parameter tells a reader whether
		/// bytes 2 to 5 hold an int or a float.
		/// </summary>
		private byte[] ConvertToBytes(Parameter param, float val)
		{
			try
			{
				byte[] paramByte = new byte[2];
				byte[] valueByte = new byte[4];
				byte[] returnByte = new byte[6];

				paramByte = BitConverter.GetBytes((short)param);
				valueByte = BitConverter.GetBytes(val);

				Array.Copy(paramByte, 0, returnByte, 0, 2);
				Array.Copy(valueByte, 0, returnByte, 2, 4);

				return returnByte;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// The record length is 2 plus the encoded byte count, so "abc" gives 5 bytes. A null
		/// string makes GetBytes throw, and the method then returns null.
		/// </summary>
		private byte[] ConvertToBytes(Parameter param, string val)
		{
			try
			{		
				byte[] paramByte = new byte[2];
				byte[] valueByte;

				valueByte = System.Text.Encoding.Default.GetBytes(val);
				byte[] returnByte = new byte[2 + valueByte.Length];
					
				paramByte = BitConverter.GetBytes((short)param);

				Array.Copy(paramByte, 0, returnByte, 0, 2);
				Array.Copy(valueByte, 0, returnByte, 2, valueByte.Length);
				
				return returnByte;
			}
			catch 
			{
				return null;
			}
		}

		/// <summary>
		/// Splits a record into its code and its value: bytes 0 and 1 become ParameterType, and
		/// everything after them goes to DetermineValue. A null or one-byte array makes the first
		/// copy throw, which leaves ParameterType at its default and ParameterValue null.
		/// </summary>
		private void ProcessBytes(byte[] bytes)
		{
			try
			{
				byte[] paramByte = new byte[2];
				Array.Copy(bytes, 0, paramByte, 0, 2);
				// The cast accepts any short, even one that no Parameter member has; such a code
				// falls to DetermineValue's default and gives a null value.
				ParameterType = (Parameter)BitConverter.ToInt16(paramByte,0);
				// A two-byte record carries no value, so ParameterValue is left untouched.
				if(bytes.Length >2)
				{
					int arrSize = bytes.Length - 2;
					byte[] valueByte = new byte[arrSize];
					Array.Copy(bytes, 2, valueByte, 0, arrSize);
					ParameterValue = DetermineValue(ParameterType, valueByte);
				}
			}
			catch{}
		}
		/// <summary>
		/// The record carries no type tag, so the parameter alone decides how the bytes are read.
		/// Reading starts at offset 0 and ignores any extra bytes. A value shorter than its type
		/// needs throws and yields null, as does any parameter not listed here.
		/// </summary>
		private object DetermineValue(Parameter param, byte[] val)
		{
            try
            {
                //convert val to appropriate data type
                switch (param)
                {
                    case Parameter.DiagnosticMode:
                    case Parameter.HasUniversalModem:
                    case Parameter.DataLoggingOn:
                    case Parameter.DiagnosticDataLoggingOn:
                    case Parameter.BufferOnLostConnection:
                    case Parameter.CountTransmissionMetricOn:
                    case Parameter.RS485:
                    case Parameter.ADIOBoard:
                        // A non-zero first byte reads as true; GetValueBytes writes a bool as one
                        // byte.
                        return BitConverter.ToBoolean(val, 0);
                    case Parameter.LongDistanceModemCOMPort:
                    case Parameter.LongDistanceReceiveModemType:
                    case Parameter.LongDistanceTransmitModemType:
                    case Parameter.LongDistanceModemTransmitInterval:
                    case Parameter.ModbusMode:
                    case Parameter.OperatingMode:
                    case Parameter.PowerSaveOnTimeOut:
                    case Parameter.PowerSaveIntervalMode:
                    case Parameter.DiagnosticInstrumentItransmitInterval:
                    case Parameter.ExternalTemperaturePosition:
                    case Parameter.ExternalSerialDevice:
                        // Enum-backed fields such as the modes, the modem types and the serial
                        // device travel as their value cast to short.
                        return BitConverter.ToInt16(val, 0);
                    case Parameter.HostServerPort:
                    case Parameter.LongDistanceModemBaudRate:
                        return BitConverter.ToInt32(val, 0);


                    case Parameter.GPRSAccessProviderName:
                    case Parameter.GPRSPassword:
                    case Parameter.GPRSUserID:
                    case Parameter.HostServerIPAddress:
                    case Parameter.SerialNo:
                    case Parameter.VersionNo:
                        // Decoded with the same Encoding.Default used for writing; the whole rest
                        // of the record is taken as the text.
                        return new string(System.Text.Encoding.Default.GetChars(val));


                    case Parameter.PowerSaveFTOffVoltage:
                    case Parameter.PowerSaveOffVoltage:
                    case Parameter.PowerSaveOnVoltage:
                    case Parameter.InternalVoltageCorrection:
                    case Parameter.InternalTempCorrection:
                        return BitConverter.ToSingle(val, 0);

                    default:
                        return null;
                }
            }
            catch
            {
                return null;
            }
		}

        /// <summary>
        /// Reads the live value for one parameter from Reader's static fields. Enums are cast to
        /// short, bools take one byte and strings use Encoding.Default, matching the widths
        /// DetermineValue expects. A null string or address field, for example one whose key was
        /// absent from the file, makes GetBytes or ToString throw, and the catch then returns null.
        /// </summary>
        private byte[] GetValueBytes(Parameter param)
        {
            try
            {
                switch (param)
                {
                    case Parameter.DiagnosticMode:
                        return BitConverter.GetBytes(Configuration.Reader.DiagnosticMode);
                    case Parameter.HasUniversalModem:
                        return BitConverter.GetBytes(Configuration.Reader.HasUniversal);
                    case Parameter.ModbusMode:
                        return BitConverter.GetBytes((short)Configuration.Reader.MODBUSMode);
                    case Parameter.OperatingMode:
                        return BitConverter.GetBytes((short)Configuration.Reader.OperationMode);
                    case Parameter.DiagnosticInstrumentItransmitInterval:
                        return BitConverter.GetBytes(Configuration.Reader.DiagnosticInstrumentTransmitInterval);
                    case Parameter.ExternalTemperaturePosition:
                        return BitConverter.GetBytes(Configuration.Reader.ExternalTemperaturePosition);
                    case Parameter.LongDistanceModemBaudRate:
                        return BitConverter.GetBytes(Configuration.Reader.LDBaudRate);
                    case Parameter.LongDistanceModemCOMPort:
                        return BitConverter.GetBytes(Configuration.Reader.LDCOMPort);
                    case Parameter.LongDistanceReceiveModemType:
                        return BitConverter.GetBytes((short)Configuration.Reader.LDReceiveModemModel);
                    case Parameter.LongDistanceTransmitModemType:
                        return BitConverter.GetBytes((short)Configuration.Reader.LDTransmitModemModel);
                    case Parameter.LongDistanceModemTransmitInterval:
                        return BitConverter.GetBytes(Configuration.Reader.LDModemTransmitInterval);
                    case Parameter.GPRSAccessProviderName:
                        return System.Text.Encoding.Default.GetBytes(Configuration.Reader.GPRSAPNName);
                    case Parameter.GPRSPassword:
                        return System.Text.Encoding.Default.GetBytes(Configuration.Reader.GPRSPassword);
                    case Parameter.GPRSUserID:
                        return System.Text.Encoding.Default.GetBytes(Configuration.Reader.GPRSUserID);
                    case Parameter.HostServerIPAddress:
                        // The address travels as its text form, so DetermineValue returns a string
                        // for this parameter, not an IPAddress.
                        return System.Text.Encoding.Default.GetBytes(Configuration.Reader.HostServerIPAddress.ToString());
                    case Parameter.HostServerPort:
                        return BitConverter.GetBytes(Configuration.Reader.HostServerPort);
                    case Parameter.PowerSaveFTOffVoltage:
                        return BitConverter.GetBytes(Configuration.Reader.PowerOffVoltage);
                    case Parameter.PowerSaveOffVoltage:
                        return BitConverter.GetBytes(Configuration.Reader.PowerSaveModeOffVoltage);
                    case Parameter.PowerSaveOnVoltage:
                        return BitConverter.GetBytes(Configuration.Reader.PowerSaveModeOnVoltage);
                    case Parameter.PowerSaveOnTimeOut:
                        return BitConverter.GetBytes(Configuration.Reader.PowerSaveOnTimeOut);
                    case Parameter.PowerSaveIntervalMode:
                        return BitConverter.GetBytes(Configuration.Reader.PowerSaveIntervalMode);
                    case Parameter.InternalVoltageCorrection:
                        return BitConverter.GetBytes(Configuration.Reader.InternalVoltageCorrection);
                    case Parameter.InternalTempCorrection:
                        return BitConverter.GetBytes(Configuration.Reader.InternalTempCorrection);
                    case Parameter.SerialNo:
                        return System.Text.Encoding.Default.GetBytes(Configuration.Reader.SerialNo);
                    case Parameter.VersionNo:
                        return System.Text.Encoding.Default.GetBytes(Configuration.Reader.VersionInfo);

                    case Parameter.DataLoggingOn:
                        return BitConverter.GetBytes(Configuration.Reader.DataLoggerOn);
                    case Parameter.DiagnosticDataLoggingOn:
                        return BitConverter.GetBytes(Configuration.Reader.DiagnosticDataLogging);
                    case Parameter.CountTransmissionMetricOn:
                        return BitConverter.GetBytes(Configuration.Reader.CountTransmissionsMetric);
                    case Parameter.RS485:
                        return BitConverter.GetBytes(Configuration.Reader.RS485);
                    case Parameter.ADIOBoard:
                        return BitConverter.GetBytes(Configuration.Reader.AdditionalIOBoard);
                    case Parameter.ExternalSerialDevice:
                        return BitConverter.GetBytes((short)Configuration.Reader.ExternalSerialDevice);

                    case Parameter.BufferOnLostConnection:
                        return BitConverter.GetBytes(Configuration.Reader.BufferOnLostConnection);

                    default:
                        return null;
                }
            }
            catch
            {
                return null;
            }
        }
	}

	/// <summary>
	/// Holds the control settings as public static fields, filled from the text file by the static
	/// constructor and refreshed by ReadConfigurationParameters. A field whose key is missing or
	/// fails to parse keeps its previous value, which on the first load is the type's default.
	/// </summary>
	public class Reader
	{
		public	static OperatingMode	OperationMode; 
		public	static string			SerialNo	;
		public	static string			VersionInfo;

		/// <summary>
		/// The numeric part of SerialNo after its last '-', set alongside SerialNo.
		/// </summary>
		public static int SerialNoAsInteger;

		public	static float			PowerSaveModeOnVoltage;
		public	static float			PowerSaveModeOffVoltage;
		public	static float			PowerOffVoltage		;
		public	static short			PowerSaveOnTimeOut;
		public	static short			PowerSaveIntervalMode;
		
		public	static short			DiagnosticInstrumentTransmitInterval;

        public static float BatteryTemperatureVoltageCompensationFactor;
        public static float BatteryTerminalCorrectionFactor;
						
		public	static Model			LDReceiveModemModel;
		public	static Model			LDTransmitModemModel;
		public	static short			LDCOMPort;
		public	static int			LDBaudRate;
		public	static short			LDModemTransmitInterval;
		public	static bool				LDModemAlwaysOn=false;

		public	static bool				HasUniversal		;

		public	static short			ExternalTemperaturePosition;

		public	static float			InternalVoltageCorrection;
		public	static float			InternalTempCorrection;

		public	static System.Net.IPAddress HostServerIPAddress;
		public	static int			HostServerPort;
		public	static string		GPRSAPNName;
		public	static string		GPRSUserID;
		public	static string		GPRSPassword;

		public	static bool				IsEthernetGateway;

		public	static Mode				MODBUSMode;

		public	static bool				DiagnosticMode;

		public static bool DataLoggerOn;
        public static bool DiagnosticDataLogging;

		public static bool DataBufferingOn;
		public static bool BufferOnLostConnection;
        public static bool CountTransmissionsMetric;

		public static bool	RS485;

			
		public static Device	ExternalSerialDevice;
		public static bool		AdditionalIOBoard;
		public static short		IOBoardPort;
		public static bool		MTAnalogOutput;

		public static bool RunFTDiagnostics;

        public static bool DebugConsoleOutput;
        public static bool DebugFileOutput;
		
		/// <summary>
		/// Exists only to call the instance method ProcessParameter; all the settings themselves
		/// are static.
		/// </summary>
		private static Reader		mReader;

		/// <summary>
		/// Runs once, before the first use of any Reader member, so the file has been parsed before
		/// any field is read.
		/// </summary>
		static Reader()
		{	
			mReader = new Reader();
			ReadConfigurationParameters();
		}

        /// <summary>
        /// Reads the file line by line, splits each line at '=' and passes the trimmed key and
        /// value to ProcessParameter. A line without '=' makes sp[1] throw, and the inner catch
        /// skips just that line; when a value itself contains '=', only the text up to that next
        /// '=' is used. Fields are not reset first, so after a reload a key removed from the file
        /// keeps its earlier value, and a repeated key ends with its last valid value. A missing
        /// file leaves every field unchanged.
        /// </summary>
        public static void ReadConfigurationParameters()
		{
            try
            {
                if (File.Exists(@"\Storage Card\Velbero\contrlparam.txt"))
                {
                    string[] sp;
                    char[] spchar = { '=' };
                    string contents;

                    StreamReader sr = new StreamReader(@"\Storage Card\Velbero\contrlparam.txt");
                    try
                    {
                        while ((contents = sr.ReadLine()) != null)
                        {

                            sp = new string[2] { "", "" };
                            sp = contents.Split(spchar);
                            try
                            {
                                mReader.ProcessParameter(sp[0].Trim(), sp[1].Trim());
                            }
                            catch { }
                        }
                    }
                    finally
                    {
                        sr.Close();
                    }
                }
            }
            catch { }
		}

		/// <summary>
		/// Sets one static field from a key and a value. Keys and enum texts are matched exactly,
		/// including case, and unknown keys are ignored. The Parse calls throw on bad text, which
		/// leaves the field unchanged and is caught by the caller.
		/// </summary>
		private void ProcessParameter(string key, string value)
		{
			switch (key)
			{
				case "OPERATING_MODE":
					// Matching is case-sensitive, so a lowercase mode name also falls to the
					// default.
					switch (value)
					{
						case "LD_RPT":
							OperationMode = OperatingMode.LDRepeater;
							break;
						case "RTU_BASE":
							OperationMode = OperatingMode.RTUGateway;
							break;
						case "TCP_BASE":
							OperationMode = OperatingMode.TCPGateway;
							break;
						case "FT_GATEWAY_NONBUFF":
							OperationMode = OperatingMode.LDToGatewayNonBufferedFieldTransceiver;
							break;
						case "FT_NETWORK_NONBUFF":
							OperationMode = OperatingMode.LDToNetworkNonBufferedFieldTransceiver;
							break;
						case "FT_GATEWAY_BUFF":
							OperationMode = OperatingMode.LDToGatewayBufferedFieldTransceiver;
							break;
						default:
							//So if the given parameter is FT_NETWORK_BUFF and other
							OperationMode = OperatingMode.LDToNetworkBufferedFieldTransceiver;
							break;
					}
					break;
				case "RECEIVE_MODEM_TYPE":
					// An unrecognised modem name maps to Model.None rather than failing.
					switch(value)
					{
						case "TDC55":
							LDReceiveModemModel = Model.TDC55;
							break;
                        case "SPECTRA":
                            LDReceiveModemModel = Model.Spectra2400;
                            break;
						default:
							LDReceiveModemModel = Model.None;
							break;
					}
					break;

				case "TRANSMIT_MODEM_TYPE":
					switch(value)
					{
						case "SPECTRA":
							LDTransmitModemModel = Model.Spectra2400;
							break;
                        case "TDC55":
                            LDTransmitModemModel = Model.TDC55;
                            break;
						default:
							LDTransmitModemModel = Model.None;
							break;
					}
					break;

				case "LD_MODEM_COMPORT":
					// Int16.Parse throws for text outside -32768 to 32767, and LDCOMPort then
					// keeps its previous value.
					LDCOMPort = Int16.Parse(value);
					break;
				case "LD_MODEM_BAUD":
					LDBaudRate = Int32.Parse(value);
					break;
				case "LD_MODEM_TRANSMIT_INTERVAL":
					LDModemTransmitInterval=Int16.Parse(value);
					break;
				case "LD_MODEM_ALWAYS_ON":
					// Boolean.Parse accepts only true or false, in any case; "ON" or "1" throws
					// and the field keeps its value.
					LDModemAlwaysOn = Boolean.Parse(value);
					break;
				// This key contains a space, not an underscore, and Writer uses the same text.
				case "SERIAL NO":
					SerialNo = value;
					// Example: for "AB-12-0457", i is 5, Remove(0, 6) leaves "0457" and the
					// integer is 457. With no '-', i is -1 and the whole text is parsed. SerialNo
					// is assigned first, so it is kept even if the integer parse throws.
					int i = value.LastIndexOf("-");
					SerialNoAsInteger = Int32.Parse(value.Remove(0, i + 1));
					break;
				case "VERSION_NO":
					VersionInfo = value;
					break;
				case "DIAGNOSTIC_MODE":
					DiagnosticMode = Boolean.Parse(value);
					break;
				case "VOLTAGE_POWER_SAVE":
					// float.Parse uses the current culture's decimal separator.
					PowerSaveModeOnVoltage = float.Parse(value);
					break;
				case "VOLTAGE_POWER_OFF":
					PowerOffVoltage = float.Parse(value);
					break;
				case "VOLTAGE_POWER_SAVE_RESUME":
					PowerSaveModeOffVoltage = float.Parse(value);
					break;
				case "POWER_SAVE_TIME_ON":
					PowerSaveOnTimeOut = Int16.Parse(value);
					break;
				case "POWER_SAVE_INTERVAL_MODE":
					PowerSaveIntervalMode=Int16.Parse(value);
					break;
				case "DIAG_INSTRUMENT_INTERVAL":
					DiagnosticInstrumentTransmitInterval = Int16.Parse(value);
					break;
				case "SERVER_IP_ADDRESS":
					// IPAddress.Parse throws on text that is not an address, and the previous
					// address is kept.
					HostServerIPAddress =System.Net.IPAddress.Parse(value);
					break;
				case "SERVER_PORT":
					HostServerPort = int.Parse(value);
					break;
				case "GPRS_APN":
					GPRSAPNName = value;
					break;
				case "GPRS_USER":
					GPRSUserID = value;
					break;
				case "GPRS_PWD":
					GPRSPassword = value;
					break;
				case "RTCOM_UNIVERSAL":
					HasUniversal = Boolean.Parse(value);
					break;
				case "EXTERNAL_TEMPERATURE_POSITION":
					ExternalTemperaturePosition = Int16.Parse(value);
					break;
				case "MODBUS_MODE":
					switch(value)
					{
						case "SLAVE":
							MODBUSMode = Mode.Slave;
							break;
						case "MASTER":
							MODBUSMode = Mode.Master;
							break;
						default:
							MODBUSMode = Mode.None;
							break;
					}
					break;
				case "DATA_LOGGER":
					// Only "OFF", in any case, turns the flag off; "ON", "false", an empty value
					// or any other text turns it on. The other OFF-checked keys below follow the
					// same rule.
					if(value.ToUpper().CompareTo("OFF")==0)
						DataLoggerOn=false;
					else
						DataLoggerOn=true;
					break;
                case "DIAG_DATA_LOGGER":
                    if (value.ToUpper().CompareTo("OFF") == 0)
                        DiagnosticDataLogging = false;
                    else
                        DiagnosticDataLogging = true;
                    break;
				case "DATA_BUFFER":
					if(value.ToUpper().CompareTo("OFF")==0)
						DataBufferingOn=false;
					else
						DataBufferingOn=true;
					break;
				case "BUFFER_DISCONNECT":
					if(value.ToUpper().CompareTo("OFF")==0)
						BufferOnLostConnection=false;
					else
						BufferOnLostConnection=true;
					break;
				case "TRANSMISSION_COUNT":
					if(value.ToUpper().CompareTo("OFF")==0)
                        CountTransmissionsMetric = false;
					else
                        CountTransmissionsMetric = true;
					break;

				// The key is written with a hyphen.
				case "RS-485":
					if(value.ToUpper().CompareTo("OFF")==0)
						RS485=false;
					else
						RS485=true;
					break;
					
				case "STACKDAQ":
					// Unlike the OFF-checked flags, this key needs true or false.
					AdditionalIOBoard = Boolean.Parse(value);
					break;

				case "STACKDAQ_COMPORT":
					IOBoardPort = Int16.Parse(value);
					break;

				case "RUN_FT_DIAGNOSTICS":
					RunFTDiagnostics = Boolean.Parse(value);
					break;
				
				case "HAS_MT_ANALOG_OUTPUT":
					MTAnalogOutput = Boolean.Parse(value);
					break;

				case "ETHERNET_GATEWAY":
					IsEthernetGateway = Boolean.Parse(value);
					break;

                case "EXTERNAL_RS232_DEVICE":
                    // Any value other than MSRX2 sets the device to Device.None.
                    switch (value)
                    {
                        case "MSRX2":
                            ExternalSerialDevice = Device.MSRX2;
                            break;
                            
                        default:
                            ExternalSerialDevice = Device.None;
                            break;
                    }
                    break;

                case "BATT_TEMP_VOLT_COMP_FACTOR":
                    BatteryTemperatureVoltageCompensationFactor = float.Parse(value);
                    break;

                case "BATT_TERM_CORRECT_FACTOR":
                    BatteryTerminalCorrectionFactor = float.Parse(value);
                    break;

                case "DEBUG_CONSOLE":
                    if (value.ToUpper().CompareTo("OFF") == 0)
                        DebugConsoleOutput = false;
                    else
                        DebugConsoleOutput = true;
                    break;

                case "DEBUG_FILE":
                    if (value.ToUpper().CompareTo("OFF") == 0)
                        DebugFileOutput = false;
                    else
                        DebugFileOutput = true;
                    break;
			}
		}
	}

	/// <summary>
	/// Edits the control file one key at a time: it loads all lines into mParameters, replaces or
	/// appends a line, rewrites the whole file and then reloads Reader. mParameters and cw are
	/// static and shared by all callers.
	/// </summary>
	public class Writer
	{
		/// <summary>
		/// Set in the static constructor to the same path Reader reads, so the reload after a write
		/// sees the new content.
		/// </summary>
		public	static string		FilePath;
				
		private static System.Collections.ArrayList	mParameters;

		private static Writer cw;


		static Writer()
		{
			FilePath = @"\Storage Card\Velbero\contrlparam.txt";
			cw = new Writer();
		}

		/// <summary>
		/// Loads every line of the file into a new mParameters list, including lines without '='.
		/// When the file is missing it returns false without touching mParameters, so an update
		/// never creates the file.
		/// </summary>
		private bool Open()
		{
			try
			{
				if(File.Exists(FilePath))
				{
					mParameters = new System.Collections.ArrayList();
				
					string contents;
					StreamReader sr = new StreamReader(FilePath);
					while((contents = sr.ReadLine())!=null)
					{
						mParameters.Add(contents);
					}
					sr.Close();	
					return true;
				}
				else
				{
					return false;
				}
	
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Replaces the file with the lines of mParameters, in order, and then reloads Reader so
		/// its static fields match. The reload comes after Close, so it reads the complete new
		/// content. If anything throws, the method returns false and Reader is not reloaded.
		/// </summary>
		private bool WriteUpdatedFile()
		{
			try
			{
				if(File.Exists(FilePath))
				{
					
					File.Delete(FilePath);
				}
				StreamWriter sw = new StreamWriter(FilePath);
					foreach(string line in mParameters)
					{
						sw.WriteLine(line);
					}
				sw.Close();
				// Pauses one second between closing the file and the reload.
				Thread.Sleep(1000);
				Configuration.Reader.ReadConfigurationParameters();
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// The first line whose key, the text before '=', equals the key is replaced in place; if
		/// none matches, i equals Count and the line is appended. A parameter with no key writes
		/// nothing and returns false. The line is written as "KEY = value", which Reader trims
		/// back apart. Example: OperatingMode with "TCP_BASE" writes "OPERATING_MODE = TCP_BASE".
		/// </summary>
		public static bool UpdateConfigurationParameter(Parameter param, string text)
		{
            
			try
			{
				// The key check comes first, so an unmapped parameter returns false without
				// reading the file.
				string startText = cw.GetParameterText(param);
				if(startText.Length > 0 && cw.Open())
				{
                    int i = 0;
                    foreach (string currText in mParameters)
					{
						// The whole key is compared, so VOLTAGE_POWER_SAVE does not match a
						// VOLTAGE_POWER_SAVE_RESUME line.
						if(currText.Split('=')[0].Trim() == startText)
						{
                            break;
						}
						i++;
					}
					if(i<mParameters.Count)
						mParameters.RemoveAt(i);

					// The value is written as given, without checks. Bad text only shows when
					// Reader parses it on the reload; that field then keeps its old value while
					// the file keeps the new line.
					mParameters.Insert(i, startText + " = " + text);
					// True means the file was rewritten; it does not tell whether Reader accepted
					// the new value.
					return cw.WriteUpdatedFile();	
				}
				else
				{
					return false;
				}
	
			}
			catch(Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Maps a parameter to the key text Reader recognises. Any parameter not listed returns an
		/// empty string, which UpdateConfigurationParameter does not write.
		/// </summary>
		private string GetParameterText(Parameter param)
		{
			switch (param)
			{
				case Parameter.OperatingMode:
					return "OPERATING_MODE";
				case Parameter.LongDistanceReceiveModemType:
					return "RECEIVE_MODEM_TYPE";
				case Parameter.LongDistanceTransmitModemType:
					return "TRANSMIT_MODEM_TYPE";
				case Parameter.LongDistanceModemCOMPort:
					return "LD_MODEM_COMPORT";
				case Parameter.LongDistanceModemBaudRate:
					return "LD_MODEM_BAUD";
				
                case Parameter.SerialNo:
					return "SERIAL NO";
					
				case Parameter.DiagnosticMode:
					return "DIAGNOSTIC_MODE";
					
				case Parameter.PowerSaveOnVoltage:
					return "VOLTAGE_POWER_SAVE";
					
				case Parameter.PowerSaveFTOffVoltage:
					return "VOLTAGE_POWER_OFF";
					
				case Parameter.PowerSaveOffVoltage:
					return "VOLTAGE_POWER_SAVE_RESUME";
					
				case Parameter.HostServerIPAddress:
					return "SERVER_IP_ADDRESS";
					
				case Parameter.HostServerPort:
					return "SERVER_PORT";
					
				case Parameter.GPRSAccessProviderName:
					return "GPRS_APN";
					
				case Parameter.GPRSUserID:
					return "GPRS_USER";
					
				case Parameter.GPRSPassword:
					return "GPRS_PWD";
					
				case Parameter.HasUniversalModem:
					return "RTCOM_UNIVERSAL";
					
				case Parameter.ModbusMode:
					return "MODBUS_MODE";

                case Parameter.VersionNo:
                    return "VERSION_NO";

                // Reader turns these debug flags off only for OFF, so writing any other text turns
                // them on.
                case Parameter.DiagnosticToConsole:
                    return "DEBUG_CONSOLE";
                case Parameter.DiagnosticToFile:
                    return "DEBUG_FILE";
                default:
					return string.Empty;
			}
		}

	}

	
}
