using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Text;

namespace Velbero.FT.Manager
{
	public class Process
	{
		//The dlls to import (toolhelp32)
		[DllImport( "toolhelp.dll" )]
        public static extern IntPtr CreateToolhelp32Snapshot( uint flags, uint processid );

		[DllImport( "toolhelp.dll" )]
		public static extern int CloseToolhelp32Snapshot(IntPtr handle);

		[DllImport( "toolhelp.dll" )]
		public static extern int Process32First(IntPtr handle, byte[] pe);

		[DllImport( "toolhelp.dll" )]
		public static extern int Process32Next(IntPtr handle, byte[] pe);

		//kill process dlls
		[DllImport("coredll.dll")]
		private static extern IntPtr OpenProcess(int flags, bool fInherit, int PID);

		[DllImport("coredll.dll")]
		private static extern bool TerminateProcess(IntPtr hProcess, uint ExitCode);

		[DllImport("coredll.dll")]
		private static extern bool CloseHandle(IntPtr handle);

		//constants
		private const int TH32CS_SNAPPROCESS = 0x02;
		private const int PROCESS_TERMINATE		= 0x0001;
		private const int INVALID_HANDLE_VALUE = -1;


		#region PROCESSENTRY32
		/// <summary>
		/// this class describes information about a process that
		/// is returned by the Process32 first and Process32Next
		/// API calls
		/// </summary>
		private class PROCESSENTRY32
		{
			private const int SizeOffset	= 0;
			private const int UsageOffset	= 4;
			private const int ProcessIDOffset = 8;
			private const int DefaultHeapIDOffset = 12;
			private const int ModuleIDOffset = 16;
			private const int ThreadsOffset = 20;
			private const int ParentProcessIDOffset = 24;
			private const int PriClassBaseOffset = 28;
			private const int dwFlagsOffset = 32;
			private const int ExeFileOffset = 36;
			private const int MemoryBaseOffset = 556;
			private const int AccessKeyOffset = 560;
			private const int Size = 564;
			private const int MAX_PATH = 260;

			public uint dwSize;
			public uint cntUsage;
			public uint th32ProcessID;
			public uint th32DefaultHeapID;
			public uint th32ModuleID;
			public uint cntThreads;
			public uint th32ParentProcessID;
			public long pcPriClassBase;	
			public uint dwFlags;
			public string szExeFile;
			public uint th32MemoryBase;
			public uint th32AccessKey;

			/// <summary>
			/// new instance
			/// </summary>
			public PROCESSENTRY32()
			{

			}

			/// <summary>
			/// contsructor which parses the data
			/// </summary>
			/// <param name="aData"></param>
			public PROCESSENTRY32(byte[] aData)
			{
				//get the data
				dwSize				= GetUInt(aData, SizeOffset);
				cntUsage			= GetUInt(aData, UsageOffset);
				th32ProcessID = GetUInt(aData, ProcessIDOffset);
				th32DefaultHeapID	= GetUInt(aData, DefaultHeapIDOffset);
				th32ModuleID = GetUInt(aData, ModuleIDOffset);
				cntThreads			= GetUInt(aData, ThreadsOffset);
                th32ParentProcessID = GetUInt(aData, ParentProcessIDOffset);
                pcPriClassBase = GetUInt(aData, PriClassBaseOffset);
				dwFlags				= GetUInt(aData, dwFlagsOffset);
				szExeFile			 = GetString(aData, ExeFileOffset, MAX_PATH);
				th32MemoryBase		= GetUInt(aData, MemoryBaseOffset);
				th32AccessKey		= GetUInt(aData, AccessKeyOffset);
			}

			// Helper Method - Get an UInt from the array
			private static uint GetUInt(byte[] aData, int Offset)
			{
				return BitConverter.ToUInt32(aData, Offset);
			}

			// Helper Method - set an UInt in the array
			private static void SetUInt(byte[] aData, int Offset, int Value)
			{
				Byte[] b = BitConverter.GetBytes(Value);
				Buffer.BlockCopy(b,0,aData,Offset,b.Length);
			}

			// Helper Method - Get a UShort from the array
			private static ushort GetUShort(byte[] aData, int Offset)
			{
				return BitConverter.ToUInt16(aData, Offset);
			}

			// Helper Method - Set a UShort in the array
			private static void SetUShort(byte[] aData, int Offset, int Value)
			{
				Byte[] b = BitConverter.GetBytes((short)Value);
				Buffer.BlockCopy(b,0,aData,Offset,b.Length);
			}

			// Helper Method - Get String from the array
			private static string GetString(byte[] aData, int Offset, int Length)
			{
				return Encoding.Unicode.GetString(aData, Offset, Length);
			}

			// Helper Method - Set String in the array
			private static void SetString(byte[] aData, int Offset, string Value)
			{
				Byte[] b = Encoding.ASCII.GetBytes(Value);
				Buffer.BlockCopy(b,0,aData,Offset,b.Length);
			}

			//returns the object a s abyte array
			public byte[] ToByteArray()
			{
				byte[] Result = new byte[Size];
				SetUInt(Result, SizeOffset, Size);
				return Result;
			}

			/// <summary>
			/// Returns the process name
			/// </summary>
			public string Name
			{
				get
				{
					return szExeFile.Substring(0, szExeFile.IndexOf('\0') );
				}
			}

			/// <summary>
			/// Returns the process ID
			/// </summary>
			public ulong PID
			{
				get
				{
					return th32ProcessID;
				}
			}

