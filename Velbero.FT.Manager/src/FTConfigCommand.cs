/*
 * Encodes a parameter name and value as a packet with no CRC. Byte 0 is 1, bytes 1 to 4 hold the
 * total length, then come an Int16 name length, an Int16 value length and the ASCII name and
 * value. ProcessBytes reads the same layout back.
 */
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

        /// <summary>
        /// Name "A" with value "10" gives 7 data bytes and 12 bytes in all, with 12 in the length
        /// field. The lengths come from string Length, which matches the ASCII byte count at one
        /// byte per char. A null name or value throws, so null is returned.
        /// </summary>
        public override byte[] ToBytes()
        {
            try
            {
                byte[] paramBytes = System.Text.Encoding.ASCII.GetBytes(mParameter);
                byte[] valueBytes = System.Text.Encoding.ASCII.GetBytes(mValue);

                byte[] dataBytes = new byte[4 + mParameter.Length + mValue.Length];
                byte[] paramLengthBytes = BitConverter.GetBytes((Int16)mParameter.Length);
                byte[] valueLengthBytes = BitConverter.GetBytes((Int16)mValue.Length);

                paramLengthBytes.CopyTo(dataBytes, 0);
                valueLengthBytes.CopyTo(dataBytes, 2);

                paramBytes.CopyTo(dataBytes, 4);
                valueBytes.CopyTo(dataBytes, 4 + mParameter.Length);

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

        /// <summary>
        /// A short buffer or a bad length throws and is swallowed. In that case the name may
        /// already be set while the value is not.
        /// </summary>
        public void ProcessBytes(byte[] pBytes)
        {
            try
            {
                // Reads the lengths at offset 5 and 7, and the text from 9, the layout ToBytes
                // writes.
                Int16 paramLength = System.BitConverter.ToInt16(pBytes, 5);
                Int16 valueLength = System.BitConverter.ToInt16(pBytes, 7);

                char[] paramChars = new char[paramLength];
                char[] valueChars = new char[valueLength];

                mParameter = System.Text.Encoding.ASCII.GetString(pBytes, 9, paramLength);
                mValue = System.Text.Encoding.ASCII.GetString(pBytes, 9 + paramLength, valueLength);

            }
            catch (Exception)
            { }
        }

    }
}
