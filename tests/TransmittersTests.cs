using System;
using Velbero.FT.Transmitters;
using Xunit;

namespace Velbero.Tests
{
	public class TransmittersTests
	{
		static readonly DateTime T = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);

		// A frame as a remote unit sends it: code, address, seconds since 1970, flags, payload.
		static byte[] Frame(byte code, int address, bool lowBattery, params byte[][] payload)
		{
			var f = new System.Collections.Generic.List<byte> { code };
			f.AddRange(BitConverter.GetBytes(address));
			f.AddRange(BitConverter.GetBytes((uint)(T - new DateTime(1970, 1, 1)).TotalSeconds));
			f.Add((byte)(lowBattery ? 1 : 0));
			foreach (byte[] p in payload) f.AddRange(p);
			return f.ToArray();
		}

		static Transmitter Parse(byte[] frame) { return TransmitterProcessor.GetTransmitterObject(frame[0], frame); }

		[Fact]
		public void ReceivedFramesParseToTheirClassAndValues()
		{
			var p = (PressureTransmitter)Parse(Frame(129, 1001, true, BitConverter.GetBytes(12.5f),
				BitConverter.GetBytes((short)345), BitConverter.GetBytes((short)-6)));
			Assert.Equal(new object[] { 1001, TransmitterType.Pressure, true, T, 12.5f, (short)345, (short)-6 },
				new object[] { p.Address, p.Type, p.LowBattery, p.Time, p.CalculatedPressure, p.RawOutputVoltage, p.RawBatteryVoltage });

			var t = (TemperatureTransmitter)Parse(Frame(130, 121356, false, BitConverter.GetBytes(21.5f), BitConverter.GetBytes(-3.25f)));
			Assert.Equal(new object[] { 121356, false, 21.5f, -3.25f }, new object[] { t.Address, t.LowBattery, t.Temperature1, t.Temperature2 });
			// frmMain lists it among the MTs
			Assert.Equal(TransmitterType.ModbusTemperature, t.Type);

			var f = (PulseFlowTransmitter)Parse(Frame(133, 7, false, BitConverter.GetBytes(4000000000u), BitConverter.GetBytes(99u)));
			Assert.Equal(new object[] { 4000000000u, 99u }, new object[] { f.PulseCount, f.LastPulseCount });
			Assert.True(float.IsNaN(f.CumulativeFlow) && float.IsNaN(f.FlowRate));

			var reserved = new byte[2];
			Assert.Equal(123456u, ((PulseTransmitter)Parse(Frame(120, 7, false, BitConverter.GetBytes(123456u), reserved))).PulseCount);
			Assert.Equal(41.5f, ((CPUTemperatureTransmitter)Parse(Frame(117, 7, false, BitConverter.GetBytes(41.5f), reserved))).Temperature);
			Assert.Equal(3.3f, ((CPUVoltageTransmitter)Parse(Frame(118, 7, false, BitConverter.GetBytes(3.3f), reserved))).Voltage);
		}

		[Fact]
		public void ModbusMasterFrameGivesTransmitterIdAndRegisters()
		{
			// 0xCC, id 0x1234 big-endian, FC 3, 8 register bytes, CRC: the 15-byte frame frmMain shows
			byte[] frame = { 0xCC, 0x12, 0x34, 3, 8, 0, 1, 0, 2, 0xFF, 0xFE, 0x7F, 0xFF, 0xA5, 0x5A };

			var m = (MODBUSTransmitter)TransmitterProcessor.GetTransmitterObject(204, frame);
			Assert.Equal(TransmitterType.MODBUS, m.Type);
			Assert.Equal(0x1234, m.Address);
			Assert.Equal(new byte[] { 0, 1, 0, 2, 0xFF, 0xFE, 0x7F, 0xFF }, m.RegisterData);
			Assert.True((DateTime.UtcNow - m.Time).TotalSeconds < 5);
		}

