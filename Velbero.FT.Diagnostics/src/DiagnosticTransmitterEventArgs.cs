/*
 * Carries a transmitter type code and that transmitter's record bytes for one reading.
 */
using System;

namespace Velbero.FT.Diagnostics
{
    public class DiagnosticTransmitterEventArgs : EventArgs
    {
        public short TransmitterType;
        public byte[] TransmitterData;

        public DiagnosticTransmitterEventArgs(short trans, byte[] data)
        {
            TransmitterType = trans;
            TransmitterData = data;
        }
    }
}
