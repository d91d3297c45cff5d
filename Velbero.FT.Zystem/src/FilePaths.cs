/*
 * Holds fixed absolute paths under one storage-card folder. The values are const, so they are
 * compiled into every caller, and changing one needs those callers rebuilt. The trailing backslash
 * on MODBUS_DIRECTORY lets a file name be appended directly.
 */
using Velbero.FT;

namespace Velbero.FT
{
	/// <summary>
	/// Summary description for FilePaths.
	/// </summary>
	public class FilePaths
	{
		public FilePaths()
		{
		}

		public const string IO_BOARD_LIST_FILE_PATH = @"\Storage Card\Velbero\IO\ioboards.cfg";
		public const string AO_MT_MAP_FILE_PATH =@"\Storage Card\Velbero\IO\AO\TransmitterAO.map";
		public const string CONFIG_FILE_PATH =  @"\Storage Card\Velbero\contrlparam.txt";
		public const string MODBUS_TRANSMITTER_MAP = @"\Storage Card\Velbero\Modbus\MODBUSTransmitter.map";
		public const string MODBUS_DIRECTORY =@"\Storage Card\Velbero\Modbus\";
	}
}
