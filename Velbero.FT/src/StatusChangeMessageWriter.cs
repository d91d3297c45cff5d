/*
 * Turns a FieldTransceiverStatus and a timestamp into one readable status line. The static
 * overloads store their arguments in static fields, then call the instance ToString on the single
 * shared instance. That method switches on the stored status and puts the time in front of a fixed
 * phrase. Statuses with no phrase give an empty string.
 */
using System;

namespace Velbero.FT
{
    /// <summary>
    /// Turns a status value and its time into a single display line. Every public entry point
    /// writes shared static fields and then formats them through one shared instance, under a
    /// lock on that instance, so two threads calling at once each get their own status and time.
    /// </summary>
    public class StatusChangeMessageWriter
    {
        private static short mCount;

        /// <summary>
        /// Used both as the lock object and as the formatter; the static constructor creates it, so
        /// it exists before any static call.
        /// </summary>
        private static StatusChangeMessageWriter sw;
        /// <summary>
        /// Shared by all callers; the value is only meaningful between the store and the format
        /// call inside the lock.
        /// </summary>
        private static FieldTransceiverStatus mStatus;

        private static DateTime mTime;
        static StatusChangeMessageWriter()
        {
            sw = new StatusChangeMessageWriter();
        }

        /// <summary>
        /// Result is the time in the current culture's long time format, a space, then a fixed
        /// phrase. For example, 14:05:09 with ConnectionLost gives "14:05:09 Connection with
        /// Velbero server lost" under an English culture.
        /// </summary>
        public static string ToString(FieldTransceiverStatus status, DateTime time)
        {
            lock (sw)
            {
                mStatus = status;
                mTime = time;

                return sw.ToString();
            }
        }

