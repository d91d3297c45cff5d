using System;
using System.Collections.Generic;
using System.Text;

namespace Velbero.FT.Manager
{
    public class NewDirectoryRequestCommand : Command
    {
        private String mDirectoryPath;
        public String DirectoryPath
        {
            get { return mDirectoryPath; }
            set { mDirectoryPath = value; }
        }


        public NewDirectoryRequestCommand()
            : base(SocketCommand.CreateNewDirectoryRequest)
        {
            Buffer = new byte[1];
        }

        public NewDirectoryRequestCommand(String pDirectoryPath)
            : base(SocketCommand.CreateNewDirectoryRequest)
        {
            this.mDirectoryPath = pDirectoryPath;
        }

        public override byte[] ToBytes()
        {
            try
            {
                byte[] bFilePath = System.Text.Encoding.ASCII.GetBytes(this.mDirectoryPath);

                byte[] buffer = new byte[5 + bFilePath.Length];
                mLength = buffer.Length + 2;   // +2 for CRC16;

                byte[] lbytes = BitConverter.GetBytes(mLength);
                buffer[0] = Convert.ToByte((int)mCommand);
                Array.Copy(lbytes, 0, buffer, 1, 4);

                bFilePath.CopyTo(buffer, 5);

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
                Int32 count = length - 5;
                byte[] filepathbytes = new byte[count];
                Array.Copy(pBytes, 5, filepathbytes, 0, count);
                this.mDirectoryPath = System.Text.Encoding.ASCII.GetString(filepathbytes, 0, filepathbytes.Length);

                return true;
            }
            catch (Exception)
            {

            }
            return false;
        }
    }
}
