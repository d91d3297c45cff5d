using System;

namespace Velbero.FT.Transmitters
{
	/// <summary>
	/// 18 bytes: header, [10..13] CalculatedPressure float, [14..15] RawOutputVoltage Int16,
	/// [16..17] RawBatteryVoltage Int16.
	/// </summary>
	public class PressureTransmitter : Transmitter
	{
		public float CalculatedPressure;
		public short RawOutputVoltage;
		public short RawBatteryVoltage;

		internal PressureTransmitter(byte[] data) : base(data)
		{
			CalculatedPressure = BitConverter.ToSingle(data, 10);
			RawOutputVoltage = BitConverter.ToInt16(data, 14);
			RawBatteryVoltage = BitConverter.ToInt16(data, 16);
		}
	}

	/// <summary>
	/// 18 bytes: header, [10..13] Temperature1 float, [14..17] Temperature2 float.
	/// </summary>
	public class TemperatureTransmitter : Transmitter
	{
		public float Temperature1;
		public float Temperature2;

		internal TemperatureTransmitter(byte[] data) : base(data)
		{
			Temperature1 = BitConverter.ToSingle(data, 10);
			Temperature2 = BitConverter.ToSingle(data, 14);
		}
	}

	/// <summary>
	/// 18 bytes: header, [10..13] PulseCount UInt32, [14..17] LastPulseCount UInt32. The frame
	/// carries no flow, so CumulativeFlow and FlowRate are NaN.
	/// </summary>
	public class PulseFlowTransmitter : Transmitter
	{
		public uint PulseCount;
		public uint LastPulseCount;
		public float CumulativeFlow = float.NaN;
		public float FlowRate = float.NaN;

		internal PulseFlowTransmitter(byte[] data) : base(data)
		{
			PulseCount = BitConverter.ToUInt32(data, 10);
			LastPulseCount = BitConverter.ToUInt32(data, 14);
		}
	}

	/// <summary>
	/// 16 bytes: header, [10..13] PulseCount UInt32, 2 reserved bytes.
	/// </summary>
	public class PulseTransmitter : Transmitter
	{
		public uint PulseCount;

		internal PulseTransmitter(byte[] data) : base(data)
		{
			PulseCount = BitConverter.ToUInt32(data, 10);
		}
	}
}
