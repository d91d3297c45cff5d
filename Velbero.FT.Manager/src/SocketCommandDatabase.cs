/*
 * Exposes one static Hashtable, Commands, shared within the assembly.
 */
using System.Collections;

namespace Velbero.FT.Manager
{
    internal class SocketCommandDatabase
	{
		internal static Hashtable Commands;
    }   
}