		[Fact]
		public void SentFramesParseBackToTheSameValues()
		{
			var ext = new ExternalBatteryVoltageTransmitter(55) { Voltage = 12.75f, Time = T };
			var solar = new SolarPanelVoltageTransmitter(55) { Voltage = 18.25f, Time = T };
			var encl = new FTEnclosureTemperatureTransmitter(55) { Temperature = -7.5f, Time = T };
			var soc = new BatterySOCTransmitter(55, 8) { Time = T };
			var rssi = new RSSITransmitter(55, -71) { Time = T };

			var e2 = (ExternalBatteryVoltageTransmitter)Parse(ext.ToBytes());
			Assert.Equal(new object[] { 55, TransmitterType.ExternalBatteryVoltage, T, 12.75f }, new object[] { e2.Address, e2.Type, e2.Time, e2.Voltage });
			Assert.Equal(18.25f, ((SolarPanelVoltageTransmitter)Parse(solar.ToBytes())).Voltage);
			Assert.Equal(-7.5f, ((FTEnclosureTemperatureTransmitter)Parse(encl.ToBytes())).Temperature);

			// The diagnostics emit SOC, the MODBUS slave path handles BatterySOC: one code
			byte[] socBytes = soc.ToBytes();
			var s2 = (BatterySOCTransmitter)TransmitterProcessor.GetTransmitterObject((short)TransmitterType.SOC, socBytes);
			Assert.Equal(new object[] { 16, TransmitterType.BatterySOC, 8f, T }, new object[] { socBytes.Length, s2.Type, s2.StateOfCharge, s2.Time });

			// The RSSI frame the FT logs at a disconnect, decoded as the gateway decodes 0xCF
			var r2 = new RSSITransmitter(rssi.ToBytes());
			Assert.Equal(new object[] { 0xCF, 55, -71, T }, new object[] { (int)rssi.ToBytes()[0], r2.Address, r2.RSSI, r2.Time });
			Assert.IsType<RSSITransmitter>(Parse(rssi.ToBytes()));
		}

		[Fact]
		public void UpstreamFramesCarrySourceTypeAndValues()
		{
			byte[] b = new TripleCalculatedParameterTransmitter(1001, TransmitterType.Pressure, 1.5, 2.5, -3.5, true, T).ToBytes();
			Assert.Equal(new object[] { 35, 211, 1001, 1, 129, 1.5, 2.5, -3.5 }, new object[] { b.Length, (int)b[0],
				BitConverter.ToInt32(b, 1), (int)b[9], (int)b[10], BitConverter.ToDouble(b, 11), BitConverter.ToDouble(b, 19), BitConverter.ToDouble(b, 27) });
			Assert.NotEqual(0xCC, b[0]);

			b = new ThirdPartyTransmitter(9, Velbero.FT.DataType.ZDV_DateTime, T.AddDays(1), T).ToBytes();
			Assert.Equal(new object[] { 212, (int)Velbero.FT.DataType.ZDV_DateTime, (uint)(T.AddDays(1) - new DateTime(1970, 1, 1)).TotalSeconds },
				new object[] { (int)b[0], (int)b[10], BitConverter.ToUInt32(b, 11) });
		}

		[Fact]
		public void ShortUnknownOrMalformedFramesThrow()
		{
			byte[] rssi = new RSSITransmitter(55, -71).ToBytes();
			new StatusTransmitter(rssi);

			Assert.ThrowsAny<Exception>(() => Parse(Frame(129, 1, false, BitConverter.GetBytes(1f))));
			Assert.ThrowsAny<Exception>(() => TransmitterProcessor.GetTransmitterObject(237, new byte[] { 0xED, 0, 7, 0, 0, 0, 0 }));
			Assert.ThrowsAny<Exception>(() => new StatusTransmitter(new byte[] { 0xCF, 1, 0, 0 }));
			Assert.ThrowsAny<Exception>(() => new StatusTransmitter(Frame(207, 1, false, new byte[5])));
			rssi[0] = 0xCE;
			Assert.ThrowsAny<Exception>(() => new StatusTransmitter(rssi));
			Assert.Equal("237", TransmitterProcessor.GetTransmitterTypeEnumeration(237).ToString());
		}
	}
}
