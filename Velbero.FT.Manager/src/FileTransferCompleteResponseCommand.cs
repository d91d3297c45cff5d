using System;
using System.Collections.Generic;
using System.Text;

namespace Velbero.FT.Manager
{
    public class FileTransferCompleteResponseCommand : Command
    {
        private String mFilePath;
        private bool mIsSuccess;

        public bool IsSuccess
        {
            get { return mIsSuccess; }
            set { mIsSuccess = value; }
        }

        public String FilePath
        {
            get { return mFilePath; }
            set { mFilePath = value; }
        }

        public FileTransferCompleteResponseCommand()
            : base(SocketCommand.FileTransferCompleteResponse)
        {
            Buffer = new byte[1];
            mIsSuccess = false;
        }

        public FileTransferCompleteResponseCommand(String pFilePath)
            : base(SocketCommand.FileTransferCompleteResponse)
        {
            this.mFilePath = pFilePath;
            mIsSuccess = false;
        }

        public override byte[] ToBytes()
        {
            try
            {
                byte[] bFilePath = System.Text.Encoding.ASCII.GetBytes(this.mFilePath);

                byte[] buffer = new byte[6 + bFilePath.Length];
                mLength = buffer.Length + 2;   // +2 for CRC16;

                byte[] lbytes = BitConverter.GetBytes(mLength);
                buffer[0] = Convert.ToByte((int)mCommand);
                Array.Copy(lbytes, 0, buffer, 1, 4);

                byte[] bIsSuccess = BitConverter.GetBytes(mIsSuccess);
                buffer[5] = bIsSuccess[0];

                bFilePath.CopyTo(buffer, 6);

                buffer = this.AddCRC16(buffer);

                return buffer;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
