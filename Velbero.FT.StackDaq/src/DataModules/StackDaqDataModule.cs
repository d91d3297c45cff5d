/*
 * Holds the address, derived packet header and type of one board, and gives subclasses serial
 * exchange helpers. The constructor turns the address into a one-letter header. Subclasses combine
 * that header with a node letter from GetNodeID to frame a command. They send it with
 * WriteCommand, which discards the reply, or ProcessCommand, which returns one reply line. Both
 * helpers block the calling thread for a fixed wait, and unknown addresses and channels yield "Z"
 * for callers to test.
 */
using System;
using Charon.Communications;

namespace Velbero.FT.StackDaq.DataModules
{
    /// <summary>
    /// A module's type is stored in ModuleType, and no code in this class reads it.
    /// </summary>
    public enum StackDaqModuleType 
    {
        AnalogInput,
        AnalogOutput,
        DigitalIO,
        PulseCount,
        SerialExtender,
        SolidStateRelay,
        StepperMotor,
        ThermocoupleInput
    };

    public class StackDaqDataModule
    {
        /// <summary>
        /// One-letter prefix for every command to this board, or "Z" when the address is not in
        /// GetHeaderCharacter's table.
        /// </summary>
        protected string mPacketHeader;
        protected string mAddress;
        public StackDaqModuleType ModuleType;

        public StackDaqDataModule(StackDaqModuleType type, string id)
        {
            ModuleType = type;
            mAddress = id;
            // The header is computed only here, so setting Address later leaves PacketHeader as
            // derived from this id.
            mPacketHeader = GetHeaderCharacter(id);
        }

        public string PacketHeader
        {
            get{return mPacketHeader;}
        }

        public string Address
        {
            get{return mAddress;}
            set{mAddress = value;}
        }

        //Basic functions for communications with the boards
        protected bool WriteCommand(ref SerialConnection cnn, string cmd)
        {
            try
            {
                if(cnn.IsOpen)
                {
                    cnn.WriteLine(cmd);
                    // Fixed 500 ms pause before ReadToEnd discards whatever arrived, so true means
                    // only that the line was written to an open port.
                    System.Threading.Thread.Sleep(500);
                    cnn.ReadToEnd();
                    return true;
                }
                else
                    return false;
            }
            catch
            {
                return false;
            }
        }

        protected string ProcessCommand(ref SerialConnection cnn, string sAT)
        {
            string sReceive = null;

            try
            {
                if(cnn.IsOpen)
                {
                    cnn.WriteLine(sAT);
                    System.Threading.Thread.Sleep(500);
                    // Everything buffered is read at once and trimmed. The first read that is
                    // neither empty nor identical to the command text is returned. When the loop
                    // ends, the last read is returned, or null if nothing was buffered after the
                    // wait. A closed port or an exception gives an empty string.
                    while(cnn.BytesAvailable() > 0)
                    {
                        sReceive = cnn.ReadToEnd().Trim();
                        if((sReceive.CompareTo(sAT) != 0) & 
                            (sReceive.CompareTo(String.Empty) != 0))
                        {
                            return sReceive;
                        }
                    }
                    return sReceive;
                }
                return String.Empty;
            }
            catch
            {
                return String.Empty;
            }
        }

        protected string ProcessCommand(ref SerialConnection cnn, string sAT, string keyword)
        {
            string sReceive = null;
            
            try
            {
                if(cnn.IsOpen)
                {
                    cnn.WriteLine(sAT);
                    // This overload waits 1000 ms, then reads one line at a time until a line
                    // contains keyword. It then drains the remaining input and returns that line.
                    System.Threading.Thread.Sleep(1000);
                    while(cnn.BytesAvailable() > 0)
                    {
                        sReceive = cnn.ReadLine().Trim();
                        if(sReceive.IndexOf(keyword) > -1)
                        {
                            cnn.ReadToEnd();
                            return sReceive;
                        }
                    }
                    // No line held keyword, so the last line read is returned, or null if nothing
                    // was available.
                    return sReceive;
                }
                return String.Empty;
            }
            catch
            {
                return String.Empty;
            }
        }

        private string GetHeaderCharacter(string id)
        {
            // Five-character strings of 0 and 1 map in binary order to "A" to "P", then "a" to
            // "p". For example, "01010" is ten and gives "K", and "10000" gives "a". Any other
            // string, including null, gives "Z".
            switch(id)
            {
                case "00000":
                    return "A";
                case "00001":
                    return "B";
                case "00010":
                    return "C";
                case "00011":
                    return "D";
                case "00100":
                    return "E";
                case "00101":
                    return "F";
                case "00110":
                    return "G";
                case "00111":
                    return "H";
                case "01000":
                    return "I";
                case "01001":
                    return "J";
                case "01010":
                    return "K";
                case "01011":
                    return "L";
                case "01100":
                    return "M";
                case "01101":
                    return "N";
                case "01110":
                    return "O";
                case "01111":
                    return "P";
                case "10000":
                    return "a";
                case "10001":
                    return "b";
                case "10010":
                    return "c";
                case "10011":
                    return "d";
                case "10100":
                    return "e";
                case "10101":
                    return "f";
                case "10110":
                    return "g";
                case "10111":
                    return "h";
                case "11000":
                    return "i";
                case "11001":
                    return "j";
                case "11010":
                    return "k";
                case "11011":
                    return "l";
                case "11100":
                    return "m";
                case "11101":
                    return "n";
                case "11110":
                    return "o";
                case "11111":
                    return "p";
                default:
                    return "Z";
            }
        }

        protected string GetNodeID(int relay)
        {
            // Channels 1 to 14 give "A" to "N", so 3 gives "C". Zero, negatives and 15 or above
            // give "Z".
            switch(relay)
            {
                case 1:
                    return "A";
                case 2:
                    return "B";
                case 3:
                    return "C";
                case 4:
                    return "D";
                case 5:
                    return "E";
                case 6:
                    return "F";
                case 7:
                    return "G";
                case 8:
                    return "H";
                case 9:
                    return "I";
                case 10:
                    return "J";
                case 11:
                    return "K";
                case 12:
                    return "L";
                case 13:
                    return "M";
                case 14:
                    return "N";
                default:
                    return "Z";
            }
        }
    }
}
