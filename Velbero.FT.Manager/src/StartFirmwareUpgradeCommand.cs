using System;
using System.Text;

namespace Velbero.FT.Manager
{
    public class StartFirmwareUpgradeCommand : Command
    {
        private int mTotalFiles = 0;
        public StartFirmwareUpgradeCommand(int pTotalFiles)
            : base(SocketCommand.FirmwareUpgrade)
        {
            Buffer = new byte[1];
            this.mTotalFiles = pTotalFiles;
        }

        public override byte[] ToBytes()
        {
            try
            {
                byte[] buffer = new byte[8];
                mLength = buffer.Length + 2;   // +2 for CRC16;

                byte[] lbytes = BitConverter.GetBytes(mLength);
                byte[] filesCount = BitConverter.GetBytes((short)mTotalFiles);

                buffer[0] = Convert.ToByte((int)mCommand);
                Array.Copy(lbytes, 0, buffer, 1, 4);

                buffer[5] = Convert.ToByte((int)FirmwareUpgradeHeaders.StartUpgrade);
                buffer[6] = filesCount[0];
                buffer[7] = filesCount[1];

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
