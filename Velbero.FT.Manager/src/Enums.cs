/*
 * Enumerations shared by the manager: the CRC check outcome that acknowledgements carry in byte 1
 * (0 means valid), the transfer direction, configuration file kinds and the firmware process
 * state.
 */
namespace Velbero.FT.Manager
{
    public enum CRCCheckResult
    {
        Valid = 0,
        Invalid = 1,
    }

    public enum FileTransferMode
    {
        UploadToFT = 1,
        DownloadFromFT = 2,
    }

    public enum FileType
    {
        INST_BOARD_MAP = 1,
        SECURITY_RULES = 2,
        SECURITY_ACCESS_CODES = 3,
        IO_BOARD_LIST = 4,
        AO_MT_MAP = 5,
        CONFIG = 6,
        MODBUS_TRANSMITTER_MAP = 7,
        UNKNOWN = 8,
    }

    public enum FirmwareStatus
    {
        Started = 0,
        Stopped = 1,
        Unknown = 2,
    }
}
