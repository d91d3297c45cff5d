/*
 * Reports the outcome of a requested operation: which SocketCommand it answers, a success flag and
 * a message. The layout is the command byte, the Int32 length, the requested command at 5, a
 * success byte at 6 and the ASCII message from 7, then the CRC. ProcessBytes reads the same fields
 * back.
 */
using System;
using System.Text;

namespace Velbero.FT.Manager
{
    public class OperationResultCommand : Command 
    {
        private string mMessage;
        private bool mIsSuccess;
        private SocketCommand mOperationRequested;

        public SocketCommand OperationRequested
        {
            get { return mOperationRequested; }
            set { mOperationRequested = value; }
        }


        public bool IsSuccess
        {
            get { return mIsSuccess; }
            set { mIsSuccess = value; }
        }


        public string Message
        {
            get { return mMessage; }
            set { mMessage = value; }
        }

        /// <summary>
        /// The empty message lets ToBytes work on an instance built this way.
        /// </summary>
        public OperationResultCommand()
            : base(SocketCommand.OperationResult)
        {
            this.Buffer = new byte[1];
            mMessage = string.Empty;
        }

        /// <summary>
        /// A null pMessage makes a later ToBytes return null.
        /// </summary>
        public OperationResultCommand(SocketCommand pOperationRequested, bool pIsSuccess, string pMessage)
            : base(SocketCommand.OperationResult)
        {
            this.Buffer = new byte[1];
            mOperationRequested = pOperationRequested;
            mMessage = pMessage;
            mIsSuccess = pIsSuccess;
        }

        /// <summary>
        /// Message "OK" gives a 9-byte body and 11 in the length field, since the two CRC bytes are
        /// counted, and 11 bytes in all.
        /// </summary>
        public override byte[] ToBytes()
        {
            try
            {
                byte[] messageBytes = System.Text.Encoding.ASCII.GetBytes(mMessage);

                byte[] bytes = new byte[7 + messageBytes.Length];
                mLength = bytes.Length + 2; /* +2 for check sum */
                byte[] lengthBytes = System.BitConverter.GetBytes(mLength);

                bytes[0] = System.Convert.ToByte((short)mCommand);
                Array.Copy(lengthBytes, 0, bytes, 1, lengthBytes.Length);
                bytes[5] = System.Convert.ToByte((short)mOperationRequested);
                // Convert.ToByte on a bool writes 1 or 0.
                bytes[6] = System.Convert.ToByte(mIsSuccess);

                messageBytes.CopyTo(bytes, 7);

                bytes = AddCRC16(bytes);

                return bytes;
            }
            catch (Exception)
            {
                return null;
            }

        }

        /// <summary>
        /// Needs a length of at least 7 that fits the buffer. Any nonzero byte at 6 reads as
        /// success. Message bytes outside ASCII decode as '?'.
        /// </summary>
        public bool ProcessBytes(byte[] pBytes)
        {
            try
            {
                byte[] lengthByte = new byte[4];
                Array.Copy(pBytes, 1, lengthByte, 0, 4);
                Int32 packetLength = BitConverter.ToInt32(lengthByte, 0);
                if (packetLength < 7 || packetLength > pBytes.Length)
                    return false;

                // The byte is cast without range checks, so an unknown value stays as a bare
                // number.
                mOperationRequested = (SocketCommand)pBytes[5];
                mIsSuccess = System.Convert.ToBoolean(pBytes[6]);

                int messageLength = packetLength - 7;
                byte[] messageBytes = new byte[messageLength];
                Array.Copy(pBytes, 7, messageBytes, 0, messageLength);

                mMessage = Encoding.ASCII.GetString(messageBytes, 0, messageBytes.Length);

                return true;
            }
            catch (Exception)
            { }

            return false;
        }
    }
}
