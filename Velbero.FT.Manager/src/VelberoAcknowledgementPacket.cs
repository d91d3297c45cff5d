
namespace Velbero.FT.Manager
{
	/// <summary>
	/// This packet is used by the server to send a 
	/// acknowledgement back to the client
	/// </summary>
	internal class VelberoAcknowledgementPacket : Command
	{
        public static int PacketLength = 4;
        public CRCCheckResult CRCStatus;

        public VelberoAcknowledgementPacket(int pBufferLength) : base(SocketCommand.CRCReturn)
        {
            /// Use the base class to store the array length....
            this.Length = pBufferLength;
        }

        public VelberoAcknowledgementPacket(CRCCheckResult pCRCStatus)
            : base(SocketCommand.CRCReturn)
        {
            this.CRCStatus = pCRCStatus;
        }

        public override byte[] ToBytes()
        {
            byte[] cmdBuffer = new byte[2];
            cmdBuffer[0] = (byte)base.mCommand;
            cmdBuffer[1] = (byte)this.CRCStatus;

            /// Calculate the CRC16 of the output...
            cmdBuffer = CRC16.AddCRC16(cmdBuffer);

            return cmdBuffer;

        }
    }
}
