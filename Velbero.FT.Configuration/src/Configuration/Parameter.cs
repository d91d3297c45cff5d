/*
 * Assigns each configuration setting a fixed integer position, counting up by one from zero in
 * declaration order.
 */
namespace Velbero.FT.Configuration
{
	/// <summary>
	/// Parameters indices for the configuration table.
	/// </summary>
	public enum Parameter
	{
		/// <summary>
		/// Only this member has an explicit value, so inserting or reordering members shifts every
		/// following index.
		/// </summary>
		DiagnosticMode = 0,

		GPRSAccessProviderName,

		GPRSPassword,

		GPRSUserID,

		HasUniversalModem,

		HostServerIPAddress,

		HostServerPort,

		LongDistanceModemBaudRate,

		LongDistanceModemCOMPort,

		LongDistanceReceiveModemType,

		LongDistanceTransmitModemType,

		LongDistanceModemTransmitInterval,

		ModbusMode,

		OperatingMode,

		PowerSaveFTOffVoltage,

		PowerSaveOffVoltage,

		PowerSaveOnVoltage,

		PowerSaveOnTimeOut,

		PowerSaveIntervalMode,

		DiagnosticInstrumentItransmitInterval,

		SerialNo,

		VersionNo,

		InternalVoltageCorrection,

		InternalTempCorrection,

		ExternalTemperaturePosition,

		DataLoggingOn,

		DiagnosticDataLoggingOn,

		BufferOnLostConnection,

		CountTransmissionMetricOn,

		RS485,

		ADIOBoard,

		ExternalSerialDevice,

		DiagnosticToConsole,

		/// <summary>
		/// As the last of 34 members, this takes index 33.
		/// </summary>
		DiagnosticToFile
	}
}
