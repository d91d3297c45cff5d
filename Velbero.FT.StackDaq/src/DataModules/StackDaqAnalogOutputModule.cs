/*
 * Sends analog-output commands to one board over a serial link. Each setter scales volts to
 * hundredths and maps the channel to a node letter. It then writes header, command letter, node
 * and value as one line through WriteCommand, and refuses to send when the channel or board
 * address is unknown.
 */
using System;
using Charon.Communications;

namespace Velbero.FT.StackDaq.DataModules
{
	public class StackDaqAnalogOutputModule:StackDaqDataModule
	{
		public StackDaqAnalogOutputModule(string id)
            : base(StackDaqModuleType.AnalogOutput, id)
		{
        }

        public bool SetVoltage(ref SerialConnection cnn, Int16 channel, Single volts)
        {
            try
            {
                // For example, 2.5 volts becomes "250". A value outside the Int16 range throws,
                // and the catch returns false.
                string value = Convert.ToInt16(volts * 100).ToString();
                string node = this.GetNodeID(channel);

                if((node == "Z") || (this.mPacketHeader == "Z"))
                    return false;

                // With header "K" and channel 3, the line sent is "KVC250".
                string send = this.mPacketHeader + "V" + this.GetNodeID(channel) + value;
                return this.WriteCommand(ref cnn, send);
            }
            catch
            {
                return false;
            }
        }

        public bool SetDefaultVoltage(ref SerialConnection cnn, Int16 channel, Single volts)
        {
            try
            {
                string value = Convert.ToInt16(volts * 100).ToString();
                string node = this.GetNodeID(channel);

                if((node == "Z") || (this.mPacketHeader == "Z"))
                    return false;

                // This differs from SetVoltage only in the command letter D.
                string send = this.mPacketHeader + "D" + this.GetNodeID(channel) + value;
                return this.WriteCommand(ref cnn, send);
            }
            catch
            {
                return false;
            }
        }
    }
}
