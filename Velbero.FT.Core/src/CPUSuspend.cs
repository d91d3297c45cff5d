/*
 * Wraps two native coredll calls: a forced switch to the suspend power state, and a HAL kernel I/O
 * control whose code CTL_CODE packs; the methods share no state.
 */
namespace Velbero.FT.Core
{
	using System;
	using System.Runtime.InteropServices;

	public sealed class CPUSuspend
	{
		private const int POWER_STATE_SUSPEND = 0x200000;
		private const int POWER_FORCE = 0x1000;
		private const int FILE_DEVICE_HAL = 0x00000101;
		private const int METHOD_BUFFERED = 0;
		private const int FILE_ANY_ACCESS = 0;

		[DllImport("coredll", EntryPoint = "SetSystemPowerState")]
		private static extern int SetSystemPowerState(string psState, int StateFlags, int Options);

		[DllImport("Coredll.dll", EntryPoint = "KernelIoControl")]
		private static extern int KernelIoControl(int dwIoControlCode, IntPtr lpInBuf, int nInBufSize, IntPtr lpOutBuf, int nOutBufSize, ref int lpBytesReturned);

		public CPUSuspend()
		{
		}

		public static void SetSystemToSuspend()
		{
			// The state name is passed as null.
			SetSystemPowerState(null, POWER_STATE_SUSPEND, POWER_FORCE);
		}

		public static int Reset()
		{
			int result;
			int bytesReturned = 0;
			try
			{
				int dwIoControlCode = CTL_CODE(FILE_DEVICE_HAL, 15, METHOD_BUFFERED, FILE_ANY_ACCESS);
				// No buffers are passed, and the native return value goes back to the caller
				// unchanged.
				result = KernelIoControl(dwIoControlCode, IntPtr.Zero, 0, IntPtr.Zero, 0, ref bytesReturned);
			}
			catch (Exception)
			{
				// Any managed exception from the call, such as a failed native load, becomes -1.
				result = -1;
			}
			return result;
		}

		private static int CTL_CODE(int DeviceType, int Func, int Method, int Access)
		{
			// Device type sits at bit 16, access at 14, function at 2 and method at 0; here
			// 0x101<<16 | 15<<2 gives 0x0101003C.
			return (((DeviceType << 0x10) | (Access << 14)) | (Func << 2)) | Method;
		}
	}
}
