/*
 * One parsed file line: a first register number and how many consecutive registers start there,
 * with IsValid false for a line that could not be parsed.
 */
using System;

namespace Velbero.MODBUS.Slave
{
	/// <summary>
	/// Summary description for MODBUSRegisterEntry.
	/// </summary>
	public class MODBUSRegisterEntry
	{
        public int Register;
        public Int16 NoOfRegisters;
        public bool IsValid;

		public MODBUSRegisterEntry()
		{
            IsValid = false;
		}

        public MODBUSRegisterEntry(int reg, Int16 noReg)
        {
            this.Register = reg;
            this.NoOfRegisters = noReg;
            IsValid = true;
        }
	}
}
