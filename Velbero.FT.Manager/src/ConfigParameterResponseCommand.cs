/*
 * Carries one configuration parameter id and its text value as a packet. ToBytes writes the
 * command byte, the Int32 length at offsets 1 to 4, the parameter id at 5 and the ASCII value from
 * 6, then appends the CRC. ProcessBytes reads that layout back into Parameter and Value. Both
 * report failure as null or false rather than throwing.
 */
using System;
using System.Text;
using Velbero.FT.Manager.Configuration;

namespace Velbero.FT.Manager
{
    public class ConfigParameterResponseCommand : Command
    {
        private string mValue;
        private ConfigurationParameter mParameter;


        public ConfigurationParameter Parameter
        {
            get { return mParameter; }
            set { mParameter = value; }
        }


        public string Value
        {
            get { return mValue; }
            set { mValue = value; }
        }


        public ConfigParameterResponseCommand()
            : base(SocketCommand.ConfigParameterResponse)
        {
        }

        /// <summary>
        /// The length counts the two CRC bytes. For a value "12" the body is 8 bytes, the length
        /// field holds 10 and 10 bytes are returned. A null Value makes GetBytes throw, so null is
        /// returned.
        /// </summary>
        public override byte[] ToBytes()
        {
            try
            {
                byte[] valueBytes = System.Text.Encoding.ASCII.GetBytes(mValue);

                byte[] bytes = new byte[6 + valueBytes.Length];
                mLength = bytes.Length + 2; /* +2 for check sum */
                byte[] lengthBytes = System.BitConverter.GetBytes(mLength);

                bytes[0] = System.Convert.ToByte((short)mCommand);
                Array.Copy(lengthBytes, 0, bytes, 1, lengthBytes.Length);
                // A parameter id above 255 makes Convert.ToByte throw, giving null.
                bytes[5] = System.Convert.ToByte((short)mParameter);

                valueBytes.CopyTo(bytes, 6);

                bytes = AddCRC16(bytes);

                return bytes;
            }
            catch (Exception)
            {
                return null;
            }

        }

        /// <summary>
        /// The CRC is not checked here. A length below 6 or beyond the buffer returns false.
        /// </summary>
        public bool ProcessBytes(byte[] pBytes)
        {
            try
            {
                byte[] lengthByte = new byte[4];
                Array.Copy(pBytes, 1, lengthByte, 0, 4);
                Int32 packetLength = BitConverter.ToInt32(lengthByte, 0);
                if (packetLength < 6 || packetLength > pBytes.Length)
                    return false;

                mParameter = (ConfigurationParameter)pBytes[5];

                // Everything from offset 6 up to the stated length is the value, e.g. a length of
                // 10 gives 4 value bytes.
                int valueLength = packetLength - 6;
                byte[] valueBytes = new byte[valueLength];
                Array.Copy(pBytes, 6, valueBytes, 0, valueLength);

                mValue = Encoding.ASCII.GetString(valueBytes, 0, valueBytes.Length);

                return true;
            }
            catch (Exception)
            { }

            return false;
        }
    }
}
