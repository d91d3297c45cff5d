/*
 * Loads controller settings from a key=value text file on the storage card into public fields as
 * soon as an instance is built. Each line is split on its first '=', both parts are trimmed, and
 * ProcessParameter maps known keys to fields. Several values are turned into display words on the
 * way, such as "SPECTRA" to "Spectra" or "OFF" to "Off". A missing file, unknown keys, lines
 * without '=' and parse failures are all swallowed, so a field whose key never appears keeps its
 * default of null or false.
 */
using System;
using System.IO;

namespace Velbero.FT.Manager.Configuration
{
    public class ConfigurationReader
    {
        /// <summary>
        /// Set from ETHERNET_GATEWAY to either "Gateway" or "FT".
        /// </summary>
        public string FTMode;
        public string SerialNo;
        public string VersionInfo;
        public bool IsEthernetGateway;
        public string LDReceiveModemModel;
        public string LDTransmitModemModel;
        public string LDCOMPort;
        public string LDBaudRate;
        public string LDModemTransmitInterval;
        /// <summary>
        /// Set from the RTCOM_UNIVERSAL key.
        /// </summary>
        public bool MTReceivingModem;
        public string GPRSAPNName;
        public string GPRSUserID;
        public string GPRSPassword;
        /// <summary>
        /// Server address and port are kept as raw text and are not checked here.
        /// </summary>
        public string ZDVListenerIPAddress;
        public string ZDVListenerPort;
        public string MODBUSMode;
        /// <summary>
        /// Set from the RS-485 key to "RS232" or "RS485".
        /// </summary>
        public string ModbusSerialConnection;
        /// <summary>
        /// "On" or "Off", from DATA_LOGGER.
        /// </summary>
        public string DataLoggerOn;
        /// <summary>
        /// "Yes" or "No", from BUFFER_DISCONNECT.
        /// </summary>
        public string TransmitBufferedData;
        public bool TransmitFTDiagnostics;
        public string TransmitFTDiagnosticInterval;
        /// <summary>
        /// The three voltage settings are stored as the file's text, unparsed.
        /// </summary>
        public string PowerSaveModeOnVoltage;
        public string ResumeFromPowerSave;
        public string PowerOffVoltage;
        public bool FirmwareMonitor;

        /// <summary>
        /// Only used while the file is being read.
        /// </summary>
        StreamReader mReader;

        /// <summary>
        /// The file is read once, here. Picking up later edits needs a new instance.
        /// </summary>
        public ConfigurationReader()
        {
            ReadConfigurationParameters();
        }

