namespace Velbero.FT.Modem
{
	/// <summary>
	/// Modem models that miser allows.
	/// </summary>
	public enum Model
	{
		/// <summary>
		/// No modem installed
		/// </summary>
		None = 0,

		/// <summary>
		/// RTCom Universal Modem
		/// </summary>
		RTComUniversal = 1,

		/// <summary>
		/// Spectra Access 2400
		/// </summary>
		Spectra2400 = 2,

		/// <summary>
		/// Spectra Access 2420
		/// </summary>
		Spectra2420 = 3,

		/// <summary>
		/// Qualcom TDC55
		/// </summary>
		TDC55 = 4,

		/// <summary>
		/// Spectra 2.4 GHz radio, shown as the 2.4 GHz Radio item
		/// </summary>
		SPECTRALAM = 5,

		/// <summary>
		/// GPRS modem, shown as the GPRS item
		/// </summary>
		G24RETRAC = 6
	}
}
