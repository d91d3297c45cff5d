/*
 * Builds and reads gateway command packets: a 0xED marker, a one-byte command type, a one-byte
 * total length, a two-byte serial, optional data, and a two-byte CRC16 over all the bytes before
 * it. ToBytes writes this layout. ProcessBytes reads it back and sets IsValid only when the
 * checksum matches. Subclasses set CommandType in their id constructors and inherit parsing
 * through the byte[] constructor. The time request subclass prepares its reply while it parses,
 * and the time response and active-well subclasses decode CommandData as ticks or as text.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

using Velbero.RTComCRC;

namespace Velbero.FT.Application.Commands.Gateway
{
    public class FTGCommand
    {
        public short SerialNumber;
        public ApplicationCommandType CommandType;
        public byte[] CommandData;
        /// <summary>
        /// Reply bytes ready to send; in this code only the time request subclass fills it, and it
        /// does so while parsing.
        /// </summary>
        public byte[] Response;

        public bool HasResponse;
        /// <summary>
        /// True only after ProcessBytes has read a packet whose CRC matched; constructors that
        /// don't parse leave it false.
        /// </summary>
        public bool IsValid;

        public FTGCommand()
        {
        }

        public FTGCommand(short id)
        {
            SerialNumber = id;
        }

        public FTGCommand(short id, ApplicationCommandType type)
        {
            SerialNumber = id;
            CommandType = type;
        }

        public FTGCommand(byte[] data)
        {
            // ProcessBytes is virtual, so a subclass override such as the time request's runs
            // here, before the subclass constructor body.
            this.ProcessBytes(data);
        }

        public virtual byte[] ToBytes()
        {
            try
            {
                byte[] result;
                if (CommandData != null)
                {
                    result = new byte[7 + CommandData.Length];
                }
                else
                {
                    result = new byte[7];
                }
                byte[] ser, crc;
                // The total length travels in one byte, so ToBytes only succeeds up to 255 bytes
                // (248 of data). A larger length makes Convert.ToByte throw and the method returns
                // null. Example: 8 bytes of ticks give 7 + 8 = 15.
                short length = Convert.ToInt16(result.Length);

                result[0] = 0xED;
                result[1] = Convert.ToByte((short)CommandType);
                result[2] = Convert.ToByte(length);

                // The serial is stored in the machine byte order that BitConverter uses, and
                // ProcessBytes reads it back the same way at offset 3.
                ser = BitConverter.GetBytes(SerialNumber);
                Array.Copy(ser, 0, result, 3, 2);

                if (CommandData != null)
                {
                    Array.Copy(CommandData, 0, result, 5, CommandData.Length);
                }

                byte crc1 = 0x00;
                byte crc2 = 0x00;

                // The CRC covers every byte before the last two, marker included; crc1 then goes
                // second-to-last and crc2 last.
                crc = new byte[length - 2];

                System.Array.Copy(result, 0, crc, 0, crc.Length);

                CRC16.GetCRC16(crc, ref crc1, ref crc2);

                result[length - 2] = crc1;
                result[length - 1] = crc2;

                return result;
            }
            catch
            {
                return null;
            }
        }

        protected virtual void ProcessBytes(byte[] bytes)
        {
            try
            {
                CommandType = (ApplicationCommandType)Convert.ToInt16(bytes[1]);

                // The length is taken from the packet itself. A buffer shorter than it makes the
                // copy throw, and a length under 2 makes the allocation throw; either way the
                // catch sets IsValid false.
                short packetlen = Convert.ToInt16(bytes[2]);
                byte[] crc;
                byte[] ser;

                //Checking CRC
                crc = new byte[packetlen - 2];
                System.Array.Copy(bytes, 0, crc, 0, packetlen - 2);

                byte crc1 = 0x00;
                byte crc2 = 0x00;

                CRC16.GetCRC16(crc, ref crc1, ref crc2);

                // On a mismatch CommandType is already set, but SerialNumber and CommandData keep
                // their earlier values.
                if (bytes[packetlen - 2] != crc1 || bytes[packetlen - 1] != crc2)
                {
                    IsValid = false;
                    return;
                }

                ser = new byte[2];
                Array.Copy(bytes, 3, ser, 0, 2);
                SerialNumber = BitConverter.ToInt16(ser, 0);

                // Bytes past packetlen are ignored, and a 7-byte packet carries no data and leaves
                // CommandData as it was.
                if (packetlen > 7)
                {
                    CommandData = new byte[packetlen - 7];
                    Array.Copy(bytes, 5, CommandData, 0, CommandData.Length);
                }

                IsValid = true;
            }
            catch
            {
                IsValid = false;
            }
        }
    }


    public class FTGConnectionConfirmationCommand : FTGCommand
    {
        public FTGConnectionConfirmationCommand(short id)
            : base(id)
        {
            CommandType = ApplicationCommandType.ConnectionConfirmation;

        }

        public FTGConnectionConfirmationCommand(byte[] bytes)
            : base(bytes)
        {
        }
    }

    public class FTGDeviceSerialNoSendCommand : FTGCommand
    {
        public FTGDeviceSerialNoSendCommand(short id)
            : base(id)
        {
            CommandType = ApplicationCommandType.FieldTransceiverNameSend;

        }

        public FTGDeviceSerialNoSendCommand(byte[] bytes)
            : base(bytes)
        {
        }
    }

    public class FTGMasterTimeRequestCommand : FTGCommand
    {
        public FTGMasterTimeRequestCommand(short id)
            : base(id)
        {
            CommandType = ApplicationCommandType.GatewayTimeRequest;
        }

        public FTGMasterTimeRequestCommand(byte[] bytes)
            : base(bytes)
        {
        }

        protected override void ProcessBytes(byte[] bytes)
        {
            try
            {
                base.ProcessBytes(bytes);
                HasResponse = true;
                // This runs inside the base constructor, so the reply is ready as soon as the
                // packet is read. It is set whether or not the base parse left IsValid true, and
                // it is built in the 0xEC Command format with the request's serial.
                Response = new FTMasterTimeResponseCommand(this.SerialNumber).ToBytes();
            }
            catch (Exception)
            {
                IsValid = false;
            }
        }
    }

    public class FTGMasterTimeResponseCommand : FTGCommand
    {
        /// <summary>
        /// Use to update the FTG clock from Master Command
        /// </summary>
        public DateTime FTSystemTime;

        /// <summary>
        /// Create a FT Master Time Response Command, use ToBytes() to convert to bytes before sending.
        /// </summary>
        public FTGMasterTimeResponseCommand()
        {
            CommandType = ApplicationCommandType.GatewayTimeResponse;
            // Eight bytes of current UTC ticks, so ToBytes produces a 15-byte packet.
            CommandData = System.BitConverter.GetBytes(DateTime.UtcNow.Ticks);
            HasResponse = false;
        }

        public FTGMasterTimeResponseCommand(short id)
            : base(id)
        {
            CommandType = ApplicationCommandType.GatewayTimeResponse;
            CommandData = System.BitConverter.GetBytes(DateTime.UtcNow.Ticks);
            HasResponse = false;
        }

        public FTGMasterTimeResponseCommand(byte[] bytes)
            :base(bytes)
        {
            HasResponse = false;
        }

        public DateTime MasterTime
        {
            get
            {
                try
                {
                    // Null CommandData, fewer than eight bytes, or ticks outside DateTime's range
                    // all throw and give DateTime.MinValue. The result has unspecified kind even
                    // though it was written from UtcNow.
                    Int64 ticks = BitConverter.ToInt64(CommandData, 0);
                    return new DateTime(ticks);
                }
                catch
                {
                    return DateTime.MinValue;
                }
            }
        }
    }

    public class FTGMPFChangeActiveWellCommand : FTGCommand
    {
        public FTGMPFChangeActiveWellCommand()
        {
            // The serial comes from configuration, cast to short, rather than from a caller. With
            // CommandData null, ToBytes yields a 7-byte packet.
            SerialNumber = (short)Velbero.FT.Configuration.Reader.SerialNoAsInteger;
            CommandType = ApplicationCommandType.MPFChangeActiveWell;
            CommandData = null;
            HasResponse = false;
        }
        
        public FTGMPFChangeActiveWellCommand(byte[] bytes)
            :base(bytes)
        {
            HasResponse = false;
        }

        public string WellName
        {
            get
            {
                try
                {
                    // Decodes all of CommandData with the system default encoding; null data makes
                    // GetChars throw, which gives an empty string.
                    return new String(Encoding.Default.GetChars(CommandData));
                }
                catch
                {
                    return String.Empty;
                }
            }
        }
    }
}
