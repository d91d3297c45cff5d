using System;
using System.Text;

namespace Velbero.FT.Manager
{
    public class FileRequestCommand : Command
    {
        private String mFilePath;
        public String FilePath
        {
            get { return mFilePath; }
            set { mFilePath = value; }
        }

        public FileRequestCommand()
            : base(SocketCommand.RequestFile)
        {
            Buffer = new byte[1];
        }

        public FileRequestCommand(String pFilePath)
            : base(SocketCommand.RequestFile)
        {
            this.mFilePath = pFilePath;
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
            { }

            return null;
        }
    }
}
