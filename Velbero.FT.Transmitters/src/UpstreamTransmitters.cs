using System;

namespace Velbero.FT.Transmitters
{
	/// <summary>
	/// Values worked out from a reading, sent upstream: header with code 209, 210 or 211, [10] the
	/// TransmitterType of the source reading, then 1, 2 or 3 doubles.
	/// </summary>
	public class CalculatedParameterTransmitter : Transmitter
	{
		private TransmitterType mSourceType;
		private double[] mValues;

		protected CalculatedParameterTransmitter(TransmitterType code, int address, TransmitterType type, double[] values,
			bool lowBattery, DateTime time)
		{
			Type = code;
			Address = address;
			LowBattery = lowBattery;
			Time = time;
			mSourceType = type;
			mValues = values;
		}

		public byte[] ToBytes()
		{
			byte[][] fields = new byte[mValues.Length + 1][];
			fields[0] = new byte[] { (byte)mSourceType };
			for (int i = 0; i < mValues.Length; i++)
				fields[i + 1] = BitConverter.GetBytes(mValues[i]);

			return ToFrame(fields);
		}
	}

	public class SingleCalculatedParameterTransmitter : CalculatedParameterTransmitter
	{
		public SingleCalculatedParameterTransmitter(int address, TransmitterType type, double value1, bool lowBattery, DateTime time)
			: base(TransmitterType.SingleCalculatedParameter, address, type, new double[] { value1 }, lowBattery, time)
		{
		}
	}

	public class DoubleCalculatedParameterTransmitter : CalculatedParameterTransmitter
	{
		public DoubleCalculatedParameterTransmitter(int address, TransmitterType type, double value1, double value2,
			bool lowBattery, DateTime time)
			: base(TransmitterType.DoubleCalculatedParameter, address, type, new double[] { value1, value2 }, lowBattery, time)
		{
		}
	}

	public class TripleCalculatedParameterTransmitter : CalculatedParameterTransmitter
	{
		public TripleCalculatedParameterTransmitter(int address, TransmitterType type, double value1, double value2,
			double value3, bool lowBattery, DateTime time)
			: base(TransmitterType.TripleCalculatedParameter, address, type, new double[] { value1, value2, value3 }, lowBattery, time)
		{
		}
	}

	/// <summary>
	/// A value read from a third-party MODBUS device: header with code 212, [10] the DataType,
	/// then the value: float, Int16/UInt16 and Int32/UInt32 as themselves, a DateTime as UInt32
	/// seconds since 1970-01-01.
	/// </summary>
	public class ThirdPartyTransmitter : Transmitter
	{
		private DataType mDataType;
		private object mValue;

		public ThirdPartyTransmitter(int address, DataType type, object value, DateTime time)
		{
			Type = TransmitterType.ThirdParty;
			Address = address;
			Time = time;
			mDataType = type;
			mValue = value;
		}

		public byte[] ToBytes()
		{
			byte[] value;

			if (mValue is float) value = BitConverter.GetBytes((float)mValue);
			else if (mValue is short) value = BitConverter.GetBytes((short)mValue);
			else if (mValue is ushort) value = BitConverter.GetBytes((ushort)mValue);
			else if (mValue is int) value = BitConverter.GetBytes((int)mValue);
			else if (mValue is uint) value = BitConverter.GetBytes((uint)mValue);
			else if (mValue is DateTime) value = BitConverter.GetBytes((uint)((DateTime)mValue - Epoch).TotalSeconds);
			else throw new NotSupportedException("ThirdPartyTransmitter value type " + mValue.GetType().Name);

			return ToFrame(new byte[] { (byte)mDataType }, value);
		}
	}
}
