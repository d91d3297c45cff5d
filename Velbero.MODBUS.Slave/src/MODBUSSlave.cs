using System;
using System.IO;
using System.Collections;
using System.Net.Sockets;
using System.Threading;
using Velbero.MODBUS;
using Velbero.MODBUS.Slave.Serial;
using Velbero.FT.Transmitters;
using Velbero.FT.Configuration;
using Velbero.MODBUS.Serial;

namespace Velbero.MODBUS.Slave
{
	public class MODBUSSlave
	{
		#region Member Variables

		private MODBUSTransmitterMap	mTransMap;
		private SlaveServer				mSlave;

		private string					mTransFilePath;

		private Protocol				mProtocol;
		private string					mCOMPort;

		public int						BaudRate;
		public int						DataBits;
		public Parity					Parity;
		public StopBits					StopBits;
		public bool						IsMonoTransmitterDiagnostics;

		public bool						Is16Bit;
		public bool						Is32Bit;

		public short					SlaveAddress;
		#endregion

		#region Constructor/Destructor

		public MODBUSSlave()
		{
		}

		public virtual void Dispose()
		{
			// Both objects are created lazily, so either may still be null here.
			if(mSlave != null)
			{
				mSlave.Dispose();
			}

			if(mTransMap != null)
			{
				mTransMap.Dispose();
			}
		}
		#endregion

		#region Public properties

		/// <summary>
		/// Sets/Gets the file path to the file containing the
		/// MODBUS transmitter ID to register mappings
		/// </summary>
		public string MODBUSTransmitterMapFilePath
		{
			get
			{
				return mTransFilePath;
			}

			// The map is built only on the first assignment. Later assignments update the stored
			// path but do not reload the map.
			set
			{
				mTransFilePath = value;

				if(mTransMap == null)
				{
					mTransMap = new MODBUSTransmitterMap(mTransFilePath);
				}
			}
		}

		public int COMPort
		{
			get
			{
				// Strips the "COM" prefix, so "COM3" gives 3. Reading this before COMPort is set
				// throws.
				return int.Parse(mCOMPort.Remove(0, 3));
			}

			set
			{
				mCOMPort = "COM" + value;
			}
		}

		public bool HasMODBUSHoldingRegisters
		{
			get
			{
				return MODBUSDataManager.HasHoldingRegisters;
			}
		}

		public bool HasMODBUSInputRegisters
		{
			get
			{
				return MODBUSDataManager.HasInputRegisters;
			}
		}

		public Hashtable HoldingRegisters
		{
			get
			{
				// Returns null when no holding-register file was loaded.
				if(MODBUSDataManager.HasHoldingRegisters == true)
				{
					return MODBUSDataManager.HoldingRegisters.Registers;
				}

				return null;
			}
		}

		public Hashtable InputRegisters
		{
			get
			{
				// Returns null when no input-register file was loaded.
				if(MODBUSDataManager.HasInputRegisters == true)
				{
					return MODBUSDataManager.InputRegisters.Registers;
				}

				return null;
			}
		}
		#endregion

		#region Private Members

		/// <summary>
		/// Initializes the MODBUS data servers for ReadOnly and ReadWrite data
		/// </summary>
		/// <returns>true for sucess, false otherwise</returns>
		private bool InitSlaveServer()
		{
			try
			{
				switch(mProtocol)
				{
					case Protocol.MODBUSASCII:
					case Protocol.MODBUS:
						// ASCII and RTU share one serial server, constructed with this slave's
						// address.
						mSlave = new SlaveServerSerial(SlaveAddress);
						mSlave.RequestReceived += new MODBUSRequestEventHandler(mSlave_RequestReceived);

						break;
					case Protocol.MODBUSTCP:
					{
						break;
					}
					case Protocol.MODBUSUDP:
					{
						break;
					}
				}

				return true;
			}
			catch
			{	
				return false;
			}
		}

		#endregion

		#region Public Member Functions

		/// <summary>
		/// Starts the MODBUS slave server
		/// </summary>
		public int Start(short slaveaddress, Protocol protocol, string regDir)
		{
			// Returns 0 or StartSlaveServer's code on success. Returns 100 if the port would not
			// open and 1 if an exception was thrown.
			try
			{
				mProtocol = protocol;
				SlaveAddress = slaveaddress;

				// The register tables must exist before the server starts answering reads.
				CreateInternalRegisters(regDir);
				InitSlaveServer();

				int retVal;

				// Serial protocols need the line settings, so COMPort, BaudRate, Parity, DataBits
				// and StopBits must be set before Start.
				if((mProtocol == Protocol.MODBUSASCII)||(mProtocol == Protocol.MODBUS))
				{
					retVal = mSlave.OpenPort(mCOMPort, BaudRate, Parity, DataBits, StopBits);
				}
				else
				{
					retVal = mSlave.OpenPort();
				}
				
				if(retVal == 0)
				{
					return mSlave.StartSlaveServer();
				}

				return 100;
			}
			catch
			{
				return 1;
			}
		}

