using System;
using System.Collections;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Velbero.FT
{
    public class FTDebug
    {
        private static string DEBUG_FILE_PATH = "\\Storage Card\\Velbero\\DebugInfo.txt";

        private static StreamWriter mWriter;

        private static Queue mMessageList = Queue.Synchronized(new Queue());

        /// <summary>
        /// Static fields initialize in textual order, so FlushInterval is still 0 here and this
        /// first one-shot timer fires at once. Each run then re-arms this same timer.
        /// </summary>
        private static Timer mFlushTimer = new Timer(FlushToFile, null, FlushInterval, -1);

        public static bool IsConsoleOutput = true;

        private static bool mIsFileOutput = true;

        public static bool IsFileOutput
        {
            get
            {
                return mIsFileOutput;
            }

            set
            {
                // Setting the property always resets the interval to 30 seconds (30 * 1000 ms) and
                // re-arms the one flush timer with it.
                FlushInterval = 30 * 1000;
                mIsFileOutput = value;
                mFlushTimer.Change(FlushInterval, -1);
            }
        }

        public static int FlushInterval;

        public static void WriteLine(string pMessage)
        {
            try
            {
                string message = DateTime.UtcNow.ToString() + " : " + pMessage;

                if (IsConsoleOutput)
                {
                    Console.WriteLine(message);
                }

                if (IsFileOutput)
                {
                    // Messages are only queued here. The file is written later, when the timer
                    // runs FlushToFile.
                    mMessageList.Enqueue(message);                    
                }
            }
            catch
            {
            }
        }

        public static void FlushToFile()
        {
            FlushToFile(null);
        }

        /// <summary>
        /// The period of -1 makes the timer fire once, so every path must re-arm it to keep
        /// flushing. One flush runs at a time, whether from the timer or from FlushToFile().
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private static void FlushToFile(object state)
        {
            if (!IsFileOutput || mMessageList.Count == 0)
            {
                mFlushTimer.Change(FlushInterval, -1);
                return;
            }

            try
            {
                // Appends to the file rather than overwriting it, so earlier runs' messages are
                // kept.
                mWriter = new StreamWriter(DEBUG_FILE_PATH, true);

                while (mMessageList.Count > 0)
                {
                    mWriter.WriteLine(mMessageList.Dequeue()); 
                }
                 
                mWriter.Flush();
            }
            catch (Exception)
            {
            }
            finally
            {
                if (mWriter != null)
                {
                    mWriter.Close();                    
                }

                mFlushTimer.Change(FlushInterval, -1);
            }
        }
    }
}
