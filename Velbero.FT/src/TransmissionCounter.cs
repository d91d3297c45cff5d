/*
 * Counts transmissions per integer id, with one counter object per id in a hashtable and updates
 * made under its lock. The table is static but is built in the constructor, so each new instance
 * replaces the table that all instances share.
 */
using System;
using System.Collections;

namespace Velbero.FT
{
	public class TransmissionCounter
	{
		private static Hashtable mHash;
		private string mDir;

		public TransmissionCounter(string dir)
		{
			mHash = new Hashtable();
			mDir = dir;
		}

		public void Dispose()
		{
			mHash.Clear();
			mHash = null;
		}

		/// <summary>
		/// The first call for an id returns 1 and the next returns 2. Any exception returns 0,
		/// including calls made after Dispose has nulled the table.
		/// </summary>
		public int GetNewTransmissionCount
			(int id)
		{
			InstrumentTransmissionCount counter;
			try
			{
				lock (mHash.SyncRoot)
				{
					if (mHash.Contains(id))
					{
						counter = (InstrumentTransmissionCount)mHash[id];
						counter.NoTransmissions++;
					}
					else
					{
						counter = new InstrumentTransmissionCount(id, 1);
						mHash.Add(id, counter);
					}
				}

				return counter.NoTransmissions;
			}
			catch { return 0; }
		}

		private class InstrumentTransmissionCount
		{
			public int Address;
			public int NoTransmissions = 1;

			public InstrumentTransmissionCount(int id)
			{
				Address = id;
			}

			public InstrumentTransmissionCount(int id, int count)
			{
				Address = id;
				NoTransmissions = count;
			}
		}
	}
}
