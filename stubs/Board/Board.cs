// Stand-in for the FT board's GPIO (eight LEDs, the COM3, LD modem and universal modem power switches,
// the general pins and the watchdog pin) and its analog-digital converter, which these machines lack.
// The state is kept as plain files in board/ under the working folder (made on demand):
//   board/leds.txt      "LED1=on" ... "LED8=off", rewritten on each change
//   board/switches.txt  "COM3=on", "LDModem=off", "Universal=off", "Watchdog=off", "Pin5=on" ...,
//                       rewritten on each change
//   board/watchdog.log  one line per watchdog pulse
// Each switch change and watchdog pulse is also written as a line on stderr.
// The converter reads board/adc.txt, which the user edits: one "channel=volts" a line (e.g. "3=2.5");
// a channel with no value there throws.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

namespace Velbero.FT.CPU
{
	internal static class Board
	{
		const string FOLDER = "board";

		static readonly object mLock = new object();
		static readonly SortedDictionary<string, bool> mLEDs = new SortedDictionary<string, bool>();
		static readonly SortedDictionary<string, bool> mSwitches = new SortedDictionary<string, bool>();

		static Board()
		{
			for (int i = 1; i <= 8; i++)
				mLEDs["LED" + i] = false;
			mSwitches["COM3"] = mSwitches["LDModem"] = mSwitches["Universal"] = mSwitches["Watchdog"] = false;
		}

		public static void SetLED(int led, bool on)
		{
			lock (mLock)
			{
				mLEDs["LED" + led] = on;
				Write("leds.txt", mLEDs);
			}
		}

		public static void SetAllLEDs(bool on)
		{
			lock (mLock)
			{
				for (int i = 1; i <= 8; i++)
					mLEDs["LED" + i] = on;
				Write("leds.txt", mLEDs);
			}
		}

		public static void SetSwitch(string name, bool on)
		{
			lock (mLock)
			{
				mSwitches[name] = on;
				Write("switches.txt", mSwitches);
				Console.Error.WriteLine("board: " + name + (on ? " on" : " off"));
			}
		}

		public static void Log(string file, string line)
		{
			lock (mLock)
			{
				Directory.CreateDirectory(FOLDER);
				File.AppendAllText(Path.Combine(FOLDER, file), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + line + "\n");
				Console.Error.WriteLine("board: " + line);
			}
		}

		public static float ReadADC(int channel)
		{
			string[] lines;
			lock (mLock)
				lines = File.ReadAllLines(Path.Combine(FOLDER, "adc.txt"));

			foreach (string line in lines)
			{
				string[] sp = line.Split('=');
				if (sp.Length == 2 && sp[0].Trim() == channel.ToString())
					return float.Parse(sp[1].Trim(), CultureInfo.InvariantCulture);
			}
			throw new InvalidOperationException("board/adc.txt has no value for channel " + channel);
		}

		static void Write(string file, SortedDictionary<string, bool> state)
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, bool> kv in state)
				sb.Append(kv.Key).Append(kv.Value ? "=on\n" : "=off\n");
			Directory.CreateDirectory(FOLDER);
			File.WriteAllText(Path.Combine(FOLDER, file), sb.ToString());
		}
	}
}

namespace Velbero.FT.CPU.LED
{
	public static class LEDController
	{
		/// <summary>LED 5, Ethernet Gateway Tx/Rx.</summary>
		public const int LANPort = 5;
		/// <summary>LED 3, Transmission modem Tx/Rx.</summary>
		public const int ModemStatusPort = 3;

		public static void ChangeLEDStatus(short led, bool on)
		{
			Board.SetLED(led, on);
		}

		public static void ChangeLEDStatusAll(bool on)
		{
			Board.SetAllLEDs(on);
		}
	}
}

namespace Velbero.FT.CPU.SwitchControl
{
	public static class SwitchController
	{
		static Timer mWatchdogTimer;

		public static void SwitchOnCOM3() { Board.SetSwitch("COM3", true); }
		public static void SwitchOnLDModem() { Board.SetSwitch("LDModem", true); }
		public static void SwitchOffLDModem() { Board.SetSwitch("LDModem", false); }
		public static void SwitchOnUniversal() { Board.SetSwitch("Universal", true); }
		public static void SwitchOffUniversal() { Board.SetSwitch("Universal", false); }
		public static void SwitchOnPin(int pin) { Board.SetSwitch("Pin" + pin, true); }
		public static void SwitchOffPin(int pin) { Board.SetSwitch("Pin" + pin, false); }

		/// <summary>
		/// Asserts the watchdog pin and releases it after ms milliseconds; returns at once.
		/// </summary>
		public static void PulseOnWatchdogPin(int ms)
		{
			Board.Log("watchdog.log", "watchdog pulse " + ms + " ms");
			Board.SetSwitch("Watchdog", true);
			mWatchdogTimer = new Timer(delegate { Board.SetSwitch("Watchdog", false); }, null, ms, Timeout.Infinite);
		}
	}
}

namespace Velbero.FT.CPU.ADC
{
	public static class AnalogDigitalConverter
	{
		/// <summary>
		/// Volts on channel 1 to 4, from board/adc.txt.
		/// </summary>
		public static float GetVoltageOnChannel(int channel)
		{
			return Board.ReadADC(channel);
		}
	}
}
