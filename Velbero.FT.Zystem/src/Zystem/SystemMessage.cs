using System;


namespace Velbero.FT.Zystem
{
	#region Enumeration for the messages type

	/// <summary>
	/// The value is sent as the first byte of the message, so the member order is part of the wire
	/// format.
	/// </summary>
	public enum SystemMessageType
	{
		ConnectionRequest,
		ConnectionResponse,
		TimeRequest,
		TimeResponse,
		DataReceived
	}

	#endregion

	#region System Message

	/// <summary>
	/// This class represents a system message exchanged between the Server and Client
	/// The system messages will typically be exchanged at the start of a session
	/// </summary>
	public class SystemMessage
	{
	/// <summary>
	/// Payload after the 3-byte header.
	/// </summary>
	protected byte[] mBody;

		public SystemMessageType MessageType;
		public bool IsValidMessage;
		public short FTSerialNo;

		/// <summary>
		/// This message is generated locally within the PC
		/// for sending to the remote System
		/// </summary>
		/// <param name="type"></param>
		
		public SystemMessage(short sn,SystemMessageType type)
		{
			FTSerialNo = sn;
			MessageType = type;
			GetMessageBody();	
		}

		/// <summary>
		/// This message is construted for the data received from
		/// the remote system
		/// </summary>
		/// <param name="data"></param>
		
		public SystemMessage(byte[] data)
		{
			ProcessRawBytes(data);
		}

		/// <summary>
		/// Layout: byte 0 type, bytes 1-2 serial number in the platform byte order of BitConverter,
		/// then the body. Example: type TimeRequest with serial 5 on a little-endian device gives
		/// 02 05 00 02 00.
		/// </summary>
		public byte[] ToBytes()
		{
			try
			{
				byte[] bytes;
				byte[] sn = BitConverter.GetBytes(FTSerialNo);

				bytes = new byte[3 + mBody.Length];
				bytes[0] = Convert.ToByte((short)MessageType);
				
				Array.Copy(sn, 0, bytes, 1, 2);
				Array.Copy(mBody, 0, bytes, 3, mBody.Length);

				return bytes;
			}
			catch 
			{
				return null;
			}
		}

		private void GetMessageBody()
		{
			switch(this.MessageType)
			{
				case SystemMessageType.ConnectionRequest:
				{
					// Every type but TimeResponse carries a 2-byte marker value as the body.
					this.mBody = System.BitConverter.GetBytes(System.Convert.ToInt16(0));
					this.IsValidMessage = true;
					return;
				}
				case SystemMessageType.ConnectionResponse:
				{
					this.mBody = System.BitConverter.GetBytes(System.Convert.ToInt16(1));
					this.IsValidMessage = true;
					return;
				}
				case SystemMessageType.TimeRequest:
				{
					this.mBody = System.BitConverter.GetBytes(System.Convert.ToInt16(2));
					this.IsValidMessage = true;
					return;
				}
				case SystemMessageType.TimeResponse:
				{
					// The time response carries the current UTC time as 8 bytes of ticks.
					this.mBody = System.BitConverter.GetBytes(System.DateTime.UtcNow.Ticks);
					this.IsValidMessage = true;
					return;
				}

				case SystemMessageType.DataReceived:
				{
					this.mBody = System.BitConverter.GetBytes(System.Convert.ToInt16(3));
					this.IsValidMessage = true;
					return;
				}

				default:
				{
					this.mBody = null;
					this.IsValidMessage = false;
					return;
				}
			}
		}
		
		private void ProcessRawBytes(byte[] data)
		{
			byte[] sn =new byte[2];

			try
			{
				// A minimum of 5 bytes means a 3-byte header plus at least a 2-byte body.
				if(data == null || data.Length <5 )
				{
					this.IsValidMessage = false;
				}
					
				else
				{
					// The type byte is cast without checking that it names a defined member.
					this.MessageType = (SystemMessageType)data[0];
					
					this.mBody = new byte[data.Length-3];
					Array.Copy(data, 1, sn, 0, 2);

					FTSerialNo = System.BitConverter.ToInt16(sn,0);
					
					Array.Copy(data , 3 , this.mBody , 0 , this.mBody.Length);
					this.IsValidMessage = true;
				}
			}
			catch
			{
				this.IsValidMessage = false;
			}
		}
	}
	#endregion
}