			/// <summary>
			/// Returns the process base address
			/// </summary>
			public ulong BaseAddress
			{
				get
				{
					return th32MemoryBase;
				}
			}
			
			/// <summary>
			/// returns the number of threads running
			/// </summary>
			public ulong ThreadCount
			{
				get
				{
					return cntThreads;
				}
			}
		}
		#endregion

		#region private members
		private string processName;
		private IntPtr handle;
		private int threadCount;
		private int baseAddress;
		#endregion
		
		#region public properties
		/// <summary>
		/// new instance
		/// </summary>
		public Process()
		{

		}

		/// <summary>
		/// Contructor for internal use
		/// </summary>
		/// <param name="id"></param>
		/// <param name="procname"></param>
		/// <param name="threadcount"></param>
		/// <param name="baseaddress"></param>
		private Process(IntPtr id, string procname, int threadcount, int baseaddress)
		{
			handle = id;
			processName = procname;
			threadCount = threadcount;
			baseAddress = baseaddress;
		}

		/// <summary>
		/// returns the string representation of the process
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return processName;
		}

		/// <summary>
		/// returns the base address of the Proces
		/// </summary>
		public int BaseAddress
		{
			get
			{
				return baseAddress;
			}
		}

		/// <summary>
		/// returns the number of threads currently running
		/// </summary>
		public int ThreadCount
		{
			get
			{
				return threadCount;
			}
		}

		/// <summary>
		/// returns the process handle
		/// </summary>
		public IntPtr Handle
		{
			get 
			{
				return handle;
			}
		}

		/// <summary>
		/// returns the name of the Process
		/// </summary>
		public string ProcessName
		{
			get 
			{
				return processName;
			}
		}

		/// <summary>
		/// returns the base address of the Proces
		/// </summary>
		public int BaseAddess
		{
			get 
			{
				return baseAddress;
			}
		}
		#endregion	
	
		/// <summary>
		/// returns the process given the name
		/// </summary>
		/// <param name="pName"></param>
		/// <returns></returns>
		public static Process GetProcess(string pName)
		{
			//the process snapshot handle
			IntPtr hSnapshot = CreateToolhelp32Snapshot( TH32CS_SNAPPROCESS, 0 );
			
			//check we got a valid handle
			if((int)hSnapshot>0)
			{
				try
				{  
					//create a new object
					PROCESSENTRY32 original = new PROCESSENTRY32();
					//get the contents as a byte array
					byte[] b = original.ToByteArray();
					//get the first process
					int retval = Process32First(hSnapshot, b);

					while(retval == 1)
					{
						//obtain the PROCESSENTRY32 object from the byte array
						PROCESSENTRY32 info = new PROCESSENTRY32(b);

						//do the compare thing
						if(info.Name.ToUpper().Trim() == pName.ToUpper().Trim())
						{
							//create a process object
							Process process = new Process(new IntPtr((int)info.PID), info.Name, (int)info.ThreadCount, (int)info.BaseAddress);

							//close the handle
							CloseToolhelp32Snapshot( hSnapshot );

							return process;
						}

						//get the next process
						retval = Process32Next(hSnapshot, b);
					}
				}
				catch(Exception e)
				{
					//close the handle
					CloseToolhelp32Snapshot( hSnapshot );
					throw new Exception("Exception: " + e.Message);
				}
				//close the handle
				CloseToolhelp32Snapshot( hSnapshot );

			    return null;
			}
			else
				throw new Exception("Unable to create snapshot");  
            
		}

		/// <summary>
		/// Returns all the process
		/// </summary>
		/// <returns></returns>
		public static Process[] GetProcesses()
		{
			ArrayList arrayList = new ArrayList();

			//get the process snapshot handle
			IntPtr hSnapshot = CreateToolhelp32Snapshot( TH32CS_SNAPPROCESS, 0 );
			
			//check we got a valid handle
			if((int)hSnapshot>0)
			{
				try
				{  
					//create the object
					PROCESSENTRY32 original = new PROCESSENTRY32();
					//convert to a byte array
					byte[] b = original.ToByteArray();
					//get the first process
					int retval = Process32First(hSnapshot, b);

					while(retval == 1)
					{
						//get the PROCESSENTRY32 object from the byte array
						PROCESSENTRY32 info = new PROCESSENTRY32(b);

						//create the process Object
						Process process = new Process(new IntPtr((int)info.PID), info.Name, (int)info.ThreadCount, (int)info.BaseAddress);
						
						//add it to the list
					    arrayList.Add(process);

						//get the next process
					    retval = Process32Next(hSnapshot, b);
					}
				}
				catch(Exception e)
				{
					//close the handle
					CloseToolhelp32Snapshot( hSnapshot );
					throw new Exception("Exception: " + e.Message);
				}
				//close the handle 
				CloseToolhelp32Snapshot( hSnapshot );

				//return the collection as an array
				return (Process[])arrayList.ToArray(typeof(Process));
			}
			else
				throw new Exception("Unable to create snapshot");  
		}

		/// <summary>
		/// kills the allocated process
		/// </summary>
		public void Kill()
		{
			//opens the process and returns a handle
			IntPtr hProcess = OpenProcess(PROCESS_TERMINATE, false, (int)handle);
			
			//the number returned is valid then kill the process
			if(hProcess.ToInt32() != INVALID_HANDLE_VALUE)
			{
				//kill it
				TerminateProcess(hProcess, 0);
				//close the handle
				CloseHandle(hProcess);
			}
		}
	}
}
