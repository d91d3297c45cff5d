using System;
using System.Text;

namespace Velbero.FT.Manager
{
    public class FirmwareCommand : Command
    {
        private FirmwareUpgradeHeaders mSubCommand;
        public FirmwareUpgradeHeaders SubCommand
        {
            get { return mSubCommand; }
            set { mSubCommand = value; }
        }

        public FirmwareCommand(FirmwareUpgradeHeaders pSubCommand)
            : base(SocketCommand.FirmwareUpgrade)
        {
            Buffer = new byte[1];
            this.mSubCommand = pSubCommand;
        }

        public FirmwareCommand()
            : base(SocketCommand.FirmwareUpgrade)
        {
            Buffer = new byte[1];
            this.mSubCommand = FirmwareUpgradeHeaders.Unknown;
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

                buffer[5] = Convert.ToByte((int)SubCommand);

                buffer = this.AddCRC16(buffer);
                return buffer;
            }
            catch
            {
                return null;                
            }
        }

        public bool ProcessBytes(byte[] pBytes)
        {
            try{
                byte[] mlen = new byte[4];
                Array.Copy(pBytes, 1, mlen, 0, 4);
                Int32 length = BitConverter.ToInt32(mlen, 0);
                mSubCommand = (FirmwareUpgradeHeaders)pBytes[5];
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

    }
}
