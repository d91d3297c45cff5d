using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Threading;

namespace Velbero.FT.Data
{
    /// <summary>
    /// Logs every reading, as given, to one file per UTC day under \Storage Card\Velbero\Logs\Data\
    /// and, after a loss of connection, hands the readings logged since the loss back for resending.
    /// A record is the UTC ticks when logged (Int64), the length (Int16) and the raw reading.
    /// </summary>
    public class DataLoggingController
    {
        #region Event Handlers

        public event DowntimeReadingTransmitEventHandler DowntimeReadingTransmit;
        protected virtual void OnDowntimeReadingTransmit(DowntimeReadingTransmitEventArgs e)
        {
            if (DowntimeReadingTransmit != null)
            {
                DowntimeReadingTransmit(this, e);
            }
        }

        public event DowntimeDataTransmittedEventHandler DowntimeDataTransmitted;
        protected virtual void OnDowntimeDataTransmitted(EventArgs e)
        {
            if (DowntimeDataTransmitted != null)
            {
                DowntimeDataTransmitted(this, e);
            }
        }

        #endregion
        #region Member Variables

        const string LOG_DIRECTORY = "\\Storage Card\\Velbero\\Logs\\Data\\";
        const string FILE_DATE_FORMAT = "yyyyMMdd";
        const string FILE_EXTENSION = ".dat";

        // The pause between resent readings, as between live readings.
        const int RESEND_INTERVAL = 50;

        public bool IsDataLogRequired = false;
        public bool IsDataBufferRequired = false;
        public bool IsGateway = false;
        public bool IsCurrentlyConnected = false;
        public bool TransferringDowntimeData = false;

        // Serialises file access; resends run one after another.
        private static object mFileLock = new object();
        private static object mResendLock = new object();

        #endregion

        public DataLoggingController()
        {
        }

        #region Public Methods

        public bool DataLoggingRequired
        {
            get
            {
                return IsDataLogRequired || IsDataBufferRequired;
            }
        }

        public void Start()
        {
            try
            {
                Directory.CreateDirectory(LOG_DIRECTORY);
            }
            catch { }
        }

        public void AddReading(byte[] reading)
        {
            if (reading == null || reading.Length == 0)
            {
                return;
            }

            lock (mFileLock)
            {
                Directory.CreateDirectory(LOG_DIRECTORY);
                DateTime now = DateTime.UtcNow;
                ArrayList records = new ArrayList();
                records.Add(new LogRecord(now.Ticks, reading));
                WriteRecords(now, records);
            }
        }

        /// <summary>
        /// Called once the clock is set from the master. Day files dated after now were written under
        /// a clock that ran ahead: their readings move into now's file, logged as at now.
        /// </summary>
        public void ConsolidateLogFiles(DateTime now)
        {
            try
            {
                lock (mFileLock)
                {
                    foreach (string file in Directory.GetFiles(LOG_DIRECTORY, "*" + FILE_EXTENSION))
                    {
                        DateTime day;
                        if (!TryGetFileDate(file, out day) || day <= now.Date)
                        {
                            continue;
                        }

                        ArrayList records = ReadRecords(file);
                        foreach (LogRecord record in records)
                        {
                            record.Ticks = now.Ticks;
                        }

                        WriteRecords(now, records);
                        File.Delete(file);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Resends, on a thread of its own, the readings logged from 'from' to 'to' (UTC), oldest
        /// first, and then raises DowntimeDataTransmitted once.
        /// </summary>
        public void TransmitDowntimeData(DateTime from, DateTime to)
        {
            Thread resend = new Thread(new ParameterizedThreadStart(TransmitDowntimeReadings));
            resend.IsBackground = true;
            resend.Start(new DateTime[] { from, to });
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The thread method of TransmitDowntimeData; period holds from and to.
        /// </summary>
        private void TransmitDowntimeReadings(object period)
        {
            DateTime from = ((DateTime[])period)[0];
            DateTime to = ((DateTime[])period)[1];

            lock (mResendLock)
            {
                ArrayList readings = new ArrayList();

                try
                {
                    lock (mFileLock)
                    {
                        foreach (string file in Directory.GetFiles(LOG_DIRECTORY, "*" + FILE_EXTENSION))
                        {
                            DateTime day;
                            if (TryGetFileDate(file, out day) && day >= from.Date && day <= to.Date)
                            {
                                foreach (LogRecord record in ReadRecords(file))
                                {
                                    if (record.Ticks >= from.Ticks && record.Ticks <= to.Ticks)
                                    {
                                        record.Order = readings.Count;
                                        readings.Add(record);
                                    }
                                }
                            }
                        }
                    }

                    // Readings logged in the same tick keep their order.
                    readings.Sort(new LogRecordComparer());

                    foreach (LogRecord reading in readings)
                    {
                        try
                        {
                            OnDowntimeReadingTransmit(new DowntimeReadingTransmitEventArgs(reading.Reading[0], reading.Reading));
                        }
                        catch { }

                        Thread.Sleep(RESEND_INTERVAL);
                    }
                }
                catch { }

                OnDowntimeDataTransmitted(EventArgs.Empty);
            }
        }

        private static bool TryGetFileDate(string file, out DateTime day)
        {
            return DateTime.TryParseExact(Path.GetFileNameWithoutExtension(file), FILE_DATE_FORMAT,
                CultureInfo.InvariantCulture, DateTimeStyles.None, out day);
        }

        private static string GetFileName(DateTime day)
        {
            return LOG_DIRECTORY + day.ToString(FILE_DATE_FORMAT, CultureInfo.InvariantCulture) + FILE_EXTENSION;
        }

        private static void WriteRecords(DateTime day, ArrayList records)
        {
            using (BinaryWriter bw = new BinaryWriter(new FileStream(GetFileName(day), FileMode.Append, FileAccess.Write)))
            {
                foreach (LogRecord record in records)
                {
                    bw.Write(record.Ticks);
                    bw.Write((short)record.Reading.Length);
                    bw.Write(record.Reading);
                }
            }
        }

        /// <summary>
        /// A record cut short by a power loss ends the file.
        /// </summary>
        private static ArrayList ReadRecords(string file)
        {
            ArrayList records = new ArrayList();

            using (BinaryReader br = new BinaryReader(new FileStream(file, FileMode.Open, FileAccess.Read)))
            {
                long length = br.BaseStream.Length;

                while (br.BaseStream.Position + 10 <= length)
                {
                    long ticks = br.ReadInt64();
                    short count = br.ReadInt16();
                    if (count <= 0 || br.BaseStream.Position + count > length)
                    {
                        break;
                    }
                    records.Add(new LogRecord(ticks, br.ReadBytes(count)));
                }
            }

            return records;
        }

        #endregion

        #region Private Classes

        /// <summary>
        /// One logged reading; Order is its place among the readings to resend, for equal Ticks.
        /// </summary>
        private class LogRecord
        {
            public long Ticks;
            public byte[] Reading;
            public int Order;

            public LogRecord(long ticks, byte[] reading)
            {
                Ticks = ticks;
                Reading = reading;
            }
        }

        /// <summary>
        /// Orders records by Ticks, then by Order.
        /// </summary>
        private class LogRecordComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                LogRecord a = (LogRecord)x;
                LogRecord b = (LogRecord)y;

                if (a.Ticks != b.Ticks)
                {
                    return a.Ticks.CompareTo(b.Ticks);
                }
                return a.Order.CompareTo(b.Order);
            }
        }

        #endregion
    }
}
