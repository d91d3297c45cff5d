using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Velbero.FT;
using Velbero.FT.Analog.Forms;
using Velbero.FT.Application.Commands;
using Velbero.FT.Application.Commands.Gateway;
using Velbero.FT.Configuration;
using Velbero.FT.Forms;
using Velbero.FT.Receiver;
using Xunit;

namespace Velbero.Tests
{
	// Velbero.FT.exe as frmMain and FieldTransceiver join its parts, on the card files in "/Storage Card/Velbero"
	// (the settings there are put back afterwards) and the board stand-in's files in board/.
	[Collection("Storage Card")]
	public class FirmwareTests : IDisposable
	{
		const string Dir = "/Storage Card/Velbero", Settings = Dir + "/contrlparam.txt";
		readonly string mSaved = File.Exists(Settings) ? File.ReadAllText(Settings) : null;
		readonly bool mMadeDir = !Directory.Exists(Dir);

		public FirmwareTests()
		{
			Directory.CreateDirectory(Dir);
			Directory.CreateDirectory("board");
			File.WriteAllText("board/adc.txt", "1=3.0\n2=2.5\n3=2.56\n4=0.75\n");
		}

		public void Dispose()
		{
			if (mSaved != null) File.WriteAllText(Settings, mSaved); else File.Delete(Settings);
			Reader.ReadConfigurationParameters();
			foreach (string f in new[] { "powersave.cnt", "status.bps", "connlost.dat", "DebugInfo.txt" })
				File.Delete(Dir + "/" + f);
			if (Directory.Exists(Dir + "/Logs/Data")) Directory.Delete(Dir + "/Logs/Data", true);
			if (mMadeDir) Directory.Delete(Dir, true);
		}

		// Writes contrlparam.txt: no link, radio, MODBUS, analog output or diagnostics unless a line sets its key, and
		// DIAGNOSTIC_MODE, so that frmMain's timer does not start the FieldTransceiver by itself.
		static void Configure(params string[] lines)
		{
			File.WriteAllLines(Settings, new[] { "SERIAL NO = VFT-1042", "VERSION_NO = 0.0.0", "DIAGNOSTIC_MODE = true",
				"RUN_FT_DIAGNOSTICS = false", "TRANSMIT_MODEM_TYPE = NONE", "RECEIVE_MODEM_TYPE = NONE", "ETHERNET_GATEWAY = false",
				"RTCOM_UNIVERSAL = false", "MODBUS_MODE = NONE", "HAS_MT_ANALOG_OUTPUT = false", "DATA_LOGGER = OFF",
				"DATA_BUFFER = OFF", "DEBUG_CONSOLE = OFF", "DEBUG_FILE = OFF", "POWER_SAVE_INTERVAL_MODE = 3",
				"POWER_SAVE_TIME_ON = 5" }.Where(l => !lines.Any(k => k.Split('=')[0] == l.Split('=')[0])).Concat(lines));
			Reader.ReadConfigurationParameters();
		}

		static T Get<T>(object o, string field)
		{
			return (T)o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
		}

		static object Call(object o, string method, params object[] args)
		{
			return o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);
		}

		static string Setting(string key)
		{
			return File.ReadAllLines(Settings).First(l => l.StartsWith(key + " ")).Split('=')[1].Trim();
		}

		// Runs frmMain shown, as Main runs it, and closes it as the user does.
		static void WithWindow(Action<frmMain> job)
		{
			frmMain form = new frmMain();
			form.Show();
			try { job(form); } finally { form.Close(); }
		}

		// 129 pressure reading of transmitter 1001: 18 bytes, little-endian.
		static byte[] Pressure(float value)
		{
			byte[] f = new byte[18];
			f[0] = 129;
			Array.Copy(BitConverter.GetBytes(1001), 0, f, 1, 4);
			Array.Copy(BitConverter.GetBytes((uint)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds), 0, f, 5, 4);
			Array.Copy(BitConverter.GetBytes(value), 0, f, 10, 4);
			return f;
		}

		static byte[] ReadPacket(NetworkStream s)
		{
			byte[] head = new byte[3];
			for (int n = 0; n < 3; ) n += s.Read(head, n, 3 - n);
			int length = head[0] == 0xED ? head[2] : head[0] == 129 ? 18 : head[0] == 0xCF ? 14 : 16;
			byte[] packet = new byte[length];
			Array.Copy(head, packet, 3);
			for (int n = 3; n < length; ) n += s.Read(packet, n, length - n);
			return packet;
		}

		// The master's side of the gateway's log-in: serial number, time request, then the StatusResponse.
		static NetworkStream LogIn(TcpListener master)
		{
			TcpClient client = master.AcceptTcpClient();
			client.ReceiveTimeout = 20000;
			NetworkStream s = client.GetStream();
			Assert.Equal((byte)ApplicationCommandType.FieldTransceiverNameSend, ReadPacket(s)[1]);
			Assert.Equal((byte)ApplicationCommandType.GatewayTimeRequest, ReadPacket(s)[1]);
			byte[] status = new FTGMasterTimeResponseCommand((short)0).ToBytes();
			s.Write(status, 0, status.Length);
			return s;
		}

