/*
 * Declares three event delegate types, each taking a sender and plain EventArgs.
 */
using System;

namespace Velbero.FT.Transmission 
{
	public delegate void GatewayConnectedEventHandler(object sender, EventArgs e);
	public delegate void RTSTimerElapsedEventHandler(object sender, EventArgs e);
	public delegate void TimeSynchronizationNotRequiredEventHandler(object sender, EventArgs e);
}
