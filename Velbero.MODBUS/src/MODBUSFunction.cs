namespace Velbero.MODBUS
{
	/// <summary>
	/// The MODBUS function codes. The values are the codes on the wire, because the serial
	/// controller casts the received byte to this type.
	/// </summary>
	public enum MODBUSFunction
	{
		ReadCoilStatus = 1,
		ReadInputStatus = 2,
		ReadHoldingRegisters = 3,
		ReadInputRegisters = 4,
		ForceSingleCoil = 5,
		PresetSingleRegister = 6,
		ForceMultipleCoils = 15,
		PresetMultipleRegisters = 16,
		ReadWriteMultipleRegisters = 23
	}

	/// <summary>
	/// Exception codes sent back in an exception response.
	/// </summary>
	public enum MODBUSException
	{
		Illegal_Function = 1,
		Illegal_Data_Address = 2
	}

	public enum Protocol
	{
		MODBUS,
		MODBUSASCII,
		MODBUSTCP,
		MODBUSUDP
	}

	/// <summary>
	/// How a value is packed into registers. The Reverse types have the low register first, each
	/// register still high byte first.
	/// </summary>
	public enum RegisterDataType
	{
		FloatingPoint,
		FloatingPointReverse,
		Int16,
		Int32,
		Int32Reverse,
		UINT16,
		UINT32,
		UINT32Reverse,
		UnixTimeSec,
		RoxarTimeDate
	}
}
