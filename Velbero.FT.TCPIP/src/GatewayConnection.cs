using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Velbero.FT.Application.Commands.Gateway;
using Velbero.FT.Modem;

namespace Velbero.FT.TCPIP
{
	public delegate void ConnectingEventHandler(object sender, EventArgs e);

	public delegate void ConnectedEventHandler(object sender, EventArgs e);

	/// <summary>
	/// The Ethernet gateway: this FT's TCP connection to the Velbero server (its master). Packets
	/// travel raw in both directions, as on the modem. Once StartListening has run, a thread reads
	/// the server's packets: FTG commands are raised as ApplicationCommandData, anything else as
	/// TransmitterData (type = header byte). When the server closes the connection or it fails,
	/// that thread raises Disconnected once and ends. Disconnect and Stop raise nothing.
	/// </summary>
	public class GatewayConnection
	{
		#region Declarations

		public event ApplicationCommandDataEventHandler ApplicationCommandData;
		public event ConnectingEventHandler Connecting;
		public event ConnectedEventHandler Connected;
		public event DataReceivedEventHandler DataReceived;
		public event DisconnectedEventHandler Disconnected;
		public event TransmitterDataEventHandler TransmitterData;

		private const int ConnectTimeout = 10000;

		protected IPAddress mAddress;
		protected int mPort;
		protected TcpClient mClient;
		private object mLock = new object();

		#endregion

		public GatewayConnection(IPAddress address, int port)
		{
			mAddress = address;
			mPort = port;
		}

		public bool IsConnected
		{
			get
			{
				return mClient != null;
			}
		}

		/// <summary>
		/// Opens a new connection to the server, closing any former one. Returns false, and never
		/// throws, when the server cannot be reached within ten seconds.
		/// </summary>
		public bool Connect()
		{
			TcpClient client = null;

			try
			{
				Disconnect();
				OnConnecting(EventArgs.Empty);

				client = new TcpClient();
				IAsyncResult result = client.BeginConnect(mAddress, mPort, null, null);

				if (!result.AsyncWaitHandle.WaitOne(ConnectTimeout))
				{
					client.Close();
					return false;
				}

				client.EndConnect(result);
				mClient = client;
				OnConnected(EventArgs.Empty);

				return true;
			}
			catch (Exception)
			{
				if (client != null)
				{
					client.Close();
				}
				return false;
			}
		}

		public void Disconnect()
		{
			TcpClient client;

			lock (mLock)
			{
				client = mClient;
				mClient = null;
			}

			if (client != null)
			{
				client.Close();
			}
		}

		public void Stop()
		{
			Disconnect();
		}

		public bool SendFTSerialNumber(short serialNo)
		{
			return Send(new FTGDeviceSerialNoSendCommand(serialNo).ToBytes());
		}

		public bool RequestMasterTime(short serialNo)
		{
			return Send(new FTGMasterTimeRequestCommand(serialNo).ToBytes());
		}

		public void SendReading(byte[] reading)
		{
			Send(reading);
		}

		/// <summary>
		/// Starts the thread that reads the server's packets, those already received included.
		/// </summary>
		public void StartListening()
		{
			TcpClient client = mClient;

			if (client != null)
			{
				Thread listener = new Thread(new ParameterizedThreadStart(Listen));
				listener.IsBackground = true;
				listener.Start(client);
			}
		}

		/// <summary>
		/// Writes one packet whole. A failed write closes the socket, so that the listening thread
		/// reports the loss.
		/// </summary>
		private bool Send(byte[] data)
		{
			lock (mLock)
			{
				TcpClient client = mClient;

				if (client == null || data == null)
				{
					return false;
				}

				try
				{
					client.GetStream().Write(data, 0, data.Length);
					return true;
				}
				catch (Exception)
				{
					client.Close();
					return false;
				}
			}
		}

		private void Listen(object state)
		{
			TcpClient client = (TcpClient)state;
			byte[] buffer = new byte[1024];
			PacketStream stream = new PacketStream(true);
			bool lost;

			try
			{
				NetworkStream network = client.GetStream();
				int count;

				while ((count = network.Read(buffer, 0, buffer.Length)) > 0)
				{
					byte[] chunk = new byte[count];
					Array.Copy(buffer, 0, chunk, 0, count);
					OnDataReceived(new DataReceivedEventArgs(chunk));

					foreach (byte[] packet in stream.Add(buffer, count))
					{
						try
						{
							if (packet[0] == 0xED)
								OnApplicationCommandData(new TransmitterDataEventArgs((short)237, packet));
							else
								OnTransmitterData(new TransmitterDataEventArgs(packet[0], packet));
						}
						catch (Exception)
						{
						}
					}
				}
			}
			catch (Exception)
			{
			}

			lock (mLock)
			{
				lost = (client == mClient);

				if (lost)
				{
					mClient = null;
				}
			}

			client.Close();

			if (lost)
			{
				OnDisconnected(new DisconnectedEventArgs(DateTime.UtcNow));
			}
		}

		#region Raise Events

		protected virtual void OnApplicationCommandData(TransmitterDataEventArgs e)
		{
			if (ApplicationCommandData != null)
				ApplicationCommandData(this, e);
		}

		protected virtual void OnConnecting(EventArgs e)
		{
			if (Connecting != null)
				Connecting(this, e);
		}

		protected virtual void OnConnected(EventArgs e)
		{
			if (Connected != null)
				Connected(this, e);
		}

		protected virtual void OnDataReceived(DataReceivedEventArgs e)
		{
			if (DataReceived != null)
				DataReceived(this, e);
		}

		protected virtual void OnDisconnected(DisconnectedEventArgs e)
		{
			if (Disconnected != null)
				Disconnected(this, e);
		}

		protected virtual void OnTransmitterData(TransmitterDataEventArgs e)
		{
			if (TransmitterData != null)
				TransmitterData(this, e);
		}

		#endregion
	}
}