        /// <summary>
        /// Also stores count, but the text built by ToString does not include it, so for the same
        /// status and time this returns the same string as the two-argument overload.
        /// </summary>
        public static string ToString(FieldTransceiverStatus status, DateTime time, short count)
        {
            lock (sw)
            {
                mStatus = status;
                mTime = time;
                mCount = count;

                return sw.ToString();
            }
        }
        /// <summary>
        /// Reads static fields, not per-instance state, so calling it directly on any instance
        /// returns the line for whatever status and time the last static call stored, and does so
        /// without taking the lock.
        /// </summary>
        public override string ToString()
        {
            switch (mStatus)
            {
                // The time is formatted as given, with no time-zone conversion;
                // DataReceiptController passes DateTime.UtcNow, so its lines show UTC time of day.
                case (FieldTransceiverStatus.DowntimeDataTransmitted):
                    {
                        return mTime.ToLongTimeString() + " Downtime data transmitted";
                    }
                case (FieldTransceiverStatus.SendingDowntimeData):
                    {
                        return mTime.ToLongTimeString() + " Transmitting downtime data";
                    }
                case (FieldTransceiverStatus.DisablingDiagnosticController):
                    {
                        return mTime.ToLongTimeString() + " Disabling FT diagnostic controller";
                    }
                case (FieldTransceiverStatus.ResumeFromPowerSaveMode):
                    {
                        return mTime.ToLongTimeString() + " Resuming from Powersave Mode";
                    }
                case (FieldTransceiverStatus.AnalogOutputDeviceEnabled):
                    {
                        return mTime.ToLongTimeString() + " Enabling Analog output controller";
                    }
                case (FieldTransceiverStatus.AnalogChannelSet):
                    {
                        return mTime.ToLongTimeString() + " Analog output channel set";
                    }
                case (FieldTransceiverStatus.ConnectionLost):
                    {
                        return mTime.ToLongTimeString() + " Connection with Velbero server lost";
                    }
                case (FieldTransceiverStatus.AssessingSignalStrength):
                    {
                        return mTime.ToLongTimeString() + " Calculating RSSI signal strength.";
                    }
                case (FieldTransceiverStatus.AttemptingToConnect):
                    {
                        return mTime.ToLongTimeString() + " Connecting to Velbero Listener.";
                    }
                case (FieldTransceiverStatus.AwaitingData):
                    {
                        return mTime.ToLongTimeString() + " Awaiting instrument data.";
                    }
                case (FieldTransceiverStatus.SystemTimeRequested):
                    {
                        return mTime.ToLongTimeString() + " Requesting system master time.";
                    }
                case (FieldTransceiverStatus.CheckingForBufferedData):
                    {
                        return mTime.ToLongTimeString() + " Checking for buffered data after reconnection.";
                    }
                case (FieldTransceiverStatus.EnteringPowerSaveMode):
                    {
                        return mTime.ToLongTimeString() + " Entering Powersave Mode.";
                    }
                case (FieldTransceiverStatus.SendingData):
                    {
                        return mTime.ToLongTimeString() + " Sending data packet to transmit queue.";
                    }
                case (FieldTransceiverStatus.SendingDeviceName):
                    {
                        return mTime.ToLongTimeString() + " Sending device name.";
                    }
                case (FieldTransceiverStatus.SendingEventLog):
                    {
                        return mTime.ToLongTimeString() + " Sending event log details.";
                    }
                case (FieldTransceiverStatus.Startup):
                    {
                        return mTime.ToLongTimeString() + " System starting up.";
                    }
                case (FieldTransceiverStatus.SuccessfullyConnected):
                    {
                        return mTime.ToLongTimeString() + " Connection to Velbero Listener successful";
                    }
                case (FieldTransceiverStatus.SuccessfullySentData):
                    {
                        return mTime.ToLongTimeString() + " Data successfully sent.";
                    }
                case (FieldTransceiverStatus.SuccessfullySentDeviceName):
                    {
                        return mTime.ToLongTimeString() + " Device name successfully sent.";
                    }
                case (FieldTransceiverStatus.SynchronizingTime):
                    {
                        return mTime.ToLongTimeString() + " Synchronising time, please wait.";
                    }
                case (FieldTransceiverStatus.SystemTimeUpdated):
                    {
                        return mTime.ToLongTimeString() + " System time updated.";
                    }
                case (FieldTransceiverStatus.ConnectionConfirmed):
                    {
                        return mTime.ToLongTimeString() + " Connection confirmed.";
                    }
                case (FieldTransceiverStatus.CheckingBatteryVoltages):
                    {
                        return mTime.ToLongTimeString() + " Checking battery voltage.";
                    }
                case (FieldTransceiverStatus.TransmissionModemDisconnected):
                    {
                        return mTime.ToLongTimeString() + " Transmission modem disconnected.";
                    }
                case (FieldTransceiverStatus.TransmissionModemConnectionConfirmed):
                    {
                        return mTime.ToLongTimeString() + " Transmission modem connection confirmed.";
                    }
                case (FieldTransceiverStatus.EthernetConnectionConfirmed):
                    {
                        return mTime.ToLongTimeString() + " Ethernet connection confirmed.";
                    }
                case (FieldTransceiverStatus.EthernetDisconnected):
                    {
                        return mTime.ToLongTimeString() + " Ethernet disconnected.";
                    }
                case (FieldTransceiverStatus.StartingLDReceiveModem):
                    {
                        return mTime.ToLongTimeString() + " Long distance receive modem started";
                    }
                // The member is named StartingUniversalModem, but the text reports the RTCom modem as
                // already started.
                case (FieldTransceiverStatus.StartingUniversalModem):
                    {
                        return mTime.ToLongTimeString() + " RTCom modem started";
                    }
                case (FieldTransceiverStatus.StartingModbusSlave):
                    {
                        return mTime.ToLongTimeString() + " Starting MODBUS Slave";
                    }
                case (FieldTransceiverStatus.StartedModbusSlave):
                    {
                        return mTime.ToLongTimeString() + " MODBUS Slave running";
                    }
                // This pair follows DataReceiptController, which raises StartingModbusMaster
                // before the attempt and StartedModbusMaster only once the master has started.
                case (FieldTransceiverStatus.StartingModbusMaster):
                    {
                        return mTime.ToLongTimeString() + " Starting MODBUS Master";
                    }
                case (FieldTransceiverStatus.StartedModbusMaster):
                    {
                        return mTime.ToLongTimeString() + " MODBUS Master running";
                    }
                // As with the universal modem, the Starting and Stopping diagnostic members are
                // worded as already started and already stopped.
                case (FieldTransceiverStatus.StartingDiagnosticController):
                    {
                        return mTime.ToLongTimeString() + " Diagnostic controller started";
                    }
                case (FieldTransceiverStatus.StoppingDiagnosticController):
                    {
                        return mTime.ToLongTimeString() + " Diagnostic controller stopped";
                    }
                case (FieldTransceiverStatus.TryingToConnectToVelberoGateway):
                    {
                        return mTime.ToLongTimeString() + " Trying to connect to Velbero server";
                    }
                // Any status without a case, for example ConnectionConfirmationSent raised by
                // DataReceiptController, gives an empty string rather than the time alone.
                default:
                    {
                        return string.Empty;
                    }
            }
        }
    }
}
