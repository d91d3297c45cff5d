using System;
using System.Text;
using Velbero.FT.Manager.Configuration;

namespace Velbero.FT.Manager
{
    public class ConfigParameterRequestCommand : Command
    {
        private ConfigurationParameter mParameter;

        public ConfigurationParameter Parameter
        {
            get { return mParameter; }
            set { mParameter = value; }
        }

        public ConfigParameterRequestCommand()
            : base(SocketCommand.ConfigParameterRequest)
        {
            Buffer = new byte[1];
        }

        public ConfigParameterRequestCommand(ConfigurationParameter pParameter)
            : base(SocketCommand.ConfigParameterRequest)
        {
            this.mParameter = pParameter;
        }

        public override byte[] ToBytes()
        {
            try
            {
                byte[] buffer = new byte[6];
                mLength = buffer.Length + 2;   // +2 for CRC16;

                byte[] lbytes = BitConverter.GetBytes(mLength);
                buffer[0] = Convert.ToByte((int)mCommand);
                Array.Copy(lbytes, 0, buffer, 1, 4);

                buffer[5] = Convert.ToByte((int)mParameter);

                buffer = this.AddCRC16(buffer);
                return buffer;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public byte[] ProcessBytes(byte[] pBytes)
        {
            try
            {
                mParameter = (ConfigurationParameter)pBytes[5];
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
