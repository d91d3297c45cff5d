/*
 * Gives each socket command a fixed code; each member ending in Request has its Response at the
 * next code.
 */
namespace Velbero.FT.Manager
{
	public enum SocketCommand : int
	{
		Invalid							= 0,
		FileTransfer					= 1,
		KillFTApplication				= 2,
		StartFTApplication				= 3,
		FirmwareUpgrade					= 4,
		/// <summary>
		/// These values differ from the same names in FirmwareUpgradeHeaders (4 and 5), so the two
		/// types' codes are not interchangeable.
		/// </summary>
		FileTransferComplete			= 5,
		FileTransferCompleteResponse	= 6,
		RequestFile						= 7,
		DeleteFileRequest				= 8,
		DeleteFileResponse				= 9,
		RenameFileRequest				= 10,
		RenameFileResponse				= 11,
		CreateNewDirectoryRequest		= 12,
		CreateNewDirectoryResponse		= 13,
		DirectoryFileListRequest		= 14,
		DirectoryFileListResponse		= 15,
		OperationComplete				= 16,
		OperationResult					= 17,
		FirmwareStatusRequest			= 18,
		FirmwareStatusResponse			= 19,
		ConfigParameterRequest			= 20,
		ConfigParameterResponse			= 21,
		CRCReturn						= 22
	}
}
