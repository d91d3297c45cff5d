using System;
using System.Net.Sockets;

namespace Velbero.FT.Manager
{
    public class CommandPacket
    {
        public Socket Socket;
        public Command mCommand;
        public byte[] Buffer;

        public CommandPacket()
        {
            Buffer = new byte[1];
        }

        public CommandPacket(int length)
        {
            Buffer = new byte[length];
        }

        public int Length
        {
            get
            {
                return Buffer != null ? Buffer.Length : 0;
            }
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
    }
}
