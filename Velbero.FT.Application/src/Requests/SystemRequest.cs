/*
 * Defines the system request codes, the event delegates that carry requests and parameters, and
 * SystemRequest, which encodes a request into bytes once, at construction. ToBytes returns that
 * stored array. Three frames are built: 0x24 with the code; 0x25 with the code and two bytes of a
 * parameter; and 0x26 with the code, a length and the whole parameter for updates. Parsing from
 * bytes recovers only the request code and leaves mBytes null, so ToBytes then returns null.
 */
using System;
using System.Text;
using Velbero.FT.Configuration;

namespace Velbero.FT.Application.Requests
{
	public delegate void SystemRequestEventHandler(Object sender, SystemRequestEventArgs e);

	public delegate void ConfigurationParameterRequestEventHandler(Object sender, ConfigurationParameterRequestEventArgs e);
	public delegate void ConfigurationParameterUpdateRequestEventHandler(object sender, ConfigurationParameterRequestEventArgs e);
		

	public enum RequestType
	{
		TransmitSystemTime						= 0,

		TransmitUniversalReceiptData			= 1,
		TransmitLDModemReceiptData				= 2,
		TransmitLDModemTransmitData				= 3,
		TransmitDiagnosticInstrumentReceiptData	= 4,
		TransmitSystemEventLog					= 5,
		TransmitControlParameter				= 6,
		TransmitLEDStatus						= 7,
        StopTransmittingUniversalReceiptData = 8,
        StopTransmittingLDModemReceiptData = 9,
        StopTransmittingLDModemTransmitData = 10,
        StopTransmittingDiagnosticInstrumentReceiptData = 11,
        StopTransmittingSystemEventLog = 12,
        StopTransmittingControlParameter = 13,
        StopTransmittingLEDStatus = 14,
		UpdateControlParameter					= 15,
        RequestControlParameter = 16
	}

	/// <summary>
	/// Summary description for SystemRequest.
	/// </summary>
	public class SystemRequest
	{
		public RequestType Request;

		/// <summary>
		/// Null when the request was parsed or created empty, or when encoding threw.
		/// </summary>
		protected byte[] mBytes;

		public SystemRequest()
		{
		}

		public SystemRequest(byte[] bytes)
		{
			this.ProcessBytes(bytes);
		}

		public SystemRequest(RequestType request)
		{
			this.Request = request;
			this.mBytes = this.ConvertToBytes(request);
		}

		public SystemRequest(RequestType request, ConfigurationParameter param)
		{
			this.Request = request;
			this.mBytes = this.ConvertToBytes(request, param);
		}

		public byte[] ToBytes()
		{
			return this.mBytes;
		}

		private byte[] ConvertToBytes(RequestType request)
		{
			try
			{
				byte[] requestBytes = new byte[2];
				byte[] ar = new byte[3];

				// The code becomes two bytes in machine byte order, placed after the one-byte
				// marker, so the frame is 3 bytes.
				requestBytes = BitConverter.GetBytes((short)request);
 
				ar[0] = (byte)(0x24);
				Array.Copy(requestBytes, 0, ar, 1, 2);

				return ar;
			}
			catch
			{
				return null;
			}
		}

		private byte[] ConvertToBytes(RequestType request, ConfigurationParameter param)
		{
			try
			{
                byte[] requestBytes = new byte[2];
                // A null param throws here and the method returns null.
                byte[] paramBytes = param.ToBytes();
				requestBytes = BitConverter.GetBytes((short)request);

                byte[] arr;

                // Only updates carry the full parameter, prefixed by its length. Example: a
                // 10-byte parameter gives 5 + 10 = 15 bytes: 0x26, code, length 10, data.
                if (request == RequestType.UpdateControlParameter)
                {
                    arr = new byte[5 + paramBytes.Length];
                    arr[0] = (byte)(0x26);

                    byte[] paramLength = new byte[2];
                    paramLength = BitConverter.GetBytes((short)paramBytes.Length);
                    Array.Copy(requestBytes, 0, arr, 1, 2);
                    Array.Copy(paramLength, 0, arr, 3, 2);
                    Array.Copy(paramBytes, 0, arr, 5, paramBytes.Length);
                }
                else
                {
                    arr = new byte[5];
                    arr[0] = (byte)(0x25);
                    Array.Copy(requestBytes, 0, arr, 1, 2);
                    // Every other request sends just the first two parameter bytes, so a parameter
                    // shorter than 2 bytes makes the copy throw and the result is null.
                    Array.Copy(paramBytes, 0, arr, 3, 2);
                }

				return arr;
			}
			catch
			{
				return null;
			}
		}

        /// <summary>
        /// Reads bytes 1 and 2 whatever the marker is; an array shorter than 3 leaves Request at
        /// its default, TransmitSystemTime.
        /// </summary>
        void ProcessBytes(byte[] bytes)
        {
            try
            {
                byte[] requestBytes = new byte[2];
                Array.Copy(bytes, 1, requestBytes, 0, 2);
                this.Request = (RequestType)BitConverter.ToInt16(requestBytes, 0);
            }
            catch
            {
            }
        }
    }

	
}
