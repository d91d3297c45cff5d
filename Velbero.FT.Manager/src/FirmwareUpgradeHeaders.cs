/*
 * Codes the messages of a firmware upgrade sequence, from 1 to 19.
 */
namespace Velbero.FT.Manager
{
	public enum FirmwareUpgradeHeaders
	{
		/// <summary>
		/// No member is 0, so an unset value of this type matches no named message; Unknown is 19.
		/// </summary>
		StartUpgrade					=1,
		CompleteUpgrade					=2,
		FileTransfer					=3,
		FileTransferComplete			=4,
		FileTransferCompleteResponse	=5,
		FirmwareTransferComplete		=6,
		ReadyToReceiveUpgrade			=7,
		ReadyToApplyUpgrade				=8,
		ApplyUpgrade					=9,
		CancelUpgrade					=10,
		CheckingFirmwareStatus			=11,
		UpgradeApplied					=12,
		StartingFirmware				=13,
		UpgradeSuccessful				=14,
		UpgradeFailed					=15,
		FirmwareStarted					=16,
		FirmwareConnectingToServer		=17,
		FirmwareConnectedToServer		=18,
		Unknown							=19
	}
}
