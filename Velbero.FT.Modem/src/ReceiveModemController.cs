using System;
using Velbero.FT.Application.Commands;
using Velbero.FT.Application.Commands.Gateway;

namespace Velbero.FT.Modem
{
	/// <summary>
	/// The long-distance modem on which remote field transceivers report to this one as their
	/// master. Their FTG commands are passed on as ApplicationCommandDataReceived and their
	/// readings as TransmitterDataReceived (type = header byte), on the receive thread. A remote's
	/// serial number, its first packet, is confirmed at once with an FTG ConnectionConfirmation.
	/// Nothing on the wire marks a reading as buffered, so BufferedTransmitterDataReceived is not
	/// raised: downtime readings arrive as plain readings.
	/// </summary>
	public class ReceiveModemController : SerialLink
	{
		#region Declarations

		public event ApplicationCommandDataEventHandler ApplicationCommandDataReceived;
		public event TransmitterDataEventHandler TransmitterDataReceived;
		public event TransmitterDataEventHandler BufferedTransmitterDataReceived;
		public event ConnectionConfirmationSentEventHandler ConnectionConfirmationSent;
		public event BeginDataTransmitEventHandler BeginTransmit;
		public event EndDataTransmitEventHandler EndTransmit;

		protected Model mModel;

		#endregion

		public ReceiveModemController(Model model)
		{
			mModel = model;
		}

		/// <summary>
		/// Writes an answer to a remote at once.
		/// </summary>
		public void TransmitDataImmediately(byte[] data)
		{
			OnBeginTransmit(EventArgs.Empty);
			Write(data);
			OnEndTransmit(EventArgs.Empty);
		}

		protected override void OnPacketReceived(byte[] packet)
		{
			if (packet[0] != 0xED)
			{
				OnTransmitterDataReceived(new TransmitterDataEventArgs(packet[0], packet));
				return;
			}

			FTGCommand command = new FTGCommand(packet);

			if (command.IsValid && command.CommandType == ApplicationCommandType.FieldTransceiverNameSend)
			{
				TransmitDataImmediately(new FTGConnectionConfirmationCommand(command.SerialNumber).ToBytes());
				OnConnectionConfirmationSent(EventArgs.Empty);
			}

			OnApplicationCommandDataReceived(new TransmitterDataEventArgs((short)237, packet));
		}

		#region Raise Events

		protected virtual void OnApplicationCommandDataReceived(TransmitterDataEventArgs e)
		{
			if (ApplicationCommandDataReceived != null)
				ApplicationCommandDataReceived(this, e);
		}

		protected virtual void OnTransmitterDataReceived(TransmitterDataEventArgs e)
		{
			if (TransmitterDataReceived != null)
				TransmitterDataReceived(this, e);
		}

		protected virtual void OnConnectionConfirmationSent(EventArgs e)
		{
			if (ConnectionConfirmationSent != null)
				ConnectionConfirmationSent(this, e);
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

		#endregion
	}
}
