using System;
using System.Collections.Generic;
using System.Text;

namespace Velbero.FT.Manager
{
    public class RenameFileRequestCommand : Command
    {
        private String mFilePath;
        private String mNewFilePath;

        public String NewFilePath
        {
            get { return mNewFilePath; }
            set { mNewFilePath = value; }
        }

        public String FilePath
        {
            get { return mFilePath; }
            set { mFilePath = value; }
        }

        public RenameFileRequestCommand()
            : base(SocketCommand.RenameFileRequest)
        {
            Buffer = new byte[1];
        }

        public RenameFileRequestCommand(String pFilePath, String pNewFilePath)
            : base(SocketCommand.RenameFileRequest)
        {
            this.mFilePath = pFilePath;
            this.mNewFilePath = pNewFilePath;
        }

        public override byte[] ToBytes()
        {
            try
            {
                byte[] bFilePath = System.Text.Encoding.ASCII.GetBytes(this.mFilePath);
                byte[] bNewFilePath = System.Text.Encoding.ASCII.GetBytes(this.mNewFilePath);

                byte[] buffer = new byte[5 + 2 + bFilePath.Length + 2 + bNewFilePath.Length];  // Second 2 is used to send length of NewFilePath
                mLength = buffer.Length + 2;   // +2 for CRC16;

                byte[] bFPathLen = BitConverter.GetBytes((short)bFilePath.Length);
                byte[] bFNewPathLen = BitConverter.GetBytes((short)bNewFilePath.Length);

                byte[] lbytes = BitConverter.GetBytes(mLength);
                buffer[0] = Convert.ToByte((int)mCommand);
                Array.Copy(lbytes, 0, buffer, 1, 4);

                bFPathLen.CopyTo(buffer, 5);

                bFilePath.CopyTo(buffer, 7);
                bFNewPathLen.CopyTo(buffer, 7 + bFilePath.Length);
                bNewFilePath.CopyTo(buffer, 7 + bFilePath.Length + 2);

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

                byte[] bFilePathLen = new byte[2];
                Array.Copy(pBytes, 5, bFilePathLen, 0, 2);
                Int16 FilePathLen = BitConverter.ToInt16(bFilePathLen, 0);

                byte[] filepathbytes = new byte[FilePathLen];
                Array.Copy(pBytes, 7, filepathbytes, 0, FilePathLen);
                this.mFilePath = System.Text.Encoding.ASCII.GetString(filepathbytes, 0, filepathbytes.Length);

                byte[] bFilePathNewLen = new byte[2];
                Array.Copy(pBytes, 7 + FilePathLen, bFilePathNewLen, 0, 2);
                Int16 FilePathNewLen = BitConverter.ToInt16(bFilePathNewLen, 0);

                byte[] filePathNewbytes = new byte[FilePathNewLen];
                Array.Copy(pBytes, 7 + FilePathLen + 2, filePathNewbytes, 0, FilePathNewLen);
                this.mNewFilePath = System.Text.Encoding.ASCII.GetString(filePathNewbytes, 0, filePathNewbytes.Length);
                
                return true;
            }
            catch (Exception)
            {

            }
            return false;
        }
    }
}
