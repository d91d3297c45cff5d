/*
 * Numbers the operating modes 0 to 6; an unset value of this type defaults to 0, RTUGateway.
 */
namespace Velbero.FT.Manager.Configuration
{
	public enum OperatingMode
	{
		RTUGateway							= 0,
		TCPGateway							= 1,
		LDToGatewayBufferedFieldTransceiver	= 2,
		LDToNetworkBufferedFieldTransceiver	= 3,
		LDToGatewayNonBufferedFieldTransceiver=4,
		LDToNetworkNonBufferedFieldTransceiver=5,
		LDRepeater							= 6
	}
}
