using System;
using System.Net.Sockets;

namespace Velbero.FT.Manager
{
    public class Command
    {
        public Socket Socket;
        protected SocketCommand mCommand;
        protected Int32 mLength;
        public byte[] Buffer;

        public Command()
        {
            Buffer = new byte[1];
        }

        public Command(byte header, Int32 length)
        {
            Buffer = new byte[length];
            Buffer[0] = header;
        }

        public Command(SocketCommand pCommand)
        {
            this.mCommand = pCommand;
            Buffer = new byte[1];
            Buffer[0] = (byte)pCommand;
        }

        public byte Header
        {
            get { return Buffer[0]; }
            set { Buffer[0] = value; }
        }

        public int Length
        {
            get { return Buffer != null ? Buffer.Length : 0; }
            set
            {
                if (Buffer != null)
                {
                    byte[] buffertemp = new byte[Buffer.Length];
                    Array.Copy(Buffer, 0, buffertemp, 0, buffertemp.Length);
                    Buffer = new byte[value];
                    Array.Copy(buffertemp, 0, Buffer, 0, Math.Min(buffertemp.Length, value));
                }
                else
                {
                    Buffer = new byte[value];
                }
            }
        }

        public virtual byte[] ToBytes()
        {
            Buffer = new byte[1];
            Buffer[0] = (byte)mCommand;
            return Buffer;
        }

        protected byte[] AddCRC16(byte[] pBytes)
        {
            return CRC16.AddCRC16(pBytes);
        }

        protected byte[] RemoveCRC16(byte[] pBytes)
        {
            return CRC16.RemoveCRC16(pBytes);
        }

        public static bool CheckCRC16(byte[] pBytes)
        {
            return CRC16.CheckCRC16(pBytes);
        }
    }
}
