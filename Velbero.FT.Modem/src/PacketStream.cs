using System;
using System.Collections;
using Velbero.FT.Zystem;

namespace Velbero.FT.Modem
{
	/// <summary>
	/// Cuts the bytes read from a link into packets. Packets travel raw, one after another, and
	/// the first byte (the header) tells the length: an 0xED FTG command holds it in byte 2, an
	/// 0xEC command as an Int16 in bytes 1-2, and a transmitter reading has the fixed length
	/// TransmitterBytesCalculator gives for its header. Where the length cannot be told, a serial
	/// line drops one byte and looks again; a TCP link takes the rest of what it holds as one
	/// packet.
	/// </summary>
	public class PacketStream
	{
		private byte[] mBuffer = new byte[0];
		private bool mKeepUnknown;

		public PacketStream(bool keepUnknown)
		{
			mKeepUnknown = keepUnknown;
		}

		/// <summary>
		/// Adds count bytes of data and returns the packets now complete, oldest first; the bytes
		/// of an incomplete packet wait for the next call.
		/// </summary>
		public ArrayList Add(byte[] data, int count)
		{
			ArrayList packets = new ArrayList();
			byte[] buffer = new byte[mBuffer.Length + count];
			int pos = 0;

			Array.Copy(mBuffer, 0, buffer, 0, mBuffer.Length);
			Array.Copy(data, 0, buffer, mBuffer.Length, count);

			while (pos < buffer.Length)
			{
				int length = PacketLength(buffer, pos);

				if (length < 0)
				{
					if (!mKeepUnknown)
					{
						pos++;
						continue;
					}
					length = buffer.Length - pos;
				}

				if (length == 0 || pos + length > buffer.Length)
					break;

				byte[] packet = new byte[length];
				Array.Copy(buffer, pos, packet, 0, length);
				packets.Add(packet);
				pos += length;
			}

			mBuffer = new byte[buffer.Length - pos];
			Array.Copy(buffer, pos, mBuffer, 0, mBuffer.Length);

			return packets;
		}

		/// <summary>
		/// The length of the packet that starts at pos: 0 while too few bytes are there to tell,
		/// -1 when its header gives no length.
		/// </summary>
		private static int PacketLength(byte[] buffer, int pos)
		{
			switch (buffer[pos])
			{
				case 0xED:
					if (buffer.Length - pos < 3)
						return 0;
					return buffer[pos + 2] >= 7 ? buffer[pos + 2] : -1;

				case 0xEC:
					if (buffer.Length - pos < 3)
						return 0;
					int length = BitConverter.ToInt16(buffer, pos + 1);
					return length >= 6 ? length : -1;

				default:
					short bytes = TransmitterBytesCalculator.NoOfBytes(buffer[pos]);
					return bytes > 0 ? bytes : -1;
			}
		}
	}
}
