using System;
using System.Collections;
using System.IO;

namespace Velbero.FT.Analog.Output
{
	/// <summary>
	/// One entry in the analog output map file.
	/// </summary>
	internal class TransmitterAnalogOutputMapItem
	{
		public int TransmitterAddress;
		public float MinValue;
		public float MaxValue;
		public string BoardAddress;
		public short AOChannel;
		public float DefaultVoltage;

		public TransmitterAnalogOutputMapItem(string[] values)
		{
			// Column order: transmitter, min, max, board, channel, default volts; a short line or
			// bad number throws.
			TransmitterAddress = int.Parse(values[0]);
			MinValue = float.Parse(values[1]);
			MaxValue = float.Parse(values[2]);
			BoardAddress = values[3];
			AOChannel = short.Parse(values[4]);
			DefaultVoltage = float.Parse(values[5]);
		}
	}

	/// <summary>
	/// Summary description for TransmitterAO.
	/// </summary>
	internal class TransmitterAnalogOutputMap
	{
		public ArrayList Transmitters;

		public TransmitterAnalogOutputMap(string path)
		{
			Transmitters = new ArrayList();

			// A missing file leaves the list empty, so no channels are started.
			if (File.Exists(path))
			{
				StreamReader sr = new StreamReader(path);
				Read(ref sr);
				sr.Close();
			}
		}

		private void Read(ref StreamReader sr)
		{
			string line = null;
			try
			{
				// A bad line is skipped; the entries before and after it are kept.
				while (sr.Peek() != -1)
				{
					// get the value as we read along
					line = sr.ReadLine();
					string[] values = ProcessLine(line);

					if (values != null)
					{
						try
						{
							TransmitterAnalogOutputMapItem item = new TransmitterAnalogOutputMapItem(values);
							Transmitters.Add(item);
						}
						catch
						{
						}
					}
				}
			}
			catch
			{
			}
		}

		private string[] ProcessLine(string line)
		{
			try
			{
				// Only a completely empty line is skipped; a whitespace line still reaches the
				// item constructor and fails there.
				if (line.CompareTo(String.Empty) != 0)
				{
					char[] delimit = new char[] {','};
					string[] values = new string[6];

					// Split returns as many fields as the line holds, not six.
					values = line.Split(delimit);
					return values;
				}
				else
				{
					return null;
				}

			}
			catch
			{
				return null;
			}
		}
	}
}
