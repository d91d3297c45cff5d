/*
 * Handler signatures for the controller's reading and power-level events.
 */
using System;

namespace Velbero.FT.Diagnostics
{
    public delegate void DiagnosticTransmitterDataEventHandler(Object sender, DiagnosticTransmitterEventArgs e);
    public delegate void PowerStatusChangeEventHandler(Object sender, PowerStatusChangeEventArgs e);
}
