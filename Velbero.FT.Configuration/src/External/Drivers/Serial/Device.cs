namespace Velbero.FT.External.Drivers.Serial
{
	/// <summary>
	/// Serial devices attached to a transit miser.
	/// </summary>
    public enum Device
    {
		/// <summary>
		/// Null serial device  or feature off..
		/// </summary>
		None = 0,

        /// <summary>
        /// Serial device wired to RX2 at the rear of the instrument.
        /// </summary>
		MSRX2 = 1
   }
}
