using System;
using System.Collections;
using System.IO;
using System.Threading;
using Charon.Communications;
using Velbero.FT;
using Velbero.FT.CPU.LED;

namespace Velbero.MODBUS.Master
{
	/// <summary>
	/// Polls external MODBUS RTU slave devices over serial and raises each answer as a type-204
	/// reading: [0]=0xCC, [1..2] transmitter id (big-endian), [3] function, [4] byte count N,
	/// [5..4+N] the register bytes as received, then the CRC-16 low and high byte over bytes 0..4+N.
	/// The poll list (MODBUSMaster.map) has one "slave,function,startRegister,count,transmitterId"
	/// line per device read, e.g. "1,3,0,4,9001": function 3 (holding) or 4 (input), the start
	/// register as sent on the wire (0 = 40001/30001).
	/// </summary>
	public class MODBUSMaster
	{
		#region Constants

		private const short MODBUSLED = 4;
		private const int ResponseTimeout = 1000;
		#endregion

		#region Member Variables

		private SerialConnection	mSerCnn;
		private ArrayList			mPolls;
		private Thread				mPollThread;
		private ManualResetEvent	mStop;
		private int					mPollRate;
		private string				mActiveWell;

		public int					BaudRate;
		public int					COMPort;
		public int					DataBits;
		public MODBUS.Serial.Parity	Parity;
		public MODBUS.Serial.StopBits	StopBits;
		public string				MODBUSTransmitterMapFilePath;
		#endregion

		#region Constructor/Destructor

		public MODBUSMaster()
		{
			mSerCnn = new SerialConnection();
			mSerCnn.LicenseKey = "YOUR-LICENSE-KEY";
			mSerCnn.FlowControl = FlowControl.None;
		}

		public void Dispose()
		{
			Stop();
		}
		#endregion

		#region Public Member Functions

		/// <summary>
		/// Loads the poll list, opens "COM"+COMPort and polls every pollRate seconds. Returns 0 when
		/// polling has started, 1 for a protocol other than serial RTU, an empty or missing poll
		/// list or a port that does not open.
		/// </summary>
		public int Start(Protocol protocol, int pollRate, string mapFile)
		{
			try
			{
				Stop();

				mPolls = LoadPolls(mapFile);

				if(protocol != Protocol.MODBUS || mPolls.Count == 0)
				{
					return 1;
				}

				mSerCnn.Open("COM" + COMPort, BaudRate,
					(Charon.Communications.Parity)Enum.Parse(typeof(Charon.Communications.Parity), Parity.ToString()), DataBits,
					StopBits == MODBUS.Serial.StopBits.Two ? Charon.Communications.StopBits.Two : Charon.Communications.StopBits.One);

				if(mSerCnn.IsOpen == false)
				{
					return 1;
				}

				mPollRate = Math.Max(pollRate, 1) * 1000;
				mStop = new ManualResetEvent(false);
				mPollThread = new Thread(new ThreadStart(PollLoop));
				mPollThread.IsBackground = true;
				mPollThread.Start();

				return 0;
			}
			catch
			{
				return 1;
			}
		}

		public void Stop()
		{
			if(mStop != null)
			{
				mStop.Set();
				mPollThread.Join();
				mStop = null;
			}

			mSerCnn.Close();
		}

		/// <summary>
		/// Keeps the name of the well the master made active.
		/// </summary>
		public void ChangeActiveWell(string wellName)
		{
			mActiveWell = wellName;
		}
		#endregion

		#region Internal Members

		private void PollLoop()
		{
			do
			{
				foreach(int[] poll in mPolls)
				{
					Poll(poll[0], poll[1], poll[2], poll[3], poll[4]);
				}
			}
			while(mStop.WaitOne(mPollRate) == false);
		}

		/// <summary>
		/// One request and its answer. A device that does not answer, or answers with an exception
		/// or a bad CRC, gives no reading.
		/// </summary>
		private void Poll(int slave, int function, int startReg, int count, int transmitterId)
		{
			try
			{
				byte[] request = MODBUSFunctionRequest.AppendCRC(new byte[] { (byte)slave, (byte)function, (byte)(startReg >> 8), (byte)startReg, (byte)(count >> 8), (byte)count });

				SetLED(true);
				mSerCnn.Flush(true);
				mSerCnn.Write(request, 0, request.Length);
				OnRequestSent(new MODBUSRequestEventArgs(new MODBUSFunctionRequest(request)));

				byte[] response = new byte[5 + 2 * count];
				int read = 0;
				DateTime until = DateTime.Now.AddMilliseconds(ResponseTimeout);

				while(read < response.Length && DateTime.Now < until)
				{
					read += mSerCnn.Read(ref response, read, response.Length - read);
				}

				SetLED(false);

				if(read < response.Length || response[0] != slave || response[1] != function || response[2] != 2 * count || MODBUSFunctionRequest.HasValidCRC(response) == false)
				{
					mSerCnn.ReadToEnd();
					return;
				}

				byte[] reading = new byte[response.Length];
				reading[0] = 0xCC;
				reading[1] = (byte)(transmitterId >> 8);
				reading[2] = (byte)transmitterId;
				Array.Copy(response, 1, reading, 3, response.Length - 3);

				OnMODBUSDataReceived(new MODBUSTransmitterDataAvailableEventArgs(MODBUSFunctionRequest.AppendCRC(reading)));
			}
			catch
			{
				SetLED(false);
			}
		}

		/// <summary>
		/// Reads the poll list; lines that do not parse are skipped.
		/// </summary>
		private ArrayList LoadPolls(string mapFile)
		{
			ArrayList polls = new ArrayList();

			if(File.Exists(mapFile) == false)
			{
				return polls;
			}

			foreach(string line in File.ReadAllLines(mapFile))
			{
				try
				{
					string[] fields = line.Split(',');
					int[] poll = new int[5];

					for(int i = 0; i < 5; i++)
					{
						poll[i] = int.Parse(fields[i].Trim());
					}

					polls.Add(poll);
				}
				catch
				{}
			}

			return polls;
		}

		private void SetLED(bool on)
		{
			LEDController.ChangeLEDStatus(MODBUSLED, on);
			OnLEDChanged(new LEDChangedEventArgs(MODBUSLED, on));
		}
		#endregion

		#region Events

		public event MODBUSTransmitterDataAvailableEventHandler MODBUSDataReceived;
		public event MODBUSRequestEventHandler RequestSent;
		public event LEDChangedEventHandler LEDChanged;
		public event TransmitterDataEventHandler ThirdPartyTransmitterReceived;
		public event TransmitterDataEventHandler CommStatusTransmitterSent;

		protected virtual void OnMODBUSDataReceived(MODBUSTransmitterDataAvailableEventArgs e)
		{
			if(MODBUSDataReceived != null)
			{
				MODBUSDataReceived(this, e);
			}
		}

		protected virtual void OnRequestSent(MODBUSRequestEventArgs e)
		{
			if(RequestSent != null)
			{
				RequestSent(this, e);
			}
		}

		protected virtual void OnLEDChanged(LEDChangedEventArgs e)
		{
			if(LEDChanged != null)
			{
				LEDChanged(this, e);
			}
		}
		#endregion
	}
}