		/// <summary>
		/// Stops the MODIBUS slave server
		/// </summary>
		/// <returns></returns>
		public int Stop()
		{
			try
			{
				// Closes the port only. The server object and the register tables are kept.
				mSlave.ClosePort();

				return 0;
			}
			catch
			{
				return 1;
			}
		}
	
		/// <summary>
		/// Creates the register hashtables from the contents of the 
		/// "holdreg.map" and "inputreg.map" files located in the given 
		/// register directory.
		/// </summary>
		private void CreateInternalRegisters(string regDir)
		{
            // Paths are built by concatenation, so a trailing backslash is added when missing.
            if(regDir.EndsWith(@"\") == false)
            {
                regDir += @"\";
            }

            string holdRegPath = regDir + "holdreg.map";

			// A missing map file leaves that register table uncreated. Reads from it are then
			// handled by MODBUSDataManager.
			if(File.Exists(holdRegPath) == true)
			{
                MODBUSDataManager.CreateHoldingRegisters(holdRegPath);
			}

            string inRegPath = regDir + "inputreg.map";

			if(File.Exists(inRegPath) == true)
			{
                MODBUSDataManager.CreateInputRegisters(inRegPath);
			}
		}

		/// <summary>
		/// Writes a selected transmitters property to its linked MODBUS location
		/// </summary>
		public int WriteVelberoTemperatureReadingToMODBUS(ref TemperatureTransmitter trans)
		{
			try
			{
				// -1 means the transmitter has no mapped register, and the reading is ignored with
				// a result of 0.
				int modbusReg = mTransMap.GetMODBUSRegFromTransmitterID(trans.Address);

				if(modbusReg != -1)
				{
					double tempVal;

					// We put both diags into the PSR formwide and want the user to
					//  determine which one to send to the PSR

					if(Reader.ExternalTemperaturePosition == 1)
					{
						tempVal = trans.Temperature1;
					}
					else
					{
						tempVal = trans.Temperature2;
					}

					// A 16-bit reading takes one register, so the status count sits at modbusReg +
					// 1. A 32-bit float takes two, so the count sits at modbusReg + 2.
					if(Is16Bit == true)
					{
						// Convert.ToInt16 rounds to the nearest whole number, so 21.6 becomes 22.
						// Values outside -32768..32767 throw, and the method then returns 1
						// without writing.
						byte[] regVal = BigEndian.ConvertToByteArray(Convert.ToInt16(tempVal));

						MODBUSDataManager.WriteBigEndianArrayToRegisters(modbusReg, regVal);

						modbusReg += 1;

						Increment16BitStatusCount(modbusReg);
					}
					else if(Is32Bit == true)
					{
						byte[] regVal = BigEndian.ConvertToByteArray(Convert.ToSingle(tempVal));

						MODBUSDataManager.WriteBigEndianArrayToRegisters(modbusReg, regVal);

						modbusReg += 2;

						Increment32BitStatusCount(modbusReg);
					}
				}

				return 0;
			}
			catch
			{
				return 1;
			}
		}

		/// <summary>
		/// Writes a selected transmitters property to its linked MODBUS location
		/// </summary>
		public int WriteVelberoPressureReadingToMODBUS(ref PressureTransmitter trans)
		{
			try
			{
				int modbusReg = mTransMap.GetMODBUSRegFromTransmitterID(trans.Address);

				if(modbusReg != -1)
				{
					byte[] regVal;
					byte[] pressureValReg;
					byte[] batteryValReg;

					// Layout is pressure followed by battery voltage. In 16-bit mode that is 2
					// registers with the status count at +2. In 32-bit mode it is 4 registers with
					// the status count at +4.
					if(Is16Bit == true)
					{
						pressureValReg = BigEndian.ConvertToByteArray(Convert.ToInt16(trans.CalculatedPressure));
						// The battery value is converted as it stands, with no rounding, so its
						// type decides how many bytes it produces.
						batteryValReg = BigEndian.ConvertToByteArray(trans.RawBatteryVoltage);

						regVal = new byte[4];
						
						Array.Copy(pressureValReg, 0, regVal, 0, 2);
						Array.Copy(batteryValReg, 0, regVal, 2, 2);

						MODBUSDataManager.WriteBigEndianArrayToRegisters(modbusReg, regVal);

						modbusReg += 2;

						Increment16BitStatusCount(modbusReg);
					}
					else if(Is32Bit == true)
					{
						pressureValReg = BigEndian.ConvertToByteArray(trans.CalculatedPressure);
						batteryValReg = BigEndian.ConvertToByteArray(Convert.ToSingle(trans.RawBatteryVoltage));

						regVal = new byte[8];

						Array.Copy(pressureValReg, 0, regVal, 0, 4);
						Array.Copy(batteryValReg, 0, regVal, 4, 4);
					
						MODBUSDataManager.WriteBigEndianArrayToRegisters(modbusReg, regVal);

						modbusReg += 4;

						Increment32BitStatusCount(modbusReg);
					}					
				}

				return 0;
			}
			catch
			{
				return 1;
			}
		}

		/// <summary>
		/// Writes a selected transmitters property to its linked MODBUS location
		/// </summary>
		public int WriteVelberoCPUTemperatureReadingToMODBUS(ref CPUTemperatureTransmitter trans)
		{
			try
			{
				int modbusReg = mTransMap.GetMODBUSRegFromTransmitterID(trans.Address);

				// CPU readings have no status counter, so only the value register(s) are written.
				if(modbusReg != -1)
				{
					if(Is16Bit == true)
					{
						byte[] regVal = BigEndian.ConvertToByteArray(Convert.ToInt16(trans.Temperature));

						MODBUSDataManager.WriteBigEndianArrayToRegisters(modbusReg, regVal);
					}
					else if(Is32Bit == true)
					{
						byte[] regVal = BigEndian.ConvertToByteArray(trans.Temperature);

						MODBUSDataManager.WriteBigEndianArrayToRegisters(modbusReg, regVal);
					}
				}

				return 0;
			}
			catch
			{
				return 1;
			}
		}

		/// <summary>
		/// Writes a selected transmitters property to its linked MODBUS location
		/// </summary>
		public int WriteVelberoCPUVoltageReadingToMODBUS(ref CPUVoltageTransmitter trans)
		{
			try
			{
				int modbusReg = mTransMap.GetMODBUSRegFromTransmitterID(trans.Address);

				if(modbusReg != -1)
				{
					if(Is16Bit == true)
					{
						byte[] regVal = BigEndian.ConvertToByteArray(Convert.ToInt16(trans.Voltage)); 

						MODBUSDataManager.WriteBigEndianArrayToRegisters(modbusReg, regVal);
					}
					else if(Is32Bit == true)
					{
						byte[] regVal = BigEndian.ConvertToByteArray(trans.Voltage);

						MODBUSDataManager.WriteBigEndianArrayToRegisters(modbusReg, regVal);
					}
				}

				return 0;
			}
			catch
			{
				return 1;
			}
		}

		/// <summary>
		/// Writes a selected transmitters property to its linked MODBUS location
		/// </summary>
		public int WriteVelberoPulseFlowReadingToMODBUS(ref PulseFlowTransmitter trans)
		{
			try
			{
                // NaN cannot be converted to Int16, and in 32-bit mode it would be published as a
                // reading. The check returns 1 before anything is written.
                if (float.IsNaN(trans.CumulativeFlow) || float.IsNaN(trans.FlowRate))
                    return 1;
                
                int modbusReg = mTransMap.GetMODBUSRegFromTransmitterID(trans.Address);
				byte[] regVal, cumFlowReg, flowRateReg;

				// Cumulative flow comes first, then flow rate, each taking 1 or 2 registers. The
				// status count follows them.
				if(modbusReg != -1)
				{
					if(Is16Bit == true)
					{
						cumFlowReg = BigEndian.ConvertToByteArray(Convert.ToInt16(trans.CumulativeFlow));
						flowRateReg = BigEndian.ConvertToByteArray(Convert.ToInt16(trans.FlowRate));

						regVal = new byte[4];
						
						Array.Copy(cumFlowReg, 0, regVal, 0, 2);
						Array.Copy(flowRateReg, 0, regVal, 2, 2);

						MODBUSDataManager.WriteBigEndianArrayToRegisters(modbusReg, regVal);

						modbusReg += 2;

						Increment16BitStatusCount(modbusReg);
					}
					else if(Is32Bit == true)
					{
						// Both values are already floats, so they are written without conversion.
						cumFlowReg = BigEndian.ConvertToByteArray(trans.CumulativeFlow);
						flowRateReg = BigEndian.ConvertToByteArray(trans.FlowRate);

						regVal = new byte[8];

						Array.Copy(cumFlowReg, 0, regVal, 0, 4);
						Array.Copy(flowRateReg, 0, regVal, 4, 4);
					
						MODBUSDataManager.WriteBigEndianArrayToRegisters(modbusReg, regVal);

						modbusReg += 4;

						Increment32BitStatusCount(modbusReg);
					}
				}

				return 0;
			}
			catch
			{
				return 1;
			}
		}

		/// <summary>
		/// Writes a selected transmitters property to its linked MODBUS location
		/// </summary>
		public int WriteVelberoReadingToMODBUS(int address, float val)
		{
			try
			{
				int modbusReg = mTransMap.GetMODBUSRegFromTransmitterID(address);

				if(modbusReg != -1)
				{
					if(Is16Bit == true)
					{
						byte[] regVal = BigEndian.ConvertToByteArray(Convert.ToInt16(val)); 

						MODBUSDataManager.WriteBigEndianArrayToRegisters(modbusReg, regVal);
					}
					else if(Is32Bit == true)
					{
						byte[] regVal = BigEndian.ConvertToByteArray(val);

						MODBUSDataManager.WriteBigEndianArrayToRegisters(modbusReg, regVal);
					}
				}

				return 0;
			}
			catch
			{
				return 1;
			}
		}

		/// <summary>
		/// Writes a selected transmitters property to its linked MODBUS location
		/// </summary>
		public int WriteVelberoMODBUSReadingToMODBUS(ref MODBUSTransmitter trans)
		{
			try
			{
				int modbusReg = mTransMap.GetMODBUSRegFromTransmitterID(trans.Address);

				if(modbusReg != -1)
				{
					// The transmitter's bytes are copied unchanged. The number of registers
					// written follows the length of RegisterData.
					MODBUSDataManager.WriteBigEndianArrayToRegisters(modbusReg, trans.RegisterData);
				}

				return 0;
			}
			catch
			{
				return 1;
			}
		}

		#endregion

		#region Internal Members

		/// <summary>
		/// Increments the status count of the device at the specified
		/// register index location on a 16 bit integer basis
		/// </summary>
		/// <param name="startReg">The id of the 16 bit wide status register</param>
		private void Increment16BitStatusCount(int startReg)
		{
			try
			{
				byte[] statusReg = new byte[2];

				MODBUSDataManager.ReadFromRegisters(startReg, 1, ref statusReg);

				short currentStatusCount = BigEndian.ConvertToInt16(statusReg);

				// if the current value is at 10,000, reset to 0
				if(currentStatusCount == 10000)
				{
					currentStatusCount = 0;
				}
					// otherwise, increment the status count by 1
				else
				{
					currentStatusCount += 1;
				}
				statusReg = BigEndian.ConvertToByteArray(currentStatusCount);

				Thread.Sleep(50);
				MODBUSDataManager.WriteBigEndianArrayToRegisters(startReg, statusReg);
			}
			catch
			{}
		}

		/// <summary>
		/// Increments the status count of the device at the specified
		/// register index location on a 32 bit floating point basis
		/// </summary>
		/// <param name="startReg">The id of the 32 bit wide status register</param>
		private void Increment32BitStatusCount(int startReg)
		{
			try
			{
				byte[] statusReg = new byte[4];

				MODBUSDataManager.ReadFromRegisters(startReg, 2, ref statusReg);

				float currentStatusCount = BigEndian.ConvertToIEEEFloat(statusReg);

				// if the current value is at 10,000, reset to 0
				if(currentStatusCount >= 10000)
				{
					currentStatusCount = 0;
				}
					// otherwise, increment the status count by 1
				else
				{
					currentStatusCount += 1;
				}
				statusReg = BigEndian.ConvertToByteArray(currentStatusCount);

				Thread.Sleep(50);
				MODBUSDataManager.WriteBigEndianArrayToRegisters(startReg, statusReg);
			}
			catch
			{}
		}

		/// <summary>
		/// Handles every request from the serial server. Only valid requests raise RequestReceived
		/// and get an answer. Function codes not listed in the switch get no reply at all.
		/// </summary>
		private void mSlave_RequestReceived(object sender, MODBUSRequestEventArgs e)
		{
			try
			{
				MODBUSFunctionRequest req = e.MODBUSRequest;

				if(req.IsValidRequest == true)
				{
					OnRequestReceived(e);

					switch(req.Function)
					{
						case MODBUSFunction.ReadInputRegisters:
						case MODBUSFunction.ReadHoldingRegisters:
							DetermineDataRegisterResponse(req);
							break;
						
						// not supported functions
						case MODBUSFunction.ReadCoilStatus:
						case MODBUSFunction.ReadInputStatus:
						case MODBUSFunction.ForceSingleCoil:
						case MODBUSFunction.PresetSingleRegister:
						case MODBUSFunction.ForceMultipleCoils:
						case MODBUSFunction.PresetMultipleRegisters:
						case MODBUSFunction.ReadWriteMultipleRegisters:
						{
							SendInvalidFunctionResponse(e);
							break;
						}

					};
				}

			}
			catch
			{}
		}

		/// <summary>
		/// Determines weither or not the request has been initiated
		/// to an input or holding register address range and then
		/// handles the request
		/// </summary>
		/// <param name="request">The register read request to service</param>
		private void DetermineDataRegisterResponse(MODBUSFunctionRequest request)
		{
			try
			{
				// determine the first data register required by the MODBUS protocol
				int initialProtocolReg = GetInitialRegister(request.Function);

				// Make sure that wehave enough registers to service the request
				//  Reported values are zero based, the internal register values
				//  are based off the MODBUS protocol which are 30001 for Input
				//  and 40001 for Holding.  Since the hashtable doesn't know about
				//  the correct values, we add the two count if the reported value
				//  doesn't match.

                int startReg = request.StartRegister;

                // Masters may send a zero-based offset or the full protocol address. Offsets below
                // the base get the base added. For example, an input-register request for 5
                // becomes 30006, while 30006 is used as is.
                if (startReg < initialProtocolReg)
                {
                    startReg += initialProtocolReg;
                }

                // Calculcate how many 16 bit unsigned registers we need to 
				//  represent the client request.

				int retVal = 1;

				// resize the byte array buffer to give each 16 bit unsigned 2 bytes
				byte[] registers = new byte[2 * request.RegisterCount];

				// the request index starting position, the array to fill, and how many entries
				//  we are trying to fill in.  We pass the array object by reference, so we when 
				//  this operation completes, registers will contain values from the Hashtable
				retVal = MODBUSDataManager.ReadFromRegisters(startReg, request.RegisterCount, ref registers);

				if(registers != null)
				{
					MODBUSFunctionResponse mfr;

					// 0 sends the data. 201 sends an Illegal_Data_Address exception. 1 (too few
					// registers) and any other code send nothing, so the master sees no reply.
					switch(retVal)
					{
						case 0:
							mfr = new MODBUSFunctionResponse(SlaveAddress, request.Function, registers);
							break;
						case 201:
                            mfr = new MODBUSFunctionExceptionResponse(SlaveAddress, request.Function, MODBUSException.Illegal_Data_Address);

                            break;

						// Not enough registers to satisfy the client request
						case 1:
							mfr = null;
							break;
						default:
							return;
					}

					if(mfr != null)
					{
						byte[] response = mfr.GetFormattedResponse();

						if(response != null)
						{
							mSlave.WriteResponse(response);
						}
					}
				}
			}
			catch
			{}
		}

		private void SendInvalidFunctionResponse(MODBUSRequestEventArgs e)
		{
			MODBUSFunctionExceptionResponse exceptionResponse = new MODBUSFunctionExceptionResponse(SlaveAddress, e.MODBUSRequest.Function, MODBUSException.Illegal_Function);
			byte[] response = exceptionResponse.GetFormattedResponse();

			mSlave.WriteResponse(response);
		}

		/// <summary>
		/// Gets the initial starting register	for a given function as 
		/// defined by the MODBUS Protocol
		/// </summary>
		/// <param name="func">The function to initiate</param>
		/// <returns>An int representative of the initial starting register address</returns>
		private int GetInitialRegister(MODBUSFunction func)
		{
			// Base addresses for the two readable tables. Any other function gets 0, which leaves
			// its start register unchanged.
			switch(func)
			{
				case MODBUSFunction.ReadInputRegisters:
					return 30001;
				case MODBUSFunction.ReadHoldingRegisters:
					return 40001;
				default:
					return 0;
			}
		}

		#endregion

		#region Events

		/// <summary>
		/// This event is raised whenever a valid request is received
		/// from the MODBUS master
		/// </summary>
		public event MODBUSRequestEventHandler RequestReceived;

		protected virtual void OnRequestReceived(MODBUSRequestEventArgs e)
		{
			if(RequestReceived != null)
			{
				RequestReceived(this, e);
			}					
		}
		#endregion
	}
}
