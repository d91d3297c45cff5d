using System;
using System.Collections.Generic;
using System.Text;

namespace Velbero.FT.Manager
{
    public class DirectoryFileListRequestCommand : Command
    {
        private String mDirectoryName;
        public String DirectoryName
        {
            get { return mDirectoryName; }
            set { mDirectoryName = value; }
        }

        public DirectoryFileListRequestCommand()
            : base(SocketCommand.DirectoryFileListRequest)
        {
            Buffer = new byte[1];
        }

        public DirectoryFileListRequestCommand(String pDirectoryName)
            : base(SocketCommand.DirectoryFileListRequest)
        {
            this.mDirectoryName = pDirectoryName;
        }

        public override byte[] ToBytes()
        {
            try
            {
                byte[] bFilePath = System.Text.Encoding.ASCII.GetBytes(this.mDirectoryName);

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
                this.mDirectoryName = System.Text.Encoding.ASCII.GetString(filepathbytes, 0, filepathbytes.Length);

                return true;
            }
            catch (Exception)
            {

            }
            return false;
        }
    }
}
