/*
 * Declares one event delegate type taking a sender and plain EventArgs.
 */
using System;

namespace Velbero.FT 
{
	public delegate void ActivateWatchdogEventHandler(object sender, EventArgs e);
}
