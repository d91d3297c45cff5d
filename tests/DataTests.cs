using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Velbero.FT.Data;
using Xunit;

namespace Velbero.Tests
{
    [Collection("Storage Card")]
    public class DataTests : IDisposable
    {
        const string DATA_DIR = "/Storage Card/Velbero/Logs/Data";
        const string MARKER = "/Storage Card/Velbero/connlost.dat";

        public DataTests()
        {
            Clean();
        }

        public void Dispose()
        {
            Clean();
            foreach (string dir in new[] { DATA_DIR, "/Storage Card/Velbero/Logs", "/Storage Card/Velbero", "/Storage Card" })
            {
                try { Directory.Delete(dir); } catch { }
            }
        }

        static void Clean()
        {
            if (Directory.Exists(DATA_DIR))
                foreach (string f in Directory.GetFiles(DATA_DIR, "*.dat")) File.Delete(f);
            File.Delete(MARKER);
        }

        static List<byte[]> Resend(DateTime from, DateTime to, out int doneCount)
        {
            List<byte[]> sent = new List<byte[]>();
            int done = 0;
            ManualResetEvent finished = new ManualResetEvent(false);
            DataLoggingController logger = new DataLoggingController();
            logger.DowntimeReadingTransmit += (s, e) => { Assert.Equal(e.TransmitterData[0], e.TransmitterType); sent.Add(e.TransmitterData); };
            logger.DowntimeDataTransmitted += (s, e) => { Interlocked.Increment(ref done); finished.Set(); };
            logger.TransmitDowntimeData(from, to);
            Assert.True(finished.WaitOne(5000));
            Thread.Sleep(200);
            doneCount = done;
            return sent;
        }

        [Fact]
        public void ResendsOnlyTheLoggedWindowOldestFirstAfterARestart()
        {
            DataLoggingController before = new DataLoggingController();
            before.Start();
            before.AddReading(new byte[] { 117, 1 });
            Thread.Sleep(30);
            DateTime lost = DateTime.UtcNow;
            Thread.Sleep(30);
            before.AddReading(new byte[] { 129, 2 });
            before.AddReading(new byte[] { 117, 3 });
            Thread.Sleep(30);
            DateTime now = DateTime.UtcNow;
            Thread.Sleep(30);
            before.AddReading(new byte[] { 117, 4 });

            int done;
            List<byte[]> sent = Resend(lost, now, out done);
            Assert.Equal(new[] { new byte[] { 129, 2 }, new byte[] { 117, 3 } }, sent);
            Assert.Equal(1, done);

            Assert.Empty(Resend(now.AddDays(-3), now.AddDays(-2), out done));
            Assert.Equal(1, done);
        }

        [Fact]
        public void MarkerKeepsTheEarliestLossUntilDeleted()
        {
            Directory.CreateDirectory(DATA_DIR);
            Assert.False(ConnectionLostTimeFile.Exists());
            Assert.Equal(DateTime.MinValue, ConnectionLostTimeFile.Read());

            DateTime lost = DateTime.UtcNow.AddMinutes(-1);
            ConnectionLostTimeFile.Create(lost);
            ConnectionLostTimeFile.Create(lost.AddMinutes(5));
            Assert.True(File.Exists(MARKER));
            Assert.Equal(lost, ConnectionLostTimeFile.Read());

            ConnectionLostTimeFile.Delete();
            Assert.False(ConnectionLostTimeFile.Exists());

            File.WriteAllBytes(MARKER, new byte[] { 1, 2 });
            Assert.Equal(DateTime.MinValue, ConnectionLostTimeFile.Read());
        }

        [Fact]
        public void ConsolidationMovesReadingsLoggedAheadOfTheMasterClock()
        {
            DataLoggingController logger = new DataLoggingController();
            logger.Start();
            logger.AddReading(new byte[] { 130, 7 });
            DateTime master = DateTime.UtcNow.AddDays(-1);

            logger.ConsolidateLogFiles(master);

            int done;
            Assert.Empty(Resend(DateTime.UtcNow.Date, DateTime.UtcNow, out done));
            Assert.Equal(new[] { new byte[] { 130, 7 } }, Resend(master.AddSeconds(-1), master.AddSeconds(1), out done));
        }
    }
}
