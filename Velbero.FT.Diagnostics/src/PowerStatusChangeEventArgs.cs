/*
 * Carries the new power level when DiagnosticController reports a change.
 */
using System;

namespace Velbero.FT.Diagnostics
{
    public class PowerStatusChangeEventArgs : EventArgs
    {
        public Power.Status Status;

        public PowerStatusChangeEventArgs(Power.Status status)
        {
            Status = status;
        }
    }
}
