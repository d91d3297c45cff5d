using System;
using System.Text;

namespace Velbero.FT.Manager
{
    public class CompleteFirmwareUpgradeCommand : Command
    {
        public CompleteFirmwareUpgradeCommand()
            : base(SocketCommand.FirmwareUpgrade)
        {
            Buffer = new byte[1];
        }

        public override byte[] ToBytes()
        {
            try
            {
                byte[] buffer = new byte[6];
                mLength = buffer.Length + 2;   // +2 for CRC16;

                byte[] lbytes = BitConverter.GetBytes(mLength);
                buffer[0] = Convert.ToByte((int)mCommand);
                Array.Copy(lbytes, 0, buffer, 1, 4);

                buffer[5] = Convert.ToByte((int)FirmwareUpgradeHeaders.CompleteUpgrade);

                buffer = this.AddCRC16(buffer);
                return buffer;
            }
            catch
            {
                return null;
            }
        }
    }
}
