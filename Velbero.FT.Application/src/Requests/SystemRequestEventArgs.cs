using System;

namespace Velbero.FT.Application.Requests
{
	/// <summary>
	/// Summary description for SystemRequestEventArgs.
	/// </summary>
	public class SystemRequestEventArgs : EventArgs
	{
		public SystemRequest Request;

		/// <summary>
		/// The request is kept by reference, not copied.
		/// </summary>
		public SystemRequestEventArgs(SystemRequest request)
		{
			this.Request = request;
		}
	}
}
