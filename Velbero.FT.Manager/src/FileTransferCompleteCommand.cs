using System;
using System.Collections.Generic;
using System.Text;

namespace Velbero.FT.Manager
{
    public class FileTransferCompleteCommand : Command
    {
        private String mFilePath;
        public String FilePath
        {
            get { return mFilePath; }
            set { mFilePath = value; }
        }

        public FileTransferCompleteCommand()
            : base(SocketCommand.FileTransferComplete)
        {
            Buffer = new byte[1];
        }

        public FileTransferCompleteCommand(String pFilePath)
            : base(SocketCommand.FileTransferComplete)
        {
            this.mFilePath = pFilePath;
        }

        public override byte[] ToBytes()
        {
            try
            {
                byte[] bFilePath = System.Text.Encoding.ASCII.GetBytes(this.mFilePath);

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

        public byte[] ProcessBytes(byte[] pBytes)
        {
            try
            {
                byte[] mlen = new byte[4];
                Array.Copy(pBytes, 1, mlen, 0, 4);
                Int32 length = BitConverter.ToInt32(mlen, 0);
                Int32 count = length - 5;
                byte[] filepathbytes = new byte[count];
                Array.Copy(pBytes, 5, filepathbytes, 0, count);
                this.mFilePath = System.Text.Encoding.ASCII.GetString(filepathbytes, 0, filepathbytes.Length);
            }
            catch (Exception)
            {
            }

            return null;
        }
    }
}
