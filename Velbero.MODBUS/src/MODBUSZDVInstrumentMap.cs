using System;
using System.Collections;
using System.IO;

namespace Velbero.MODBUS
{
	/// <summary>
	/// One value packed in the registers of a type-204 reading, and the transmitter address it
	/// is sent on as (0 = skip the value).
	/// </summary>
	public class MODBUSZDVSingleInstrumentMapEntry
	{
		public RegisterDataType	RegisterType;
		public int				TransmitterAddress;
	}

	/// <summary>
	/// Splits the registers of a MODBUS device reading into single values. Read once from
	/// "\Storage Card\Velbero\Modbus\MODBUSZDVInstrument.map": lines
	/// "sourceTransmitterId,RegisterDataType,targetTransmitterAddress" in register order, e.g.
	/// "9001,Int16,9101". Lines that do not parse are skipped.
	/// </summary>
	public class MODBUSZDVInstrumentMap
	{
		private const string MapFilePath = @"\Storage Card\Velbero\Modbus\MODBUSZDVInstrument.map";

		private static Hashtable mMap;

		/// <summary>
		/// Returns the entries for a source transmitter in register order, or null if it has none.
		/// </summary>
		public static MODBUSZDVSingleInstrumentMapEntry[] GetNestedTransmitterIDsByTransmitterID(int id)
		{
			lock(typeof(MODBUSZDVInstrumentMap))
			{
				if(mMap == null)
				{
					mMap = Load(MapFilePath);
				}
			}

			ArrayList entries = (ArrayList)mMap[id];

			return (entries == null) ? null : (MODBUSZDVSingleInstrumentMapEntry[])entries.ToArray(typeof(MODBUSZDVSingleInstrumentMapEntry));
		}

		private static Hashtable Load(string filePath)
		{
			Hashtable map = new Hashtable();

			if(File.Exists(filePath) == false)
			{
				return map;
			}

			foreach(string line in File.ReadAllLines(filePath))
			{
				try
				{
					string[] fields = line.Split(',');
					int id = int.Parse(fields[0].Trim());
					MODBUSZDVSingleInstrumentMapEntry entry = new MODBUSZDVSingleInstrumentMapEntry();

					entry.RegisterType = (RegisterDataType)Enum.Parse(typeof(RegisterDataType), fields[1].Trim(), true);
					entry.TransmitterAddress = int.Parse(fields[2].Trim());

					if(map[id] == null)
					{
						map[id] = new ArrayList();
					}

					((ArrayList)map[id]).Add(entry);
				}
				catch
				{}
			}

			return map;
		}
	}
}
