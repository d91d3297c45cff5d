using Velbero.FT.Analog.Forms;

namespace Velbero.FT.Analog.Output
{
	/// <summary>
	/// Handler for a change of an analog output channel value
	/// </summary>
	public delegate void AnalogOutputChannelValueChange(object sender, AnalogOutputChannelValueChangeEventArgs e);
}
