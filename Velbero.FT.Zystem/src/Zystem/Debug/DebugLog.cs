using System.IO;

namespace Velbero.FT.Zystem.Debug
{
	/// <summary>
	/// Net CF debug logger
	/// </summary>
	public class DebugLog
	{
		public static bool IsOpen;
		protected static StreamWriter mFile;

		/// <summary>
		/// Opens the log once per process; an existing file is appended to, otherwise a new one is
		/// created, so the log keeps growing across restarts.
		/// </summary>
		static DebugLog()
		{
			System.IO.StreamWriter writer;

			if (System.IO.File.Exists("\\Storage Card\\Velbero\\Logs\\Debug.lst"))
				writer = new System.IO.StreamWriter("\\Storage Card\\Velbero\\Logs\\Debug.lst", true);
			else
				writer = new System.IO.StreamWriter("\\Storage Card\\Velbero\\Logs\\Debug.lst", false);
			mFile = writer;
		}

		public static void Write(string debugmessage)
		{
			// Serializes writers from several threads on the one shared stream.
			lock (mFile)
			{
				mFile.WriteLine(debugmessage);
			}
		}

		public static void Close()
		{
			// Taken under the writers' lock, so no Write is left halfway on a closed stream.
			lock (mFile)
			{
				mFile.Close();
				// After Close, Write fails because mFile is null.
				mFile = null;
			}
		}

	}

}
