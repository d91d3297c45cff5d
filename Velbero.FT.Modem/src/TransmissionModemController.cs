using System;
using System.Collections;
using System.Threading;
using Velbero.FT.Application.Commands.Gateway;

namespace Velbero.FT.Modem
{
	/// <summary>
	/// The long-distance modem (a transparent radio or cellular link on a serial port) through
	/// which this FT reports to its master. It sends the FT's serial number and time request as
	/// FTG commands, sends readings every TransmitInterval ms (at once when 0) and passes each FTG
	/// command of the master on as ApplicationCommandDataReceived, on its receive thread. A loss
	/// of the port raises Disconnected once; its return, or the next Connect, raises Reconnected.
	/// </summary>
	public class TransmissionModemController : SerialLink
	{
		#region Declarations

		public event ApplicationCommandDataEventHandler ApplicationCommandDataReceived;
		public event ReadyToTransmitEventHandler ReadyToTransmitTimerElapsed;
		public event SignalStrengthEventHandler SignalStrengthReceived;
		public event BeginDataTransmitEventHandler BeginTransmit;
		public event EndDataTransmitEventHandler EndTransmit;
		public event DisconnectedEventHandler Disconnected;
		public event ConnectedEventHandler Connected;
		public event ConnectedEventHandler Reconnected;
		public event ResetModemEventHandler ResetModem;

		/// <summary>
		/// Milliseconds between two sends of the queued readings; 0 sends each at once.
		/// </summary>
		public int TransmitInterval;

		protected Model mModel;
		private Queue mQueue = new Queue();
		private object mTransmitLock = new object();
		private Timer mTransmitTimer;
		private bool mHasBeenDisconnected;

		#endregion

		public TransmissionModemController(Model model)
		{
			mModel = model;
		}

		public override bool Connect()
		{
			if (!base.Connect())
			{
				return false;
			}

			if (mTransmitTimer != null)
			{
				mTransmitTimer.Dispose();
				mTransmitTimer = null;
			}

			if (TransmitInterval > 0)
			{
				mTransmitTimer = new Timer(new TimerCallback(TransmitTimerElapsed), null, TransmitInterval, TransmitInterval);
			}

			OnConnected(EventArgs.Empty);

			if (mHasBeenDisconnected)
			{
				OnLinkRestored();
			}

			return true;
		}

		public bool SendFTSerialNumber(short serialNo)
		{
			return Send(new FTGDeviceSerialNoSendCommand(serialNo).ToBytes());
		}

		public bool RequestMasterTime(short serialNo)
		{
			return Send(new FTGMasterTimeRequestCommand(serialNo).ToBytes());
		}

		/// <summary>
		/// Sends the packet at once, or queues it for the next tick of the transmit interval.
		/// Nothing is kept while the link is down: the FT logs its readings and sends them again.
		/// </summary>
		public void TransmitData(byte[] data)
		{
			if (data == null || !IsConnected)
			{
				return;
			}

			if (mTransmitTimer == null)
			{
				Send(data);
			}
			else
			{
				lock (mQueue)
				{
					mQueue.Enqueue(data);
				}
			}
		}

		/// <summary>
		/// The modems used here are transparent: none reports its signal strength over the data
		/// line, so no SignalStrengthReceived follows.
		/// </summary>
		public void DetermineSignalStrength()
		{
		}

		protected bool Send(byte[] data)
		{
			OnBeginTransmit(EventArgs.Empty);
			bool sent = Write(data);
			OnEndTransmit(EventArgs.Empty);

			return sent;
		}

		private void TransmitTimerElapsed(object state)
		{
			if (!Monitor.TryEnter(mTransmitLock))
			{
				return;
			}

			try
			{
				OnReadyToTransmitTimerElapsed(EventArgs.Empty);

				while (true)
				{
					byte[] data;

					lock (mQueue)
					{
						if (mQueue.Count == 0)
						{
							break;
						}
						data = (byte[])mQueue.Dequeue();
					}

					Send(data);
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				Monitor.Exit(mTransmitLock);
			}
		}

		/// <summary>
		/// Only the master's FTG commands matter on this link; anything else is dropped.
		/// </summary>
		protected override void OnPacketReceived(byte[] packet)
		{
			if (packet[0] == 0xED)
			{
				OnApplicationCommandDataReceived(new TransmitterDataEventArgs((short)237, packet));
			}
		}

		protected override void OnLinkLost()
		{
			mHasBeenDisconnected = true;
			OnDisconnected(new DisconnectedEventArgs(DateTime.UtcNow));
		}

		protected override void OnLinkRestored()
		{
			mHasBeenDisconnected = false;
			OnReconnected(EventArgs.Empty);
		}

		#region Raise Events

		protected virtual void OnApplicationCommandDataReceived(TransmitterDataEventArgs e)
		{
			if (ApplicationCommandDataReceived != null)
				ApplicationCommandDataReceived(this, e);
		}

		protected virtual void OnReadyToTransmitTimerElapsed(EventArgs e)
		{
			if (ReadyToTransmitTimerElapsed != null)
				ReadyToTransmitTimerElapsed(this, e);
		}

		protected virtual void OnBeginTransmit(EventArgs e)
		{
			if (BeginTransmit != null)
				BeginTransmit(this, e);
		}

		protected virtual void OnEndTransmit(EventArgs e)
		{
			if (EndTransmit != null)
				EndTransmit(this, e);
		}

		protected virtual void OnDisconnected(DisconnectedEventArgs e)
		{
			if (Disconnected != null)
				Disconnected(this, e);
		}

		protected virtual void OnConnected(EventArgs e)
		{
			if (Connected != null)
				Connected(this, e);
		}

		protected virtual void OnReconnected(EventArgs e)
		{
			if (Reconnected != null)
				Reconnected(this, e);
		}

		#endregion
	}
}
