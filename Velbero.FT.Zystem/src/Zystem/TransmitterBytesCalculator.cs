/*
 * Maps a transmitter header code to a byte count: 16 or 18 for the listed codes, short.MinValue
 * for three other codes, and -1 for any header not listed.
 */
namespace Velbero.FT.Zystem
{
	/// <summary>
	/// Summary description for TransmitterBytes.
	/// </summary>
	public class TransmitterBytesCalculator
	{

		static TransmitterBytesCalculator()
		{
		}

		#region Methods

		public static short NoOfBytes(short header)
		{
			
			switch(header)
			{
				case 117:
				case 118:
				case 119:
				case 120:
				case 217:
				case 218:
				case 219:
				case 220:
				{
					return 16;
				}

				case 129:
				case 130:
				case 133:
				case 141:
				{
					return 18;
				}

				case 204:
				case 236:
				case 237:
				{
					return -32768 ;
				}

				default:
				{
					return -1 ;
				}
			}
		}



		#endregion

	}
}
