/*
 * Encodes a reply carrying a configuration parameter as 0x25, a two-byte length, then the
 * parameter bytes. The frame is built at construction, and ToBytes returns it. The request code is
 * kept on the object but not written into the frame, and the request-only constructor leaves the
 * bytes null.
 */
using System;
using Velbero.FT.Configuration;
using Velbero.FT.Application.Requests;	


namespace Velbero.FT.Application.Responses
{
	/// <summary>
	/// Summary description for SystemResponse.
	/// </summary>
	public class SystemResponse
	{
		public RequestType Request;

		protected byte[] mBytes;

		public SystemResponse(RequestType request)
		{
			this.Request = request;
		}

		public SystemResponse(RequestType request, ConfigurationParameter param)
		{
			this.Request = request;
			this.mBytes = this.ConvertToBytes(request, param);
		}

		public byte[] ToBytes()
		{
			return this.mBytes;
		}

		private byte[] ConvertToBytes(RequestType request, ConfigurationParameter param)
		{
			try
			{
				byte [] paramBytes = param.ToBytes();
				byte [] dataLength;

				// Example: a 4-byte parameter gives 3 + 4 = 7 bytes. The marker matches
				// SystemRequest's parameter request, but here bytes 1 and 2 hold the length, not a
				// request code.
				byte[] arr = new byte[3 + paramBytes.Length];
				arr[0] = (byte)0x25;
				dataLength = System.BitConverter.GetBytes((short)paramBytes.Length);
				Array.Copy(dataLength, 0, arr, 1, 2);
				Array.Copy(paramBytes, 0, arr, 3, paramBytes.Length);
				return arr;
			}
			catch
			{
				return null;
			}
		}
	}

	
}
