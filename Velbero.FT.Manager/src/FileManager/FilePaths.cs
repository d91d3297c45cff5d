/*
 * Holds storage-card paths for settings, IO maps, Modbus files and the software startup, upgrade
 * and backup folders. IsOnStorageCard tests whether a path resolves inside the card root. Three of
 * the paths are static fields rather than constants, so they can be reassigned at run time.
 */
using System;
using System.IO;

namespace Velbero.FT.Manager.FileManager
{
    public class FilePaths
    {        
        public static string INST_BOARD_MAP_FILE_PATH = @"\Storage Card\Velbero\IO\instboards.cfg";
        public static string SECURITY_RULES_FILE_PATH = @"\Storage Card\Velbero\IO\securityRules.cfg";
        public static string SECURITY_ACCESS_CODES_FILE_PATH = @"\Storage Card\Velbero\IO\accesscodes.cfg";
        public const string IO_BOARD_LIST_FILE_PATH = @"\Storage Card\Velbero\IO\ioboards.cfg";
        public const string AO_MT_MAP_FILE_PATH = @"\Storage Card\Velbero\IO\AO\TransmitterAO.map";
        public const string CONFIG_FILE_PATH = @"\Storage Card\Velbero\contrlparam.txt";
        public const string MODBUS_TRANSMITTER_MAP = @"\Storage Card\Velbero\Modbus\MODBUSTransmitter.map";
        public const string MODBUS_DIRECTORY = @"\Storage Card\Velbero\Modbus\";
        public const string SOFTWARE_DIRECTORY = @"\Storage Card\Startup\";
        public const string SOFTWARE_UPGRADE_DIRECTORY = @"\Storage Card\Startup\Upgrade";
        public const string SOFTWARE_BACKUP_DIRECTORY = @"\Storage Card\Startup\Backup";
        /// <summary>
        /// The folder the server serves: a path a client names is used only inside it.
        /// </summary>
        public const string STORAGE_CARD_DIRECTORY = @"\Storage Card\";

        /// <summary>
        /// Both sides go through Path.GetFullPath, so ".." segments collapse before the
        /// case-insensitive prefix test. @"\Storage Card\Velbero\..\..\Windows" resolves outside
        /// and gives false. The separator added to the candidate lets the root itself match.
        /// </summary>
        public static bool IsOnStorageCard(string pPath)
        {
            return (Path.GetFullPath(pPath) + Path.DirectorySeparatorChar).StartsWith(Path.GetFullPath(STORAGE_CARD_DIRECTORY), StringComparison.OrdinalIgnoreCase);
        }
    }
}
