/*
 * Sets the device clock through the native SetSystemTime call, from a DateTime or from a
 * slash-separated string parsed into one. The string overload returns false on a wrong prefix, too
 * few fields, non-numeric parts or an impossible date, because it catches every exception.
 */
using System;
using System.Runtime.InteropServices;

namespace Velbero.FT.Zystem
{
	/// <summary>
	/// Summary description for SystemTimeController.
	/// </summary>
	public class SystemTimeController
	{
		public SystemTimeController()
		{
		}

		/// <summary>
		/// SetSystemTime takes UTC. The DateTime's fields are copied without checking or converting
		/// its Kind, so the caller must pass a UTC value.
		/// </summary>
		public static bool SetFTSystemTime(DateTime date)
		{
			SYSTEMTIME sys;
			sys.year = (short)date.Year;
			sys.month = (short)date.Month;
			sys.day = (short) date.Day;
			sys.dayOfWeek = (short) date.DayOfWeek;
			sys.hour = (short) date.Hour;
			sys.minute = (short) date.Minute;
			sys.second = (short) date.Second;
			sys.milliseconds = (short) date.Millisecond;
			return SetSystemTime(ref sys);
		}

		public static bool SetFTSystemTime(string utcstring)
		{
			string[] DateArray;
			char[] spliter = "/".ToCharArray();

			try
			{
				DateArray = utcstring.Split(spliter);

				if(DateArray[0].CompareTo("UTCTIME")==0)
				{
					int year = int.Parse(DateArray[1]);
					int month = int.Parse(DateArray[2]);
					int day = int.Parse(DateArray[3]);
					int hour = int.Parse(DateArray[4]);
					int minute = int.Parse(DateArray[5]);
					int second = int.Parse(DateArray[6]);

					DateTime utcTime = new DateTime(year,month,day,hour,minute,second);
						
					return SetFTSystemTime(utcTime);
				}
				return false;
			}
			catch
			{
				return false;
			}
		}

		[DllImport("coredll.dll", EntryPoint = "SetSystemTime", SetLastError = true)]
		static extern bool SetSystemTime(ref SYSTEMTIME time);

 			/// <summary>
 			/// The field order matches the native SYSTEMTIME layout, which is read by position, so
 			/// reordering the fields would set the wrong date parts.
 			/// </summary>
 			private struct SYSTEMTIME
			{
				public short year;
				public short month;
				public short dayOfWeek;
				public short day;
				public short hour;
				public short minute;
				public short second;
				public short milliseconds;
			}
		
	}
}
