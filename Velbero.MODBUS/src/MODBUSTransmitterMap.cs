using System;
using System.Collections;
using System.IO;

namespace Velbero.MODBUS
{
	/// <summary>
	/// Links transmitter ids to the first MODBUS register of their values. The file has one
	/// "transmitterId,register" line per transmitter, e.g. "1001,40001". Lines that do not parse
	/// are skipped; the first line for an id wins.
	/// </summary>
	public class MODBUSTransmitterMap
	{
		private Hashtable mMap;

		public MODBUSTransmitterMap(string filePath)
		{
			mMap = new Hashtable();

			if(File.Exists(filePath) == false)
			{
				return;
			}

			foreach(string line in File.ReadAllLines(filePath))
			{
				string[] fields = line.Split(',');
				int id, reg;

				if(fields.Length >= 2 && int.TryParse(fields[0].Trim(), out id) && int.TryParse(fields[1].Trim(), out reg) && mMap.ContainsKey(id) == false)
				{
					mMap.Add(id, reg);
				}
			}
		}

		public void Dispose()
		{
			mMap.Clear();
		}

		/// <summary>
		/// Returns the register linked to the transmitter, or -1 if it has none.
		/// </summary>
		public int GetMODBUSRegFromTransmitterID(int id)
		{
			object reg = mMap[id];

			return (reg == null) ? -1 : (int)reg;
		}
	}
}
