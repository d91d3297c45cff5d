using System;
using System.Collections.Generic;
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
                WriteRecords(now, new List<KeyValuePair<long, byte[]>> { new KeyValuePair<long, byte[]>(now.Ticks, reading) });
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

                        List<KeyValuePair<long, byte[]>> records = ReadRecords(file);
                        for (int i = 0; i < records.Count; i++)
                        {
                            records[i] = new KeyValuePair<long, byte[]>(now.Ticks, records[i].Value);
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
            Thread resend = new Thread(delegate() { TransmitDowntimeReadings(from, to); });
            resend.IsBackground = true;
            resend.Start();
        }

        #endregion

        #region Private Methods

        private void TransmitDowntimeReadings(DateTime from, DateTime to)
        {
            lock (mResendLock)
            {
                List<KeyValuePair<long, byte[]>> readings = new List<KeyValuePair<long, byte[]>>();

                try
                {
                    lock (mFileLock)
                    {
                        foreach (string file in Directory.GetFiles(LOG_DIRECTORY, "*" + FILE_EXTENSION))
                        {
                            DateTime day;
                            if (TryGetFileDate(file, out day) && day >= from.Date && day <= to.Date)
                            {
                                foreach (KeyValuePair<long, byte[]> record in ReadRecords(file))
                                {
                                    if (record.Key >= from.Ticks && record.Key <= to.Ticks)
                                    {
                                        readings.Add(record);
                                    }
                                }
                            }
                        }
                    }

                    // Stable sort, so readings logged in the same tick keep their order.
                    readings = new List<KeyValuePair<long, byte[]>>(System.Linq.Enumerable.OrderBy(readings, r => r.Key));

                    foreach (KeyValuePair<long, byte[]> reading in readings)
                    {
                        try
                        {
                            OnDowntimeReadingTransmit(new DowntimeReadingTransmitEventArgs(reading.Value[0], reading.Value));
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

        private static void WriteRecords(DateTime day, List<KeyValuePair<long, byte[]>> records)
        {
            using (BinaryWriter bw = new BinaryWriter(new FileStream(GetFileName(day), FileMode.Append, FileAccess.Write)))
            {
                foreach (KeyValuePair<long, byte[]> record in records)
                {
                    bw.Write(record.Key);
                    bw.Write((short)record.Value.Length);
                    bw.Write(record.Value);
                }
            }
        }

        /// <summary>
        /// A record cut short by a power loss ends the file.
        /// </summary>
        private static List<KeyValuePair<long, byte[]>> ReadRecords(string file)
        {
            List<KeyValuePair<long, byte[]>> records = new List<KeyValuePair<long, byte[]>>();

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
                    records.Add(new KeyValuePair<long, byte[]>(ticks, br.ReadBytes(count)));
                }
            }

            return records;
        }

        #endregion
    }
}
