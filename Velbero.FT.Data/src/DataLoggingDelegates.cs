using System;

namespace Velbero.FT.Data
{
    #region DowntimeReadingTransmitEventHandler

    public delegate void DowntimeReadingTransmitEventHandler(object sender, DowntimeReadingTransmitEventArgs e);

    /// <summary>
    /// One logged reading to be sent again after a loss of connection. The type is the first byte
    /// of the raw reading.
    /// </summary>
    public class DowntimeReadingTransmitEventArgs : EventArgs
    {
        public short TransmitterType;
        public byte[] TransmitterData;

        public DowntimeReadingTransmitEventArgs(short type, byte[] data)
        {
            TransmitterType = type;
            TransmitterData = data;
        }
    }

    #endregion

    #region DowntimeDataTransmittedEventHandler

    public delegate void DowntimeDataTransmittedEventHandler(object sender, EventArgs e);

    #endregion
}
