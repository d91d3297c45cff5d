using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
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
using Velbero.FT.Modem;
using Velbero.FT.Receiver;
using Velbero.FT.Transmission;
using Xunit;

namespace Velbero.Tests
{
	// A socat pty pair: the program opens "COMn" in the working folder, the test talks on COMn.peer.
	class Pty : IDisposable
	{
		readonly Process mSocat;
		readonly string mCom;
		public readonly SerialPort Peer;

		public Pty(string com)
		{
			mCom = com;
			RemoveLinks();
			mSocat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + com + " pty,raw,echo=0,link=" + com + ".peer") { UseShellExecute = false });
			for (int i = 0; i < 50 && !File.Exists(com + ".peer"); i++)
				Thread.Sleep(50);
			Peer = new SerialPort(com + ".peer", 9600) { ReadTimeout = 30000 };
			Peer.Open();
		}

		public byte[] Receive(int count)
		{
			byte[] buf = new byte[count];
			for (int n = 0; n < count; )
				n += Peer.Read(buf, n, count - n);
			return buf;
		}

		public byte[] Ask(byte[] request, int replyLength)
		{
			Peer.Write(request, 0, request.Length);
			return Receive(replyLength);
		}

		public void Dispose()
		{
			Peer.Close();
			mSocat.Kill();
			mSocat.WaitForExit();
			RemoveLinks();
		}

		void RemoveLinks()
		{
			File.Delete(mCom);
			File.Delete(mCom + ".peer");
		}
	}

	// Velbero.FT.exe as frmMain and FieldTransceiver join its parts, on the card files in "/Storage Card/Velbero"
	// (the settings there are put back afterwards) and the board stand-in's files in board/.
	[Collection("Storage Card")]
	public class FirmwareTests : IDisposable
	{
		const string Dir = "/Storage Card/Velbero", Settings = Dir + "/contrlparam.txt";
		readonly string mSaved = File.Exists(Settings) ? File.ReadAllText(Settings) : null;
		readonly bool mMadeDir = !Directory.Exists(Dir), mMadeModbus = !Directory.Exists(Dir + "/Modbus");

		// The shipped MODBUS maps (StorageCard/Velbero/Modbus, and MODBUS linked to it) where the card has none.
		public FirmwareTests()
		{
			Directory.CreateDirectory(Dir);
			if (mMadeModbus)
				Process.Start(new ProcessStartInfo("cp", "-r Modbus MODBUS \"" + Dir + "/\"") { UseShellExecute = false,
					WorkingDirectory = Path.GetDirectoryName(typeof(Pty).Assembly.Location) + "/../../StorageCard/Velbero" }).WaitForExit();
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
			if (mMadeModbus) { File.Delete(Dir + "/MODBUS"); Directory.Delete(Dir + "/Modbus", true); }
			if (mMadeDir) Directory.Delete(Dir, true);
		}

		// Writes contrlparam.txt and reads it: no link, radio, MODBUS, analog output or diagnostics unless a line sets its key, and
		// DIAGNOSTIC_MODE, so that frmMain's timer does not start the FieldTransceiver by itself.
		static void Configure(params string[] lines)
		{
			File.WriteAllLines(Settings, new[] { "SERIAL NO = VFT-1042", "VERSION_NO = 0.0.0", "DIAGNOSTIC_MODE = true",
				"RUN_FT_DIAGNOSTICS = false", "TRANSMIT_MODEM_TYPE = NONE", "RECEIVE_MODEM_TYPE = NONE", "ETHERNET_GATEWAY = false",
				"RTCOM_UNIVERSAL = false", "MODBUS_MODE = NONE", "HAS_MT_ANALOG_OUTPUT = false", "DATA_LOGGER = OFF",
				"DATA_BUFFER = OFF", "DEBUG_CONSOLE = OFF", "DEBUG_FILE = OFF", "POWER_SAVE_INTERVAL_MODE = 3",
				"POWER_SAVE_TIME_ON = 5" }.Where(l => !lines.Any(k => k.Split('=')[0] == l.Split('=')[0])).Concat(lines));
			Reader.ReadConfigurationParameters();
			// As frmMain's InitDebugger: this also sets the debug file's flush interval.
			FTDebug.IsConsoleOutput = Reader.DebugConsoleOutput;
			FTDebug.IsFileOutput = Reader.DebugFileOutput;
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

		// A reading of the given type and address stamped now, little-endian: the values from byte 10 on.
		static byte[] Reading(byte type, int address, int length, params byte[][] values)
		{
			byte[] f = new byte[length];
			f[0] = type;
			Array.Copy(BitConverter.GetBytes(address), 0, f, 1, 4);
			Array.Copy(BitConverter.GetBytes((uint)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds), 0, f, 5, 4);
			for (int i = 0, at = 10; i < values.Length; at += values[i++].Length)
				Array.Copy(values[i], 0, f, at, values[i].Length);
			return f;
		}

		// 129 pressure reading of transmitter 1001: 18 bytes.
		static byte[] Pressure(float value)
		{
			return Reading(129, 1001, 18, BitConverter.GetBytes(value));
		}

		// One packet the FT sends upstream, by its first byte (0xCC: its length in byte 4; 209-211: 1-3 calculated doubles).
		static byte[] ReadPacket(Stream s)
		{
			byte[] head = Read(s, new byte[5], 0);
			int length = head[0] == 0xED ? head[2] : head[0] == 0xCC ? head[4] + 7 : head[0] >= 209 && head[0] <= 211 ? 11 + 8 * (head[0] - 208)
				: head[0] == 129 ? 18 : head[0] == 0xCF ? 14 : 16;
			byte[] packet = new byte[length];
			Array.Copy(head, packet, 5);
			return Read(s, packet, 5);
		}

		// Fills buffer from offset on; a read that gives nothing (closed, or a serial time-out) fails.
		static byte[] Read(Stream s, byte[] buffer, int offset)
		{
			for (int got; offset < buffer.Length; offset += got)
				if ((got = s.Read(buffer, offset, buffer.Length - offset)) == 0) throw new IOException("nothing to read");
			return buffer;
		}

		static void Write(Stream s, byte[] packet)
		{
			s.Write(packet, 0, packet.Length);
		}

		// A master time that no earlier run has sent, and the master's StatusResponse carrying it.
		static DateTime MasterTime()
		{
			return new DateTime(2030, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(new Random().Next(100000000));
		}

		static byte[] StatusResponse(DateTime time)
		{
			FTGCommand status = new FTGCommand((short)0, ApplicationCommandType.GatewayTimeResponse);
			status.CommandData = BitConverter.GetBytes(time.Ticks);
			return status.ToBytes();
		}

		static void AssertClockSetTo(DateTime time)
		{
			Assert.Contains("SetSystemTime " + time.ToString("yyyy-MM-dd HH:mm:ss"), File.ReadAllText("board/clock.log"));
		}

		// The master's side of the gateway's log-in: serial number, time request, then the StatusResponse.
		static NetworkStream LogIn(TcpListener master, DateTime time)
		{
			System.Threading.Tasks.Task<TcpClient> accept = master.AcceptTcpClientAsync();
			Assert.True(accept.Wait(30000));
			accept.Result.ReceiveTimeout = 20000;
			NetworkStream s = accept.Result.GetStream();
			Assert.Equal((byte)ApplicationCommandType.FieldTransceiverNameSend, ReadPacket(s)[1]);
			Assert.Equal((byte)ApplicationCommandType.GatewayTimeRequest, ReadPacket(s)[1]);
			Write(s, StatusResponse(time));
			return s;
		}

		// FieldTransceiver.Start, as frmMain's timer runs it, on a thread of its own.
		static Thread Begin(FieldTransceiver ft)
		{
			Thread start = new Thread(ft.Start) { IsBackground = true };
			start.Start();
			return start;
		}

		// Asks the FT's MODBUS slave for holding register 40001 until it holds value.
		static void AssertRegisterBecomes(Pty scada, int value)
		{
			byte[] reply = null;
			for (int i = 0; i < 50 && (reply == null || (reply[3] << 8 | reply[4]) != value); i++, Thread.Sleep(100))
				reply = scada.Ask(new byte[] { 1, 3, 0, 0, 0, 1, 0x84, 0x0A }, 7);
			Assert.Equal(value, reply[3] << 8 | reply[4]);
		}

		[Fact]
		public void StartUpWritesTheVersionChecksTheMenusAndClosingFlushesTheDebugFile()
		{
			Configure("OPERATING_MODE = RTU_BASE", "TRANSMIT_MODEM_TYPE = SPECTRA", "LD_MODEM_COMPORT = 3", "LD_MODEM_BAUD = 115200",
				"DEBUG_FILE = ON");
			File.Delete(Dir + "/DebugInfo.txt");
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

			// Lines written from several threads, each also flushing the file now and then, all reach it once.
			Thread[] writers = Enumerable.Range(0, 4).Select(t => new Thread(() =>
			{
				for (int i = 0; i < 2000; i++)
				{
					FTDebug.WriteLine("line " + t + "-" + i);
					if (i % 100 == 0) FTDebug.FlushToFile();
				}
			})).ToArray();
			foreach (Thread writer in writers) writer.Start();
			foreach (Thread writer in writers) writer.Join();
			FTDebug.FlushToFile();
			string[] lines = File.ReadAllLines(Dir + "/DebugInfo.txt").Where(l => l.Contains(" : line ")).ToArray();
			Assert.Equal(8000, lines.Length);
			Assert.Equal(8000, lines.Distinct().Count());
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

			// A write replaces only its own key's line, a parameter with no key writes nothing, and the port is sent whole.
			Configure("VOLTAGE_POWER_SAVE_RESUME = 12.5", "VOLTAGE_POWER_SAVE = 12.0", "SERVER_PORT = 40000");
			Assert.True(Writer.UpdateConfigurationParameter(Parameter.PowerSaveOnVoltage, "11.8"));
			Assert.Equal(new[] { "12.5", "11.8" }, new[] { Setting("VOLTAGE_POWER_SAVE_RESUME"), Setting("VOLTAGE_POWER_SAVE") });
			Assert.False(Writer.UpdateConfigurationParameter(Parameter.PowerSaveOnTimeOut, "9"));
			Assert.Equal("VFT-1042", Setting("SERIAL NO"));
			ConfigurationParameter port = new ConfigurationParameter(Parameter.HostServerPort);
			port.ReadValue();
			Assert.Equal(40000, new ConfigurationParameter(port.ToBytes()).ParameterValue);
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
				// An LED change that fails on its way to the panel (from another thread, with cross-thread calls checked)
				// leaves the next one, from a third thread, free to show while the first thread lives on.
				ManualResetEvent failed = new ManualResetEvent(false), end = new ManualResetEvent(false);
				Control.CheckForIllegalCrossThreadCalls = true;
				new Thread(() => { Call(ft, "OnLEDChanged", new LEDChangedEventArgs(5, false)); failed.Set(); end.WaitOne(); }).Start();
				failed.WaitOne();
				Control.CheckForIllegalCrossThreadCalls = false;
				Thread next = new Thread(() => Call(ft, "OnLEDChanged", new LEDChangedEventArgs(5, false)));
				next.Start();
				bool free = next.Join(5000);
				end.Set();
				Assert.True(free);
				Assert.Equal(System.Drawing.Color.Black, Get<Panel>(form, "pnlLED5").BackColor);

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
				// With the display on, pnlLED1 follows the blink, changed on the window's own thread only.
				Call(form, "mnuDisplayOn_Click", form, EventArgs.Empty);
				Thread window = Thread.CurrentThread;
				int shown = 0, elsewhere = 0;
				Get<Panel>(form, "pnlLED1").BackColorChanged += (s, e) => { shown++; if (Thread.CurrentThread != window) elsewhere++; };
				int ons = 0, offs = 0;
				bool was = true, on;
				for (int i = 0; i < 120 && (ons < 2 || offs < 2); i++, Thread.Sleep(100), was = on)
				{
					Application.DoEvents();
					on = File.ReadAllText("board/leds.txt").Contains("LED1=on");
					if (on != was) { if (on) ons++; else offs++; }
				}
				Assert.True(ons >= 2 && offs >= 2);
				Application.DoEvents();
				Assert.True(shown >= 3);
				Assert.Equal(0, elsewhere);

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
			System.Threading.Timer stayAwake = Get<System.Threading.Timer>(ft, "mPowerSaveTimer");
			Assert.Equal(1, count());
			Assert.True(change("PowerGreen"));
			Assert.False(File.Exists(Dir + "/powersave.cnt"));
			// Power is back: the stay-awake timer is cancelled and cannot put the unit into power save.
			Assert.Throws<ObjectDisposedException>(() => stayAwake.Change(Timeout.Infinite, Timeout.Infinite));
			Assert.False(change("PowerRed"));
		}

		[Fact]
		public void GatewaySetsTheClockFromTheMasterAndAnswersItsTimeRequest()
		{
			// The master is down when the FT starts.
			TcpListener master = new TcpListener(IPAddress.Loopback, 0);
			master.Start();
			int port = ((IPEndPoint)master.LocalEndpoint).Port;
			master.Stop();
			Configure("ETHERNET_GATEWAY = true", "SERVER_IP_ADDRESS = 127.0.0.1", "SERVER_PORT = " + port);
			FieldTransceiver ft = new FieldTransceiver { DisplayOverview = true };
			ArrayList depths = ArrayList.Synchronized(new ArrayList());
			ft.StatusChange += (s, e) => { if (e.Status == FieldTransceiverStatus.TryingToConnectToVelberoGateway) depths.Add(new StackTrace().FrameCount); };
			Thread start = Begin(ft);
			try
			{
				// It tries again without going deeper into its stack, and logs in once the master is up.
				for (int i = 0; i < 150 && depths.Count < 2; i++)
					Thread.Sleep(100);
				master = new TcpListener(IPAddress.Loopback, port);
				master.Start();
				DateTime time = MasterTime();
				NetworkStream s = LogIn(master, time);
				Assert.True(start.Join(20000));
				Assert.True(ft.IsTimeSynchronized);
				AssertClockSetTo(time);
				Assert.True(depths.Count >= 3);
				Assert.Single(depths.ToArray().Distinct());

				Write(s, new FTGCommand(0, ApplicationCommandType.TimeRequest).ToBytes());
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
			Thread start = Begin(ft);
			try
			{
				LogIn(master, DateTime.UtcNow).Close();
				Assert.True(start.Join(20000));
				for (int i = 0; i < 50 && !File.Exists(Dir + "/connlost.dat"); i++)
					Thread.Sleep(100);
				Assert.True(File.Exists(Dir + "/connlost.dat"));

				byte[] reading = Pressure(77.5f);
				Call(Get<DataReceiptController>(ft, "mReceiver"), "OnTransmitterDataReceived", new TransmitterDataEventArgs(129, reading));
				NetworkStream s = LogIn(master, DateTime.UtcNow);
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
		public void RadioReadingIsListedAndFillsTheSlaveRegistersThatAScadaMasterReads()
		{
			TcpListener master = new TcpListener(IPAddress.Loopback, 0);
			master.Start();
			Configure("RTCOM_UNIVERSAL = true", "MODBUS_MODE = SLAVE", "ETHERNET_GATEWAY = true", "SERVER_IP_ADDRESS = 127.0.0.1",
				"SERVER_PORT = " + ((IPEndPoint)master.LocalEndpoint).Port);
			int value = new Random().Next(1000, 30000);
			using (Pty radio = new Pty("COM1"), scada = new Pty("COM5"))
			{
				FieldTransceiver ft = new FieldTransceiver { DisplayOverview = true };
				ArrayList listed = ArrayList.Synchronized(new ArrayList());
				ft.TransmitterDataReceived += (s, e) => listed.Add(e.TransmitterData);
				Thread start = Begin(ft);
				try
				{
					NetworkStream upstream = LogIn(master, DateTime.UtcNow);
					Assert.True(start.Join(20000));
					byte[] reading = Pressure(value);
					Write(radio.Peer.BaseStream, reading);
					AssertRegisterBecomes(scada, value);
					Assert.Equal(reading, Assert.Single(listed));
					// An undefined register: Illegal_Data_Address
					Assert.Equal(new byte[] { 1, 0x83, 2, 0xC0, 0xF1 }, scada.Ask(new byte[] { 1, 3, 0, 100, 0, 1, 0xC5, 0xD5 }, 5));

					// Upstream each reading goes as its source type's calculated values: both temperatures, a pulse count as such.
					Write(radio.Peer.BaseStream, Reading(130, 1002, 18, BitConverter.GetBytes(21.5f), BitConverter.GetBytes(22f)));
					Write(radio.Peer.BaseStream, Reading(120, 1004, 16, BitConverter.GetBytes(42u)));
					byte[] sent;
					while ((sent = ReadPacket(upstream))[0] != 210) { }
					Assert.Equal(new[] { 130.0, 21.5, 22.0 }, new[] { sent[10], BitConverter.ToDouble(sent, 11), BitConverter.ToDouble(sent, 19) });
					while ((sent = ReadPacket(upstream))[0] != 209) { }
					Assert.Equal(new[] { 120.0, 42.0 }, new[] { sent[10], BitConverter.ToDouble(sent, 11) });
				}
				finally
				{
					ft.Stop();
					master.Stop();
				}
			}
		}

		[Fact]
		public void TransmitModemLogsInTakesTheMastersTimeAndSendsTheMODBUSDevicesReadings()
		{
			Configure("TRANSMIT_MODEM_TYPE = SPECTRA", "LD_MODEM_COMPORT = 2", "MODBUS_MODE = MASTER", "DEBUG_FILE = ON");
			using (Pty master = new Pty("COM2"), device = new Pty("COM5"))
			{
				FieldTransceiver ft = new FieldTransceiver { DisplayOverview = true };
				ArrayList statuses = ArrayList.Synchronized(new ArrayList()), shown = ArrayList.Synchronized(new ArrayList());
				ft.StatusChange += (s, e) => statuses.Add(e.Status);
				ft.MODBUSDataReceived += (s, e) => shown.Add(e.TransmitterData);
				Thread start = Begin(ft);
				try
				{
					Stream link = master.Peer.BaseStream;
					Assert.Equal(new FTGDeviceSerialNoSendCommand((short)1042).ToBytes(), ReadPacket(link));
					Assert.Equal((byte)ApplicationCommandType.GatewayTimeRequest, ReadPacket(link)[1]);
					// The time answer is lost: start-up goes on without it, and a later one still sets the clock.
					bool gaveUp = false;
					for (int i = 0; i < 45 && !gaveUp; i++, Thread.Sleep(1000))
					{
						FTDebug.FlushToFile();
						gaveUp = File.Exists(Dir + "/DebugInfo.txt") && File.ReadAllText(Dir + "/DebugInfo.txt").Contains("TransmissionController not started");
					}
					Assert.True(gaveUp);
					DateTime time = MasterTime();
					Write(link, StatusResponse(time));
					Assert.True(start.Join(40000));
					AssertClockSetTo(time);

					// TransmitterAlive
					statuses.Clear();
					Write(link, new FTGConnectionConfirmationCommand((short)0).ToBytes());
					for (int i = 0; i < 50 && !statuses.Contains(FieldTransceiverStatus.ConnectionConfirmed); i++)
						Thread.Sleep(100);
					Assert.Contains(FieldTransceiverStatus.ConnectionConfirmed, statuses.ToArray());

					// The MODBUS master polls the device (MODBUSMaster.map: slave 1, 4 holding registers, transmitter 9001).
					Assert.Equal(new byte[] { 1, 3, 0, 0, 0, 4, 0x44, 0x09 }, device.Receive(8));
					device.Peer.Write(new byte[] { 1, 3, 8, 0, 100, 0, 200, 1, 44, 1, 144, 0x90, 0x08 }, 0, 13);
					byte[] modbus = { 0xCC, 0x23, 0x29, 3, 8, 0, 100, 0, 200, 1, 44, 1, 144, 0x81, 0xD1 };
					Assert.Equal(modbus, ReadPacket(link));
					for (int i = 0; i < 20 && shown.Count == 0; i++)
						Thread.Sleep(100);
					Assert.Equal(modbus, shown[0]);
				}
				finally
				{
					ft.Stop();
					Get<TransmissionModemController>(Get<DataTransmissionController>(ft, "mTransmission"), "mModem").Disconnect();
				}
			}
		}

		[Fact]
		public void ReceiveModemAnswersARemoteFTsTimeRequestAtOnceAndTakesItsReading()
		{
			Configure("RECEIVE_MODEM_TYPE = SPECTRA", "LD_MODEM_COMPORT = 2", "MODBUS_MODE = SLAVE");
			int value = new Random().Next(1000, 30000);
			using (Pty remote = new Pty("COM2"), scada = new Pty("COM5"))
			{
				FieldTransceiver ft = new FieldTransceiver();
				try
				{
					Assert.True(Begin(ft).Join(20000));
					Stream link = remote.Peer.BaseStream;
					remote.Peer.ReadTimeout = 2000;
					Write(link, new FTGMasterTimeRequestCommand((short)7).ToBytes());
					byte[] answer = ReadPacket(link);
					Assert.Equal((byte)ApplicationCommandType.GatewayTimeResponse, answer[1]);
					Assert.True(Math.Abs((new FTGMasterTimeResponseCommand(answer).MasterTime - DateTime.UtcNow).TotalSeconds) < 5);

					Write(link, Pressure(value));
					AssertRegisterBecomes(scada, value);
				}
				finally
				{
					ft.Stop();
				}
			}
		}

		[Fact]
		public void DialogsOpenAndTheWellDialogReturnsItsName()
		{
			foreach (Form dialog in new Form[] { new frmDiagnostics(), new frmMODBUSRegisters(), new frmAnalogChannels() })
			{
				dialog.Show();
				dialog.Close();
			}
			frmChangeWellIndex well = new frmChangeWellIndex();
			well.Show();
			Get<TextBox>(well, "txtWellName").Text = "WELL-7";
			Get<Button>(well, "btnChange").PerformClick();
			Assert.Equal(DialogResult.OK, well.DialogResult);
			Assert.Equal("WELL-7", well.WellName);
			Get<Button>(well, "btnCancel").PerformClick();
			Assert.Equal(DialogResult.Cancel, well.DialogResult);
			well.Close();
		}
	}
}
