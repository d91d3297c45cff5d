using System;
using System.Text;

namespace Velbero.FT.Manager
{
    public class FTConfigCommand : Command
    {
        private string mParameter, mValue;

        public FTConfigCommand()
        {
            this.Buffer = new byte[1];
        }

        public override byte[] ToBytes()
        {
            try
            {
                byte[] paramBytes = System.Text.Encoding.ASCII.GetBytes(mParameter);
                byte[] valueBytes = System.Text.Encoding.ASCII.GetBytes(mValue);

                // Sized from string lengths, not encoded byte counts. This matches for ASCII,
                // where every char encodes to one byte.
                byte[] dataBytes = new byte[4 + mParameter.Length + mValue.Length];
                byte[] paramLengthBytes = BitConverter.GetBytes((Int16)mParameter.Length);
                byte[] valueLengthBytes = BitConverter.GetBytes((Int16)mValue.Length);

                paramLengthBytes.CopyTo(dataBytes, 0);
                valueLengthBytes.CopyTo(dataBytes, 2);

                paramBytes.CopyTo(dataBytes, 4);
                valueBytes.CopyTo(dataBytes, 4 + mParameter.Length);

                // Five header bytes: a type byte and a 4-byte total length. No checksum is
                // appended here.
                byte[] bytes = new byte[5 + dataBytes.Length];
                byte[] lengthBytes = BitConverter.GetBytes(bytes.Length);

                bytes[0] = 1;
                lengthBytes.CopyTo(bytes, 1);

                dataBytes.CopyTo(bytes, 5);

                return bytes;
            }
            catch
            {
                return null;
            }

        }

        public void ProcessBytes(byte[] pBytes)
        {
            try
            {
                // Reads the lengths at offset 3 and 5, and the text from 7. These offsets do not
                // match the layout ToBytes writes, where the lengths sit at 5 and 7 and the text
                // at 9.
                Int16 paramLength = System.BitConverter.ToInt16(pBytes, 3);
                Int16 valueLength = System.BitConverter.ToInt16(pBytes, 5);

                char[] paramChars = new char[paramLength];
                char[] valueChars = new char[valueLength];

                // Any exception, such as a short buffer, leaves earlier values in place and is
                // swallowed.
                mParameter = System.Text.Encoding.ASCII.GetString(pBytes, 7, paramLength);
                mValue = System.Text.Encoding.ASCII.GetString(pBytes, 7 + paramLength, valueLength);

            }
            catch (Exception)
            { }
        }

    }
}
