/*
 * Receive buffer for one incoming packet, together with its socket and the next write position.
 * SocketServer's receive loops write at StartIndex and advance it until the buffer is full.
 * Setting Length grows the buffer while keeping the bytes already received, so reading continues
 * after them.
 */
using System;
using System.Net.Sockets;

namespace Velbero.FT.Manager
{
    public class FTSocketPacket
    {
        public Socket Socket;
        public byte[] Buffer;
        public bool HasHeader;
        public bool RequiresVariableLength;

        /// <summary>
        /// Start index on the buffer
        /// </summary>
        public int StartIndex;

        public FTSocketPacket()
        {
            // Five bytes hold the command byte plus the Int32 length that GetVariableLength reads
            // from offsets 1 to 4.
            Buffer = new byte[5];
            HasHeader = false;
            RequiresVariableLength = false;
            StartIndex = 0;
        }

        /// <summary>
        /// The header byte is preset, so receiving starts at index 1.
        /// </summary>
        public FTSocketPacket(byte header, int length)
        {
            Buffer = new byte[length];
            Buffer[0] = header;
            HasHeader = true;
            StartIndex = 1;
            RequiresVariableLength = true;
        }

        public byte Header
        {
            get
            {
                return Buffer[0];
            }
        }

        public int Length
        {
            get
            {
                if(Buffer != null)
                {
                    return Buffer.Length;
                }
                else
                {
                    return 0;
                }
            }

            set
            {
                if (Buffer != null)
                {
                    /// Save the current contents of the buffer
                    byte[] tempBuffer = new byte[Buffer.Length];
                    Array.Copy(Buffer, 0, tempBuffer, 0, tempBuffer.Length);

                    /// Extend the size of the buffer now
                    Buffer = new byte[value];
                    // For example, growing a full 5-byte buffer to 20 moves StartIndex to 5, and
                    // the next receive fills bytes 5 to 19.
                    StartIndex = tempBuffer.Length;

                    /// Store the original contents back into the buffer
                    Array.Copy(tempBuffer, 0, Buffer, 0, tempBuffer.Length);
                }
                else
                {
                    /// Create a new buffer as required
                    Buffer = new byte[value];
                }
            }
        }
    }
}