        private void ReadConfigurationParameters()
        {
            try
            {
                // Same path as FilePaths.CONFIG_FILE_PATH.
                if (File.Exists(@"\Storage Card\Velbero\contrlparam.txt"))
                {
                    string[] paramvalue;
                    char[] splitter = { '=' };
                    string strLine;
                    mReader = new StreamReader(@"\Storage Card\Velbero\contrlparam.txt");

                    while ((strLine = mReader.ReadLine()) != null)
                    {
                        paramvalue = new string[2];
                        // Split happens on the first '=' only, so a value keeps any '=' it contains.
                        paramvalue = strLine.Split(splitter, 2);
                        // A line with no '=' splits into one element, so paramvalue[1] throws and
                        // that line alone is skipped. Blank lines go the same way.
                        try
                        {
                            // " SERVER_PORT = 6661 " arrives as key "SERVER_PORT" and value
                            // "6661". Keys are matched case-sensitively.
                            ProcessParameter(paramvalue[0].Trim(), paramvalue[1].Trim());
                        }
                        catch
                        { }
                    }
                    // Closed once read, so that the file can be written again.
                    mReader.Close();
                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// If a key appears twice, the later line wins, since each match overwrites its field.
        /// </summary>
        private void ProcessParameter(string key, string value)
        {
            try
            {
                switch (key)
                {
                    case "SERIAL NO":
                        SerialNo = value;
                        break;
                    case "VERSION_NO":
                        VersionInfo = value;
                        break;
                    case "RECEIVE_MODEM_TYPE":
                        // Only the exact upper-case values match, so "spectra" gives "None".
                        switch (value)
                        {
                            case "SPECTRA":
                                LDReceiveModemModel = "Spectra";
                                break;
                            case "TDC55":
                                LDReceiveModemModel = "TDC55";
                                break;
                            default:
                                LDReceiveModemModel = "None";
                                break;
                        }
                        break;
                    case "TRANSMIT_MODEM_TYPE":
                        switch (value)
                        {
                            case "SPECTRA":
                                LDTransmitModemModel = "Spectra";
                                break;
                            case "TDC55":
                                LDTransmitModemModel = "TDC55";
                                break;
                            default:
                                LDTransmitModemModel = "None";
                                break;
                        }
                        break;
                    case "LD_MODEM_COMPORT":
                        LDCOMPort = value;
                        break;
                    case "LD_MODEM_BAUD":
                        LDBaudRate = value;
                        break;
                    case "VOLTAGE_POWER_SAVE":
                        PowerSaveModeOnVoltage = value;
                        break;
                    case "VOLTAGE_POWER_OFF":
                        PowerOffVoltage = value;
                        break;
                    case "VOLTAGE_POWER_SAVE_RESUME":
                        ResumeFromPowerSave = value;
                        break;
                    case "SERVER_IP_ADDRESS":
                        ZDVListenerIPAddress = value;
                        break;
                    case "SERVER_PORT":
                        ZDVListenerPort = value;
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
                        // Boolean.Parse takes "true" or "false" in any case. Other text throws, is
                        // caught, and the field keeps its earlier value.
                        MTReceivingModem = Boolean.Parse(value);
                        break;
                    case "MODBUS_MODE":
                        // As with the modem types, anything other than exact "SLAVE" or "MASTER"
                        // gives "None".
                        switch (value)
                        {
                            case "SLAVE":
                                MODBUSMode = "Slave";
                                break;
                            case "MASTER":
                                MODBUSMode = "Master";
                                break;
                            default:
                                MODBUSMode = "None";
                                break;
                        }
                        break;
                    case "DATA_LOGGER":
                        // Only "OFF", in any case, turns it off. Any other value, even an empty
                        // one, means "On".
                        if(value.ToUpper().CompareTo("OFF") == 0)
                            DataLoggerOn = "Off";
                        else
                            DataLoggerOn = "On";
                        break;
                    case "BUFFER_DISCONNECT":
                        if(value.ToUpper().CompareTo("OFF") == 0)
                            TransmitBufferedData = "No";
                        else
                            TransmitBufferedData = "Yes";
                        break;
                    // "OFF" selects RS232. Any other value selects RS485.
                    case "RS-485":
                        if (value.ToUpper().CompareTo("OFF") == 0)
                            ModbusSerialConnection = "RS232";
                        else
                            ModbusSerialConnection = "RS485";
                        break;
                    case "RUN_FT_DIAGNOSTICS":
                        TransmitFTDiagnostics = Boolean.Parse(value);
                        break;
                    case "DIAG_INSTRUMENT_INTERVAL":
                        TransmitFTDiagnosticInterval = value;
                        break;
                    case "ETHERNET_GATEWAY":
                        // Only "TRUE", in any case, gives "Gateway". Any other text gives "FT".
                        if (value.ToUpper().CompareTo("TRUE") == 0)
                            FTMode = "Gateway";
                        else
                            FTMode = "FT";
                        break;
                    case "FIRMWARE_MONITOR":
                        // Monitoring stays on unless the value is "OFF" in some case.
                        if (value.ToUpper().CompareTo("OFF") == 0)
                            FirmwareMonitor = false;
                        else
                            FirmwareMonitor = true;
                        break;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
