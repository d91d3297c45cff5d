namespace Velbero.FT
{
	/// <summary>
	/// The operating mode of the FT.
	/// </summary>
	public enum OperatingMode
	{
		/// <summary>
		/// ConfigurationParameter casts these to short for transmission, so the member order fixes
		/// the numbers on the wire, starting with RTUGateway = 0.
		/// </summary>
		RTUGateway,
		TCPGateway,
		LDToGatewayBufferedFieldTransceiver,
		LDToNetworkBufferedFieldTransceiver,
		LDToGatewayNonBufferedFieldTransceiver,
		LDToNetworkNonBufferedFieldTransceiver,
        LDRepeater
	}
}
