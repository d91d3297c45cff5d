using System;
using System.Text;

namespace Velbero.FT.Manager
{
    public class NewDirectoryResponseCommand : Command
    {
        private bool mIsSuccess;
        public bool IsSuccess
        {
            get { return mIsSuccess; }
            set { mIsSuccess = value; }
        }


        public NewDirectoryResponseCommand()
            : base(SocketCommand.CreateNewDirectoryResponse)
        {
            this.IsSuccess = false;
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

                buffer[5] = Convert.ToByte(this.IsSuccess);                

                buffer = this.AddCRC16(buffer);

                return buffer;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public bool ProcessBytes(byte[] pBytes)
        {
            try
            {
                byte[] mlen = new byte[4];
                Array.Copy(pBytes, 1, mlen, 0, 4);
                Int32 length = BitConverter.ToInt32(mlen, 0);
                mIsSuccess = Convert.ToBoolean(pBytes[5]);
                return true;
            }
            catch (Exception)
            {

            }
            return false;
        }
    }
}