		[Fact]
		public void StartUpWritesTheVersionChecksTheMenusAndClosingFlushesTheDebugFile()
		{
			Configure("OPERATING_MODE = RTU_BASE", "TRANSMIT_MODEM_TYPE = SPECTRA", "LD_MODEM_COMPORT = 3", "LD_MODEM_BAUD = 115200",
				"DEBUG_FILE = ON");
			WithWindow(form =>
			{
				Assert.Equal(typeof(frmMain).Assembly.GetName().Version.ToString(3), Setting("VERSION_NO"));
				Assert.Equal("Velbero FT Overview", form.Text);
				foreach (string item in new[] { "mnuFTOpSerialGateway", "mnuLDModemSpectra", "mnuLDModemCOMPort3", "mnuLDModemBaudRate15200",
					"mnuUniversalFalse", "mnuDiagFile" })
					Assert.True(Get<MenuItem>(form, item).Checked, item);
				Assert.False(Get<MenuItem>(form, "mnuDiagConsole").Checked);
			});
			Assert.Contains("STARTING FIRMWARE", File.ReadAllText(Dir + "/DebugInfo.txt"));
		}

		[Fact]
		public void ConfigurationMenuItemsWriteTheirSettingWhichReadsBackAsTheCheckedItem()
		{
			Configure("OPERATING_MODE = TCP_BASE", "TRANSMIT_MODEM_TYPE = SPECTRA");
			WithWindow(form =>
			{
				Call(form, "mnuFTOpFTwoBuffer_Click", form, EventArgs.Empty);
				Assert.Equal(OperatingMode.LDToNetworkNonBufferedFieldTransceiver, Reader.OperationMode);
				Call(form, "mnuFTOpFTwBuffer_Click", form, EventArgs.Empty);
				Assert.Equal(OperatingMode.LDToNetworkBufferedFieldTransceiver, Reader.OperationMode);
				Call(form, "SetConfigurationMenuOptions");
				Assert.True(Get<MenuItem>(form, "mnuFTOpFTwBuffer").Checked);
				Assert.False(Get<MenuItem>(form, "mnuFTOpEthernetGateway").Checked);

				Call(form, "mnuLDModemNone_Click", form, EventArgs.Empty);
				Assert.Equal(Velbero.FT.Modem.Model.None, Reader.LDTransmitModemModel);
				Call(form, "SetConfigurationMenuOptions");
				Assert.True(Get<MenuItem>(form, "mnuLDModemNone").Checked);

				Call(form, "mnuDiagConsole_Click", form, EventArgs.Empty);
				Assert.Equal("ON", Setting("DEBUG_CONSOLE"));
				Assert.True(FTDebug.IsConsoleOutput && Reader.DebugConsoleOutput);
				Call(form, "mnuDiagConsole_Click", form, EventArgs.Empty);
				Assert.False(FTDebug.IsConsoleOutput);
			});
		}

		[Fact]
		public void DisplayOnShowsReadingsStatusLedsAndDiagnosticsAndOffClearsThem()
		{
			Configure();
			WithWindow(form =>
			{
				FieldTransceiver ft = Get<FieldTransceiver>(form, "mFT");
				Call(form, "mnuDisplayOn_Click", form, EventArgs.Empty);
				Assert.True(ft.DisplayOverview);
				Assert.Equal("12.8", Get<TextBox>(form, "tbBatt1V").Text);

				Get<CheckBox>(form, "chkReadingsReceived").Checked = true;
				Call(ft, "OnTransmitterDataReceived", new TransmitterDataEventArgs(129, Pressure(150.5f)));
				Assert.Contains("1001", (string)Get<ListBox>(form, "lbMTs").Items[0]);
				Assert.Contains("ADDRESS 1001", Get<ListBox>(form, "lbTransList").Items.Cast<string>());

				Call(ft, "OnStatusChange", new StatusChangeEventArgs(FieldTransceiverStatus.SystemTimeUpdated, DateTime.Now));
				Assert.EndsWith(" System time updated.", (string)Get<ListBox>(form, "lbEventLog").Items[0]);
				Call(ft, "OnLEDChanged", new LEDChangedEventArgs(5, true));
				Assert.Equal(System.Drawing.Color.Red, Get<Panel>(form, "pnlLED5").BackColor);

				Call(form, "mnuDisplayOff_Click", form, EventArgs.Empty);
				Assert.False(ft.DisplayOverview);
				Assert.Empty(Get<ListBox>(form, "lbMTs").Items);
				Assert.Equal("", Get<TextBox>(form, "tbBatt1V").Text);
			});
		}

