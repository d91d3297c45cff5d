using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace Velbero.FT.Application.Commands
{
    /// <summary>
    /// Application Command Types
    /// </summary>
    public enum ApplicationCommandType
    {
        FieldTransceiverNameSend,
        TimeRequest,
        TimeResponse,
        SignalStrengthRequest,
        EmergencyWellShutdown,
        FieldTransceiverNameReceived,
        ConnectionConfirmation,
        GatewayTimeRequest,
        GatewayTimeResponse,
        MPFChangeActiveWell
    }

    /// <summary>
    /// Summary description for ApplicationCommand.
    /// Packet layout =
    /// 0xEC LENGTH TYPE SERIAL CMDSTR RESPSTR
    /// 1x0xEC  NA  = Network Command Type -> Application
    /// LENGTH 2          = 2 bytes data = total length of command and response.
    /// TYPE 2            = 2 bytes = Application Command Type (ApplicationCommandType)
    /// SERIAL strlen  = Serial takes up [strlen] of string with a '/' delimiter. Equals 0 => 0 bytes used. 
    /// CMDSTR strlen  = String command takes up [strlen] with no delimiter at its start.
    /// RESPSTR strlen = Response to command.
    /// </summary>
    public class Command
    {
        public short SerialNumber;
        public ApplicationCommandType CommandType;
        public string CommandString;
        public byte[] CommandData;
        public bool HasResponse;

        public byte[] mResponse;

        /// <summary>
        /// Response to this command, Convert to byte[] before sending to Master.
        /// </summary>
        public virtual byte[] Response
        {
            get
            {
                return mResponse;
            }
            set
            {
                mResponse = value;
            }
        }

        public Command()
        {
            CommandString = string.Empty;
        }

        public Command(short serial)
        {
            SerialNumber = serial;
            CommandString = string.Empty;
        }

        public Command(byte[] data)
        {
            CommandString = string.Empty;
            this.ProcessBytes(data);
        }

        /// <summary>
        /// Writes 0xEC, a short length, a short command type, then the serial text with an optional
        /// "/CommandString" suffix. BinaryWriter prefixes the string with its length as a 7-bit
        /// encoded count.
        /// </summary>
        public virtual byte[] ToBytes()
        {
            try
            {
                byte[] result;
                MemoryStream ms;
                BinaryWriter bw;
                string sn;

                if (CommandString.CompareTo(string.Empty) != 0)
                {
                    sn = SerialNumber.ToString() + "/" + CommandString;
                }
                else
                {
                    sn = SerialNumber.ToString();
                }
                // The length counts characters, not encoded bytes, so it matches the packet size
                // only for single-byte text under 128 characters. For serial 12 with no command
                // string, sn is "12" and length is 8, which is 1 + 2 + 2 + 1 length prefix + 2.
                int length = 6 + sn.Length;
                ms = new MemoryStream();
                bw = new BinaryWriter(ms);

                bw.Write((byte)0xEC);
                bw.Write((short)length);
                bw.Write((short)CommandType);
                bw.Write(sn);
                result = ms.ToArray();
                ms.Close();
                bw.Close();

                return result;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Alternative decoder that reads serial and type as big-endian shorts at offsets 1 and 3,
        /// and takes everything after byte 5 as CommandData.
        /// </summary>
        protected virtual void ProcessBigEndianBytes(byte[] bytes)
        {
            try
            {
                byte[] serialBytes = new byte[2];
                byte[] typeBytes = new byte[2];

                Array.Copy(bytes, 1, serialBytes, 0, 2);
                Array.Copy(bytes, 3, typeBytes, 0, 2);

                Array.Reverse(serialBytes, 0, serialBytes.Length);
                Array.Reverse(typeBytes, 0, typeBytes.Length);

                this.SerialNumber = BitConverter.ToInt16(serialBytes, 0);
                this.CommandType = (ApplicationCommandType)BitConverter.ToInt16(typeBytes, 0);

                if (bytes.Length > 5)
                {
                    int datalength = bytes.Length - 5;
                    this.CommandData = new byte[datalength];
                    Array.Copy(bytes, 5, this.CommandData, 0, datalength);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Mirror of ToBytes: skips the marker and length, then splits the string at the first '/'
        /// into serial and command string. A parse failure is swallowed, and a packet with no '/'
        /// leaves CommandString empty.
        /// </summary>
        protected virtual void ProcessBytes(byte[] bytes)
        {
            try
            {
                MemoryStream ms = new MemoryStream(bytes);
                BinaryReader br = new BinaryReader(ms);

                br.ReadByte();
                br.ReadInt16();
                this.CommandType = (ApplicationCommandType)br.ReadInt16();

                int splitPos;
                string ss = br.ReadString();
                splitPos = ss.IndexOf("/");

                if (splitPos != -1)
                {
                    this.SerialNumber = Int16.Parse(ss.Substring(0, splitPos));
                    this.CommandString = ss.Remove(0, splitPos + 1);
                }
                else
                {
                    this.SerialNumber = Int16.Parse(ss);
                }
                ms.Close();
                br.Close();

            }
            catch
            {
            }
        }
    }



    public class FTMasterTimeRequestCommand : Command
    {
        public FTMasterTimeRequestCommand(short serial)
            : base(serial)
        {
            base.CommandType = ApplicationCommandType.TimeRequest;
            HasResponse = true;
        }

        public FTMasterTimeRequestCommand(byte[] bytes)
            : base(bytes)
        {
            base.HasResponse = true; 
        }

        /// <summary>
        /// Cannot set response in Master Command
        /// </summary>
        public override byte[] Response
        {
            get
            {
                // Each read builds a new time response stamped with the current UTC time, so the
                // value in mResponse is never returned.
                return new FTMasterTimeResponseCommand(SerialNumber).ToBytes();
            }
            set
            {
                mResponse = value;
            }
        }

        /// <summary>
        /// Convert to byte[]
        /// </summary>
        /// <returns>Command packet with the string "serial/RQST_ST", as there is no data</returns>
        public override byte[] ToBytes()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            try
            {
                // The command string is fixed as "RQST_ST", and CommandString is ignored.
                string sn = SerialNumber.ToString() + "/RQST_ST";
                int length = 6 + sn.Length;

                bw.Write((byte)0xEC);
                bw.Write((short)length);
                bw.Write((short)CommandType);
                bw.Write(sn);
                
                byte[] result = ms.ToArray();
                ms.Close();
                bw.Close();

                return result;
            }
            catch
            {
                return null;
            }
        }
    }

    public partial class FTMasterTimeResponseCommand : Command
    {
        /// <summary>
        /// Use to update the FTG clock from Master Command
        /// </summary>
        public DateTime FTSystemTime;
        
        /// <summary>
        /// Create a FT Master Time Response Command, use ToBytes() to convert to bytes before sending.
        /// </summary>
        /// <param name="serial">Original FT Master Time Request Command Serial Number</param>
        public FTMasterTimeResponseCommand(short serial)
            : base(serial)
        {
            base.CommandType = ApplicationCommandType.TimeResponse;
            // Payload is the current UtcNow.Ticks as 8 bytes in machine byte order.
            base.CommandData = System.BitConverter.GetBytes(DateTime.UtcNow.Ticks);
            this.HasResponse = false;
        }

        /// <summary>
        /// Does not chain to base(bytes), so only this override's ProcessBytes runs; base() leaves
        /// CommandString empty.
        /// </summary>
        public FTMasterTimeResponseCommand(byte[] bytes)
        {
            ProcessBytes(bytes);
            this.HasResponse = false;
        }



        /// <summary>
        /// Processes bytes into commands, serial
        /// </summary>
        /// <param name="bytes">Compatible byte array with FT Commands</param>
        protected override void ProcessBytes(byte[] bytes)
        {
            try
            {
                byte[] serialBytes = new byte[2];
                byte[] typeBytes = new byte[2];

                Array.Copy(bytes, 1, serialBytes, 0, 2);
                Array.Copy(bytes, 3, typeBytes, 0, 2);

                this.SerialNumber = BitConverter.ToInt16(serialBytes, 0);
                this.CommandType = (ApplicationCommandType)BitConverter.ToInt16(typeBytes, 0);

                if (bytes.Length > 5)
                {
                    int datalength = bytes.Length - 5;
                    this.CommandData = new byte[datalength];
                    Array.Copy(bytes, 5, this.CommandData, 0, datalength);
                    ProcessDateTime();
                }
            }
            catch
            {
            }
        }
    }

    public class FTSerialNumberSendCommand : Command
    {
        public FTSerialNumberSendCommand(short serial)
            : base(serial)
        {
            base.CommandType = ApplicationCommandType.FieldTransceiverNameSend;
            this.HasResponse = false;
        }
    }

}
