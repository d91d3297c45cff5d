namespace Velbero.FT.Zystem
{
	/// <summary>
	/// Summary description for ReturnCode.
	/// </summary>
	
	public class ReturnCode
	{
		/// <summary>
		/// Zero means success; any non-zero value is a failure kind.
		/// </summary>
		public const int Z_SUCCESS =0;
		public const int Z_FAIL =1;
		public const int Z_COMPORT_FAIL =2;
		
		public ReturnCode()
		{	
		}
	}
}
