using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Velbero.FT.Configuration;
using Velbero.FT.Diagnostics;
using Velbero.FT.Transmitters;
using Xunit;

namespace Velbero.Tests
{
	// The board stand-in reads board/adc.txt in the working folder; status.bps and powersave.cnt are
	// in "/Storage Card/Velbero". ADC volts: battery = 5 x channel 3, degrees = (channel 4 - 0.5) / 0.01.
	[Collection("Storage Card")]
	public class DiagnosticsTests : IDisposable
	{
		const string Dir = "/Storage Card/Velbero";
		readonly bool mMadeDir = !Directory.Exists(Dir);
		readonly bool mMadeBoard = !Directory.Exists("board");

		public DiagnosticsTests()
		{
			Directory.CreateDirectory(Dir);
			Directory.CreateDirectory("board");
			File.Delete(Dir + "/status.bps");
			Reader.SerialNoAsInteger = 1042;
			Reader.DiagnosticInstrumentTransmitInterval = 1;
			Reader.PowerSaveModeOffVoltage = 12.5f;
			Reader.PowerSaveModeOnVoltage = 12.0f;
			Reader.PowerOffVoltage = 11.5f;
			Reader.BatteryTemperatureVoltageCompensationFactor = -0.025f;
			Reader.BatteryTerminalCorrectionFactor = 0.1f;
		}

		public void Dispose()
		{
			File.Delete(Dir + "/status.bps");
			File.Delete(Dir + "/powersave.cnt");
			File.Delete("board/adc.txt");
			if (mMadeBoard) Directory.Delete("board", true);
			if (mMadeDir) Directory.Delete(Dir, true);
		}

		static void Adc(float battery, float degrees = 25)
		{
			File.WriteAllText("board/adc.txt", string.Format(System.Globalization.CultureInfo.InvariantCulture,
				"1=3.0\n3={0}\n4={1}\n", battery / 5, degrees * 0.01 + 0.5));
		}

		[Fact]
		public void PeriodicCycleReportsTheAdcReadingsAndRaisesAChangedPowerStatus()
		{
			Adc(12.8f);
			var dc = new DiagnosticController();
			Assert.Equal(Velbero.FT.Diagnostics.Power.Status.PowerGreen, dc.InitialPowerStatusCheck());

			var readings = new Dictionary<short, float>();
			var changes = new List<Velbero.FT.Diagnostics.Power.Status>();
			dc.DiagnosticTransmitterDataReceived += (s, e) => readings[e.TransmitterType] = BitConverter.ToSingle(e.TransmitterData, 10);
			dc.PowerStatusChanged += (s, e) => changes.Add(e.Status);
			MethodInfo tick = typeof(DiagnosticController).GetMethod("TimerElapsed", BindingFlags.NonPublic | BindingFlags.Instance);
			dc.Start();
			try
			{
				Adc(11.8f, 30);
				tick.Invoke(dc, new object[] { null });
				Assert.Equal(11.8f, readings[(short)TransmitterType.ExternalBatteryVoltage], 3);
				Assert.Equal(15f, readings[(short)TransmitterType.SolarPanelVoltage], 3);
				Assert.Equal(30f, readings[(short)TransmitterType.FTEnclosureTemperature], 3);
				Assert.Equal(2f, readings[(short)TransmitterType.BatterySOC]);
				Assert.Equal(Velbero.FT.Diagnostics.Power.Status.PowerAmber, Assert.Single(changes));
				Assert.Equal(BitConverter.GetBytes(1), File.ReadAllBytes(Dir + "/status.bps"));

				// Raised only on a change
				tick.Invoke(dc, new object[] { null });
				Assert.Single(changes);
			}
			finally { dc.Stop(); }
		}

		[Fact]
		public void PowerStatusFollowsTheThresholdsWithHysteresis()
		{
			var dc = new DiagnosticController();
			Func<float, Velbero.FT.Diagnostics.Power.Status> check = v => { Adc(v); return dc.InitialPowerStatusCheck(); };

			Assert.Equal(Velbero.FT.Diagnostics.Power.Status.PowerAmber, check(11.8f));
			// Between amber and green: amber stays amber
			Assert.Equal(Velbero.FT.Diagnostics.Power.Status.PowerAmber, check(12.2f));
			Assert.Equal(Velbero.FT.Diagnostics.Power.Status.PowerGreen, check(12.8f));
			// A restart starts from the status file, and green stays green there
			dc = new DiagnosticController();
			Assert.Equal(Velbero.FT.Diagnostics.Power.Status.PowerGreen, check(12.2f));
			Assert.Equal(Velbero.FT.Diagnostics.Power.Status.PowerRed, check(11.0f));
			Assert.Equal(Velbero.FT.Diagnostics.Power.Status.PowerAmber, check(12.2f));
			// No battery reading counts as green
			File.WriteAllText("board/adc.txt", "1=3.0\n");
			Assert.Equal(Velbero.FT.Diagnostics.Power.Status.PowerGreen, dc.InitialPowerStatusCheck());
		}

		[Fact]
		public void StateOfChargeIsTemperatureCompensatedAndBounded()
		{
			var dc = new DiagnosticController();
			Adc(12.5f);
			Assert.Equal(7, dc.GetBatterySOC());
			// Below 10.5 V after correction, the fit would rise again: 0
			Adc(10.0f);
			Assert.Equal(0, dc.GetBatterySOC());
			// Cold raises the compensated voltage past 100 %
			Adc(12.5f, 0);
			Assert.Equal(10, dc.GetBatterySOC());
			File.WriteAllText("board/adc.txt", "3=2.5\n");
			Assert.Equal(short.MinValue, dc.GetBatterySOC());
		}
	}
}
