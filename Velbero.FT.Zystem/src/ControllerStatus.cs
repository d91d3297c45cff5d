/*
 * Declares the delegate signatures and event-argument classes that a controller uses to report
 * connection confirmation, disconnection, received bytes, transmitter data, LED changes and status
 * changes. Each argument class only holds data: its constructor fills its public fields once,
 * handlers read them, and no value is checked.
 */
using System;
using Velbero.FT;

namespace Velbero.FT
{
	/// <summary>
	/// Summary description for ControllerStatus.
	/// </summary>

	#region ConnectionConfirmationEventHandler

	public delegate void ConnectionConfirmationEventHandler(object sender, ConnectionConfirmationEventArgs e);


	public class ConnectionConfirmationEventArgs : EventArgs
	{
		public DateTime ConfirmationTime;			// The time at which the connection was confirmed

		/// <summary>
		/// The time comes from whoever raises the event; nothing here reads the clock.
		/// </summary>
		public ConnectionConfirmationEventArgs(DateTime time)
		{
			this.ConfirmationTime = time;
		}

	}
	#endregion

	#region StatusChangeEventHandler

	public delegate void StatusChangeEventHandler(object sender, StatusChangeEventArgs e);

	#endregion

	#region DataReceivedEventHandler

	public delegate void DataReceivedEventHandler(object sender, DataReceivedEventArgs e);


	public class DataReceivedEventArgs : EventArgs
	{
		/// <summary>
		/// Holds a reference to the caller's array, not a copy. A handler therefore sees, and can
		/// change, the same buffer the raiser holds, and a null array is stored as given.
		/// </summary>
		public byte[] Data;					

		public DataReceivedEventArgs(byte[] bytes)
		{
			this.Data = bytes;
		}
	}
	#endregion

	#region ConnectedEventHandler

	/// <summary>
	/// Connection events carry no data, so they use the plain EventArgs type.
	/// </summary>
	public delegate void ConnectedEventHandler(object sender, EventArgs e);

	#endregion

	#region DisconnectedEventHandler

	public delegate void DisconnectedEventHandler(object sender, DisconnectedEventArgs e);


	public class DisconnectedEventArgs : EventArgs
	{
		public DateTime DisconnectionTime;			// The time at which the connection was lost

		public DisconnectedEventArgs(DateTime time)
		{
			this.DisconnectionTime = time;
		}
	}

	#endregion

	#region ApplicationCommandDataEventHandler

	/// <summary>
	/// This delegate and TransmitterDataEventHandler both take TransmitterDataEventArgs, so one
	/// argument class serves two events.
	/// </summary>
	public delegate void ApplicationCommandDataEventHandler(object sender, TransmitterDataEventArgs e);

	public delegate void TransmitterDataEventHandler(object sender, TransmitterDataEventArgs e);

	public class TransmitterDataEventArgs : EventArgs
	{
		public short TransmitterType;												// The type of application-command
		public byte[] TransmitterData;												// The body of the transmitter

		/// <summary>
		/// Stores the type code and the body as given, and the body array is shared by reference.
		/// </summary>
		public TransmitterDataEventArgs(short trans, byte[] data)
		{
			this.TransmitterType = trans;
			this.TransmitterData = data;
		}


	}
	#endregion

	#region LEDChangedEventHandler

	public delegate void LEDChangedEventHandler(object sender, LEDChangedEventArgs e);

	public class LEDChangedEventArgs: EventArgs
	{
		/// <summary>
		/// Pin number and new state of the LED that changed, as supplied by the raiser.
		/// </summary>
		public short Pin;
		public bool IsOn;

		public LEDChangedEventArgs(short pin, bool on)
		{
			Pin = pin;
			IsOn =on;
		}
	}
	#endregion

	#region StatusChangeEvent


	/// <summary>
	/// Members take implicit values from zero in declaration order. Inserting or reordering members
	/// changes the number of every later member wherever those values are stored or compared as
	/// numbers.
	/// </summary>
	public enum FieldTransceiverStatus
	{
		AnalogChannelSet,
		AssessingSignalStrength,
		AttemptingToConnect,
		AwaitingData,
		BeforeSystemTimeUpdate,
		ConnectionConfirmationSent,
		ConnectionConfirmed,
		ConnectionLost,
		CheckingBatteryVoltages,
		CheckingForBufferedData,
		DisablingDiagnosticController,
		DowntimeDataTransmitted,
		EnteringPowerSaveMode,
		EthernetConnectionConfirmed,
		EthernetDisconnected,
		AnalogOutputDeviceEnabled,
		ResumeFromPowerSaveMode,
		SendingData,
		SendingDeviceName,
		SendingDowntimeData,
		SendingEventLog,
		Startup,
		StartingDiagnosticController,
		StartingLDReceiveModem,
		StartingModbusMaster,
		StartedModbusMaster,
		StartingModbusSlave,
		StartedModbusSlave,
		StartingUniversalModem,
		StoppingDiagnosticController,
		SuccessfullyConnected,
		SuccessfullySentData,
		SuccessfullySentDeviceName,
		SynchronizingTime,
		SystemTimeRequested,
		SystemTimeUpdated,
		TransmissionModemConnectionConfirmed,
		TransmissionModemDisconnected,
		TryingToConnectToVelberoGateway,
		MasterTimeRequestReceived,
	}


	public class StatusChangeEventArgs : EventArgs
	{
		public FieldTransceiverStatus Status;		// The new state of the controller
		public DateTime Time;
		/// <summary>
		/// Stays zero when the two-argument constructor is used; only the three-argument
		/// constructor sets it.
		/// </summary>
		public short TransmissionCount;
	
		public StatusChangeEventArgs(FieldTransceiverStatus status, DateTime time)
		{
			this.Status = status;
			this.Time = time;
		}

		/// <summary>
		/// This constructur is used for the SendingData Status
		/// </summary>
		/// <param name="status"></param>
		/// <param name="time"></param>
		/// <param name="count"></param>
		public StatusChangeEventArgs(FieldTransceiverStatus status, DateTime time,short count)
		{
			this.Status = status;
			this.Time = time;
			this.TransmissionCount = count;
		}

	}

	#endregion

}
