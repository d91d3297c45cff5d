using System;
using System.Collections;
using System.IO.Ports;
using System.Threading;

namespace Velbero.FT.Modem
{
	/// <summary>
	/// A serial line to a radio or modem: port "COM" + COMPort at BaudRate, 8N1. Connect opens the
	/// port and starts a receive thread that cuts what it reads into packets and hands each to
	/// OnPacketReceived between BeginReceive and EndReceive, all on that thread. When the port
	/// fails, the thread reports the loss (OnLinkLost), opens the port again once a second and
	/// reports its return (OnLinkRestored). One link holds a port at a time.
	/// </summary>
	public abstract class SerialLink
	{
		#region Declarations

		public event BeginDataReceiveEventHandler BeginReceive;
		public event EndDataReceiveEventHandler EndReceive;

		public short COMPort;
		public int BaudRate = 9600;

		protected SerialPort mPort;
		private Thread mReceiveThread;
		private volatile bool mRunning;
		private volatile bool mIsConnected;
		private object mWriteLock = new object();

		private static Hashtable mOpenPorts = new Hashtable();

		#endregion

		public bool IsConnected
		{
			get
			{
				return mIsConnected;
			}
		}

		/// <summary>
		/// Opens the port afresh and starts the receive thread. Returns false, and never throws,
		/// when the port cannot be opened.
		/// </summary>
		public virtual bool Connect()
		{
			try
			{
				Disconnect();

				if (!Open())
				{
					return false;
				}

				mIsConnected = true;
				mRunning = true;
				mReceiveThread = new Thread(new ThreadStart(Receive));
				mReceiveThread.IsBackground = true;
				mReceiveThread.Start();

				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Stops the receive thread and closes the port, raising nothing.
		/// </summary>
		public virtual void Disconnect()
		{
			mRunning = false;

			if (mReceiveThread != null && mReceiveThread != Thread.CurrentThread)
			{
				mReceiveThread.Join(5000);
			}

			mReceiveThread = null;
			Close();
			mIsConnected = false;
		}

		public virtual void Dispose()
		{
			Disconnect();
		}

		/// <summary>
		/// Writes one packet whole. A failed write counts as a loss of the link.
		/// </summary>
		protected bool Write(byte[] data)
		{
			lock (mWriteLock)
			{
				try
				{
					SerialPort port = mPort;

					if (port == null)
					{
						return false;
					}

					port.Write(data, 0, data.Length);
					return true;
				}
				catch (Exception)
				{
				}
			}

			LinkLost();
			return false;
		}

		protected abstract void OnPacketReceived(byte[] packet);

		protected virtual void OnLinkLost()
		{
		}

		protected virtual void OnLinkRestored()
		{
		}

		private void Receive()
		{
			byte[] buffer = new byte[256];
			PacketStream stream = new PacketStream(false);

			while (mRunning)
			{
				SerialPort port = mPort;
				int count = 0;

				if (port == null)
				{
					Thread.Sleep(1000);

					if (mRunning && Open())
					{
						stream = new PacketStream(false);
						mIsConnected = true;
						OnLinkRestored();
					}
					continue;
				}

				try
				{
					count = port.Read(buffer, 0, buffer.Length);
				}
				catch (TimeoutException)
				{
					continue;
				}
				catch (Exception)
				{
				}

				if (count <= 0)
				{
					if (mRunning)
					{
						LinkLost();
					}
					continue;
				}

				foreach (byte[] packet in stream.Add(buffer, count))
				{
					OnBeginReceive(EventArgs.Empty);

					try
					{
						OnPacketReceived(packet);
					}
					catch (Exception)
					{
					}

					OnEndReceive(EventArgs.Empty);
				}
			}
		}

		private bool Open()
		{
			string name = "COM" + COMPort.ToString();

			lock (mOpenPorts)
			{
				try
				{
					if (mOpenPorts.Contains(name))
					{
						throw new InvalidOperationException(name + " is in use by another link");
					}

					SerialPort port = new SerialPort(name, BaudRate, Parity.None, 8, StopBits.One);
					port.ReadTimeout = 500;
					port.Open();

					mPort = port;
					mOpenPorts[name] = this;
					return true;
				}
				catch (Exception)
				{
					return false;
				}
			}
		}

		private void Close()
		{
			lock (mOpenPorts)
			{
				if (mPort != null)
				{
					mOpenPorts.Remove(mPort.PortName);

					try
					{
						mPort.Close();
					}
					catch
					{
					}

					mPort = null;
				}
			}
		}

		/// <summary>
		/// Closes the port and reports the loss once, whichever thread saw it first.
		/// </summary>
		private void LinkLost()
		{
			lock (mOpenPorts)
			{
				if (!mIsConnected)
				{
					return;
				}

				mIsConnected = false;
				Close();
			}

			OnLinkLost();
		}

		protected virtual void OnBeginReceive(EventArgs e)
		{
			if (BeginReceive != null)
				BeginReceive(this, e);
		}

		protected virtual void OnEndReceive(EventArgs e)
		{
			if (EndReceive != null)
				EndReceive(this, e);
		}
	}
}