		[Fact]
		public void Led1BlinksAndEveryEleventhReadingPulsesTheWatchdog()
		{
			Configure();
			WithWindow(form =>
			{
				var seen = new System.Collections.Generic.HashSet<bool>();
				for (int i = 0; i < 60 && seen.Count < 2; i++, Thread.Sleep(100))
					seen.Add(File.ReadAllText("board/leds.txt").Contains("LED1=on"));
				Assert.Equal(2, seen.Count);

				FieldTransceiver ft = Get<FieldTransceiver>(form, "mFT");
				ft.InitReceiveController();
				DataReceiptController receiver = Get<DataReceiptController>(ft, "mReceiver");
				int pulses = File.Exists("board/watchdog.log") ? File.ReadAllLines("board/watchdog.log").Length : 0;
				for (int i = 0; i < 11; i++)
					Call(receiver, "OnTransmitterDataReceived", new TransmitterDataEventArgs(129, Pressure(i)));
				Assert.Equal(pulses + 1, File.ReadAllLines("board/watchdog.log").Length);
			});
		}

		[Fact]
		public void PowerFailSuspendsUntilTheIntervalCountThenStaysAwake()
		{
			Configure();
			FieldTransceiver ft = new FieldTransceiver();
			var status = typeof(Velbero.FT.Diagnostics.Power.Status);
			Func<string, bool> change = s => (bool)Call(ft, "PowerStatusChange", Enum.Parse(status, s));
			Func<short> count = () => BitConverter.ToInt16(File.ReadAllBytes(Dir + "/powersave.cnt"), 0);

			Assert.False(change("PowerAmber"));
			Assert.Equal(2, count());
			Assert.False(change("PowerAmber"));
			Assert.Equal(3, count());
			Assert.True(change("PowerAmber"));
			Assert.Equal(1, count());
			Assert.True(change("PowerGreen"));
			Assert.False(File.Exists(Dir + "/powersave.cnt"));
			Assert.False(change("PowerRed"));
		}

		[Fact]
		public void GatewaySetsTheClockFromTheMasterAndAnswersItsTimeRequest()
		{
			TcpListener master = new TcpListener(IPAddress.Loopback, 0);
			master.Start();
			Configure("ETHERNET_GATEWAY = true", "SERVER_IP_ADDRESS = 127.0.0.1", "SERVER_PORT = " + ((IPEndPoint)master.LocalEndpoint).Port);
			FieldTransceiver ft = new FieldTransceiver();
			Thread start = new Thread(ft.Start) { IsBackground = true };
			start.Start();
			try
			{
				NetworkStream s = LogIn(master);
				Assert.True(start.Join(20000));
				Assert.True(ft.IsTimeSynchronized);
				Assert.Contains("SetSystemTime " + DateTime.UtcNow.ToString("yyyy-MM-dd"), File.ReadAllText("board/clock.log"));

				byte[] request = new FTGCommand(0, ApplicationCommandType.TimeRequest).ToBytes();
				s.Write(request, 0, request.Length);
				byte[] answer = ReadPacket(s);
				Assert.Equal((byte)ApplicationCommandType.GatewayTimeResponse, answer[1]);
				Assert.True(Math.Abs((new FTGMasterTimeResponseCommand(answer).MasterTime - DateTime.UtcNow).TotalSeconds) < 5);
			}
			finally
			{
				ft.Stop();
				master.Stop();
			}
		}

		[Fact]
		public void ReadingsLoggedWhileTheLinkIsDownAreResentWhenTheMasterAnswersAgain()
		{
			TcpListener master = new TcpListener(IPAddress.Loopback, 0);
			master.Start();
			Configure("ETHERNET_GATEWAY = true", "SERVER_IP_ADDRESS = 127.0.0.1", "SERVER_PORT = " + ((IPEndPoint)master.LocalEndpoint).Port,
				"DATA_LOGGER = ON");
			FieldTransceiver ft = new FieldTransceiver();
			Thread start = new Thread(ft.Start) { IsBackground = true };
			start.Start();
			try
			{
				LogIn(master).Close();
				Assert.True(start.Join(20000));
				for (int i = 0; i < 50 && !File.Exists(Dir + "/connlost.dat"); i++)
					Thread.Sleep(100);

				byte[] reading = Pressure(77.5f);
				Call(Get<DataReceiptController>(ft, "mReceiver"), "OnTransmitterDataReceived", new TransmitterDataEventArgs(129, reading));
				NetworkStream s = LogIn(master);
				byte[] resent;
				while ((resent = ReadPacket(s))[0] != 129) { }
				Assert.Equal(reading, resent);
			}
			finally
			{
				ft.Stop();
				master.Stop();
			}
		}

		[Fact]
		public void DialogsOpenAndTheWellDialogReturnsItsName()
		{
			foreach (Form dialog in new Form[] { new frmDiagnostics(), new frmMODBUSRegisters(), new frmAnalogChannels() })
			{
				dialog.Show();
				Assert.True(dialog.Visible);
				dialog.Close();
			}
			frmChangeWellIndex well = new frmChangeWellIndex();
			well.Show();
			Get<Button>(well, "btnChange").PerformClick();
			Assert.Equal(DialogResult.OK, well.DialogResult);
			Assert.Equal("Well1", well.WellName);
			Get<Button>(well, "btnCancel").PerformClick();
			Assert.Equal(DialogResult.Cancel, well.DialogResult);
			well.Close();
		}
	}
}
