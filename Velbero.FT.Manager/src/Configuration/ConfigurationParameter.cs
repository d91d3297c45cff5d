/*
 * Gives each configuration setting a fixed integer code from 0 to 31, with no gaps, so a setting
 * can be named in code and carried as a plain int.
 */
namespace Velbero.FT.Manager.Configuration
{
	public enum ConfigurationParameter : int
	{
		/// <summary>
		/// Codes are written out rather than implied, so moving a member keeps its number; a new
		/// setting would take 32 to avoid reusing a code.
		/// </summary>
		DiagnosticMode						= 0,
		GPRSAccessProviderName				= 1,
		GPRSPassword						= 2,
		GPRSUserID							= 3,
		HasUniversalModem					= 4,
		HostServerIPAddress					= 5,
		HostServerPort						= 6,
		LongDistanceModemBaudRate			= 7,
		LongDistanceModemCOMPort			= 8,
		LongDistanceReceiveModemType		= 9,
		LongDistanceTransmitModemType		= 10,
		LongDistanceModemTransmitInterval	= 11,
		ModbusMode							= 12,
		OperatingMode						= 13,
		PowerSaveFTOffVoltage				= 14,
		PowerSaveOffVoltage					= 15,
		PowerSaveOnVoltage					= 16,
		PowerSaveOnTimeOut					= 17,
		PowerSaveIntervalMode				= 18,
		DiagnosticInstrumentItransmitInterval = 19,
		SerialNo							= 20,
		VersionNo							= 21,
		InternalVoltageCorrection			= 22,
		InternalTempCorrection				= 23,
		ExternalTemperaturePosition			= 24,
		DataLoggingOn						= 25,
		DiagnosticDataLoggingOn				= 26,
		BufferOnLostConnection				= 27,
		CountTransmissionMetricOn			= 28,
		RS485								= 29,
		ADIOBoard							= 30,
		ExternalSerialDevice				= 31
	}
}
