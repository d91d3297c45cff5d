/*
 * Lists value types. ZDV_None comes first, so a default DataType equals it.
 */
namespace Velbero.FT
{
	public enum  DataType
	{
		ZDV_None ,
		ZDV_Float ,
		ZDV_Int16 ,
		ZDV_Int32 ,
		ZDV_Int64 ,
		ZDV_DateTime ,
		ZDV_Bool ,
		ZDV_String
	}
}
