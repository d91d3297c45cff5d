using System;

namespace Velbero.FT.Transmitters
{
	/// <summary>
	/// 16 bytes: header, [10..13] Temperature float, 2 reserved bytes.
	/// </summary>
	public class CPUTemperatureTransmitter : Transmitter
	{
		// Linear sensor: 0.5 V at 0 degrees C, 10 mV per degree (0.75 V = 25 C)
		private const float SensorVoltsAtZeroDegrees = 0.5f;
		private const float SensorVoltsPerDegree = 0.01f;

		public float Temperature;

		protected CPUTemperatureTransmitter(int address, TransmitterType type) : base(address, type)
		{
		}

		internal CPUTemperatureTransmitter(byte[] data) : base(data)
		{
			Temperature = BitConverter.ToSingle(data, 10);
		}

		public static float CalculateTemperatureFromADCVoltage(float adcVoltage)
		{
			return (adcVoltage - SensorVoltsAtZeroDegrees) / SensorVoltsPerDegree;
		}

		public byte[] ToBytes()
		{
			return ToFrame(BitConverter.GetBytes(Temperature), Reserved);
		}
	}

	public class FTEnclosureTemperatureTransmitter : CPUTemperatureTransmitter
	{
		public FTEnclosureTemperatureTransmitter(int serialNo) : base(serialNo, TransmitterType.FTEnclosureTemperature)
		{
		}

		internal FTEnclosureTemperatureTransmitter(byte[] data) : base(data)
		{
		}
	}

	/// <summary>
	/// 16 bytes: header, [10..13] Voltage float, 2 reserved bytes.
	/// </summary>
	public class CPUVoltageTransmitter : Transmitter
	{
		// The 12 V supplies reach the ADC through a 5:1 divider, so 3.3 V on the pin is 16.5 V
		private const float DividerRatio = 5.0f;

		public float Voltage;

		protected CPUVoltageTransmitter(int address, TransmitterType type) : base(address, type)
		{
		}

		internal CPUVoltageTransmitter(byte[] data) : base(data)
		{
			Voltage = BitConverter.ToSingle(data, 10);
		}

		public static float CalculateVoltageFromADCVoltage(float adcVoltage)
		{
			return adcVoltage * DividerRatio;
		}

		public byte[] ToBytes()
		{
			return ToFrame(BitConverter.GetBytes(Voltage), Reserved);
		}
	}

	public class ExternalBatteryVoltageTransmitter : CPUVoltageTransmitter
	{
		public ExternalBatteryVoltageTransmitter(int serialNo) : base(serialNo, TransmitterType.ExternalBatteryVoltage)
		{
		}

		internal ExternalBatteryVoltageTransmitter(byte[] data) : base(data)
		{
		}
	}

	public class InternalBatteryVoltageTransmitter : CPUVoltageTransmitter
	{
		public InternalBatteryVoltageTransmitter(int serialNo) : base(serialNo, TransmitterType.InternalBatteryVoltage)
		{
		}
	}

	public class SolarPanelVoltageTransmitter : CPUVoltageTransmitter
	{
		public SolarPanelVoltageTransmitter(int serialNo) : base(serialNo, TransmitterType.SolarPanelVoltage)
		{
		}

		internal SolarPanelVoltageTransmitter(byte[] data) : base(data)
		{
		}
	}

	/// <summary>
	/// 16 bytes: header, [10..13] StateOfCharge float (0..10, -1 when unknown), 2 reserved bytes.
	/// </summary>
	public class BatterySOCTransmitter : Transmitter
	{
		public float StateOfCharge;

		public BatterySOCTransmitter(int serialNo, float soc) : base(serialNo, TransmitterType.BatterySOC)
		{
			StateOfCharge = soc;
		}

		internal BatterySOCTransmitter(byte[] data) : base(data)
		{
			StateOfCharge = BitConverter.ToSingle(data, 10);
		}

		public byte[] ToBytes()
		{
			return ToFrame(BitConverter.GetBytes(StateOfCharge), Reserved);
		}
	}
}
