using System;

namespace Velbero.FT.Transmitters
{
	/// <summary>
	/// Type of a reading. Each value is the code byte that starts the reading's frame, so a
	/// (short)TransmitterType travels in the same field as the literal codes 204 and 237.
	/// </summary>
	public enum TransmitterType
	{
		// 16-byte frames: header + value (float, PulseCount UInt32) + 2 reserved bytes
		CPUTemperature = 117,
		CPUVoltage = 118,
		PulseCount = 120,
		FTEnclosureTemperature = 217,
		ExternalBatteryVoltage = 218,
		SOC = 219,
		BatterySOC = SOC,
		SolarPanelVoltage = 220,
		// Read on the board only, never sent
		InternalBatteryVoltage = 221,

		// 18-byte frames: header + 8 payload bytes. The MODBUS sensor names are the same
		// wireless readings as the MT list of frmMain shows them.
		Pressure = 129,
		Temperature = 130,
		PulseFlow = 133,
		ModbusPressure = Pressure,
		ModbusTemperature = Temperature,
		ModbusPulseFlow = PulseFlow,

		// Other lengths
		MODBUS = 204,
		RSSI = 207,
		SingleCalculatedParameter = 209,
		DoubleCalculatedParameter = 210,
		TripleCalculatedParameter = 211,
		ThirdParty = 212
	}

	/// <summary>
	/// A reading. Frames are little-endian: [0] type code, [1..4] Address Int32, [5..8] Time as
	/// UInt32 seconds since 1970-01-01 UTC, [9] flags (bit 0 = LowBattery), then the payload.
	/// </summary>
	public class Transmitter
	{
		public int Address;
		public TransmitterType Type;
		public bool LowBattery;
		public DateTime Time;

		protected const int HeaderLength = 10;
		protected static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		protected static readonly byte[] Reserved = new byte[2];

		protected Transmitter()
		{
		}

		/// <summary>
		/// A reading made now by this unit.
		/// </summary>
		protected Transmitter(int address, TransmitterType type)
		{
			Address = address;
			Type = type;
			Time = DateTime.UtcNow;
		}

		/// <summary>
		/// Reads the header of a frame; a frame too short for it throws.
		/// </summary>
		protected Transmitter(byte[] data)
		{
			Type = (TransmitterType)data[0];
			Address = BitConverter.ToInt32(data, 1);
			Time = Epoch.AddSeconds(BitConverter.ToUInt32(data, 5));
			LowBattery = (data[9] & 0x01) != 0;
		}

		/// <summary>
		/// The header followed by the payload fields, in order.
		/// </summary>
		protected byte[] ToFrame(params byte[][] fields)
		{
			int length = HeaderLength;
			foreach (byte[] field in fields)
				length += field.Length;

			byte[] frame = new byte[length];
			frame[0] = (byte)Type;
			Array.Copy(BitConverter.GetBytes(Address), 0, frame, 1, 4);
			Array.Copy(BitConverter.GetBytes((uint)(Time - Epoch).TotalSeconds), 0, frame, 5, 4);
			frame[9] = (byte)(LowBattery ? 0x01 : 0x00);

			int index = HeaderLength;
			foreach (byte[] field in fields)
			{
				Array.Copy(field, 0, frame, index, field.Length);
				index += field.Length;
			}

			return frame;
		}
	}

	public class TransmitterProcessor
	{
		/// <summary>
		/// Builds the reading that a frame holds. An unknown type or a short frame throws.
		/// </summary>
		public static Transmitter GetTransmitterObject(short typeCode, byte[] data)
		{
			switch ((TransmitterType)typeCode)
			{
				case TransmitterType.Pressure: return new PressureTransmitter(data);
				case TransmitterType.Temperature: return new TemperatureTransmitter(data);
				case TransmitterType.PulseFlow: return new PulseFlowTransmitter(data);
				case TransmitterType.PulseCount: return new PulseTransmitter(data);
				case TransmitterType.CPUTemperature: return new CPUTemperatureTransmitter(data);
				case TransmitterType.CPUVoltage: return new CPUVoltageTransmitter(data);
				case TransmitterType.BatterySOC: return new BatterySOCTransmitter(data);
				case TransmitterType.FTEnclosureTemperature: return new FTEnclosureTemperatureTransmitter(data);
				case TransmitterType.ExternalBatteryVoltage: return new ExternalBatteryVoltageTransmitter(data);
				case TransmitterType.SolarPanelVoltage: return new SolarPanelVoltageTransmitter(data);
				case TransmitterType.MODBUS: return new MODBUSTransmitter(data);
				case TransmitterType.RSSI: return new RSSITransmitter(data);
				default: throw new ArgumentException("Unknown transmitter type " + typeCode);
			}
		}

		public static TransmitterType GetTransmitterTypeEnumeration(short typeCode)
		{
			return (TransmitterType)typeCode;
		}
	}
}
