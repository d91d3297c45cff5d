/*
 * Carries the board address, transmitter address, output channel and voltage of one analog output
 * write to event handlers.
 */
using System;

namespace Velbero.FT.Analog.Output
{
	/// <summary>
	/// Summary description for AnalogOutputChannelValueChangeEventArgs.
	/// </summary>
	public class AnalogOutputChannelValueChangeEventArgs: EventArgs
	{
		public AnalogOutputChannelValueChangeEventArgs(string board, int address, short channel, float volts)
		{
			BoardAddress = board;
			MTAddress = address;
			IOChannel = channel;
			Voltage = volts;
		}

		public string BoardAddress;
		public int  MTAddress;
		public short IOChannel;
		public float Voltage;
	}
}
