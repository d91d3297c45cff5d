/*
 * Carries the name of an application to stop. The named constructor tags the command as
 * KillFTApplication. The parameterless one is for decoding: ProcessBytes reads the Int32 length at
 * offset 1 and decodes the bytes from 5 up to that length as UTF-8 into ApplicationName.
 */
using System;
using System.Text;

namespace Velbero.FT.Manager
{
    public class KillAppCommand : Command 
    {
        private string mApplicationName;

        public string ApplicationName
        {
            get { return mApplicationName; }
            set { mApplicationName = value; }
        }

        public KillAppCommand()
        {
            Buffer = new byte[1];
        }

        public KillAppCommand(string pApplicationName)
            : base(SocketCommand.KillFTApplication)
        {
            mApplicationName = pApplicationName;
        }

        /// <summary>
        /// Returns null on every path, so the result is only in ApplicationName. A length of 13
        /// decodes 8 bytes. A length below 5 or past the buffer leaves the name unchanged.
        /// </summary>
        public byte[] ProcessBytes(byte[] pBytes)
        {
            try
            {
                byte[] lengthByte = new byte[4];
                Array.Copy(pBytes, 1, lengthByte, 0, 4);
                Int32 packetLength = BitConverter.ToInt32(lengthByte, 0);
                if (packetLength < 5 || packetLength > pBytes.Length)
                    return null;
                // The array is sized to the full packet length; the name is only the decoded chars.
                char[] tempCharArray = new char[packetLength];
                System.Text.Decoder decoder = System.Text.Encoding.UTF8.GetDecoder();
                int charCount = decoder.GetChars(pBytes, 5, packetLength - 5, tempCharArray, 0);
                mApplicationName = new String(tempCharArray, 0, charCount);
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
