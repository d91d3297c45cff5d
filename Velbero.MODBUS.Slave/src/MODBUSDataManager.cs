/*
 * Holds two process-wide register stores, input registers and holding registers, and routes each
 * request to one of them by Modbus address. CreateHoldingRegisters and CreateInputRegisters each
 * read a text file of "register,count" lines through CreateRegisterList, which parses each line
 * with CreateRegister. Each then builds a MODBUSDataStore that is saved to a fixed file. The read
 * and write methods pick a store by address range: 30001 to 39999 for input and 40001 to 49999 for
 * holding. They return the store's own code, or 1 for an address outside both ranges or any
 * exception. All state is static, so every instance shares it, and a Create call must succeed
 * before reads or writes can reach that store.
 */
using System;
using System.Collections;
using System.IO;

namespace Velbero.MODBUS.Slave
{
	/// <summary>
	/// Summary description for MODBUSDataManager.
	/// </summary>
    public class MODBUSDataManager
	{
        /// <summary>
        /// Null until CreateHoldingRegisters finds at least one register; a read or write routed
        /// here before that throws inside the try and returns 1.
        /// </summary>
        private static MODBUSDataStore mHoldingRegisters;
        /// <summary>
        /// Set true only on a successful build; nothing here sets it back to false.
        /// </summary>
        private static bool mHasHoldingRegisters;
        /// <summary>
        /// Sum of NoOfRegisters over the valid lines of the last file read; 0 when the file is
        /// missing or could not be read.
        /// </summary>
        private static int mHoldingRegCount;
        private static MODBUSDataStore mInputRegisters;
        private static bool mHasInputRegisters;
        private static int mInputRegCount;

        static MODBUSDataManager()
        {
            mHoldingRegCount = 0;
            mInputRegCount = 0;
        }

        /// <summary>
        /// An instance method acting on the static stores, so disposing any instance disposes the
        /// stores shared by all users.
        /// </summary>
        public virtual void Dispose()
        {
            if (mHoldingRegisters != null)
            {
                mHoldingRegisters.Dispose();
            }

            if (mInputRegisters != null)
            {
                mInputRegisters.Dispose();
            }
        }

        #region HOLDING_REGISTERS
        public static MODBUSDataStore HoldingRegisters
        {
            get
            {
                return mHoldingRegisters;
            }
        }

        public static bool HasHoldingRegisters
        {
            get
            {
                return mHasHoldingRegisters;
            }
        }

        public static int HoldingRegisterCount
        {
            get
            {
                return mHoldingRegCount;
            }
        }

        /// <summary>
        /// Returns 0 both when a store was built and when the file yielded no registers, so callers
        /// should check HasHoldingRegisters. It returns 1 only when building the store throws, for
        /// example when the file lists the same register twice.
        /// </summary>
        public static int CreateHoldingRegisters(string filepath)
        {
            ArrayList registers;
            int startreg = 0;

            try
            {
                registers = new ArrayList();
                // startreg ends as the lowest register number in the file; for example, lines
                // "40010,2" and "40001,3" give startreg 40001 and a count of 5.
                mHoldingRegCount = CreateRegisterList(filepath, ref registers, ref startreg);
                if (mHoldingRegCount > 0)
                {
                    mHoldingRegisters = new MODBUSDataStore(@"\Storage Card\Velbero\MODBUS\holding_reg.dat", startreg, mHoldingRegCount, ref registers);
                    mHasHoldingRegisters = true;
                }

                return 0;
            }
            catch (Exception ex)
            {
                return 1;
            }
        }
        #endregion

        #region INPUT_REGISTERS
        public static MODBUSDataStore InputRegisters
        {
            get
            {
                return mInputRegisters;
            }
        }

        public static bool HasInputRegisters
        {
            get
            {
                return mHasInputRegisters;
            }
        }

        public static int InputRegisterCount
        {
            get
            {
                return mInputRegCount;
            }
        }

        /// <summary>
        /// Same flow as CreateHoldingRegisters, using the input store file; returns 0 even when no
        /// registers were found.
        /// </summary>
        public static int CreateInputRegisters(string filepath)
        {
            ArrayList registers;
            int startreg = 0;

            try
            {
                registers = new ArrayList();
                mInputRegCount = CreateRegisterList(filepath, ref registers, ref startreg);
                if (mInputRegCount > 0)
                {
                    mInputRegisters = new MODBUSDataStore(@"\Storage Card\Velbero\MODBUS\input_reg.dat", startreg, mInputRegCount, ref registers);
                    mHasInputRegisters = true;
                }

                return 0;
            }
            catch (Exception ex)
            {
                return 1;
            }
        }
        #endregion

        #region FILE_IO
        /// <summary>
        /// Fills registers with one entry per parsable line, in file order, and returns the total
        /// register count. startReg changes only once the file exists. A missing file or any read
        /// failure returns 0.
        /// </summary>
        static private int CreateRegisterList(string filepath, ref ArrayList registers, ref int startReg)
        {
            StreamReader sr = null;
            string data;
            int numRegs = 0;
            MODBUSRegisterEntry entry;

            try
            {
                if (!File.Exists(filepath))
                {
                    return 0;
                }
                else
                {
                    sr = new StreamReader(filepath);
                    // Starting at int.MaxValue lets the first valid line set the minimum; if no
                    // line is valid it stays int.MaxValue with a count of 0.
                    startReg = int.MaxValue;
                    while (sr.Peek() != -1)
                    {
                       data = sr.ReadLine();
                       // An unparsable line, such as a trailing blank one, is skipped.
                       entry = CreateRegister(data);
                       if (!entry.IsValid)
                       {
                           continue;
                       }

                       numRegs += entry.NoOfRegisters;
                       startReg = Math.Min(startReg, entry.Register);
                       lock (registers.SyncRoot)
                       {
                           registers.Add(entry);
                       }
                    }

                    sr.Close();
                    return numRegs;
                }
            }
            catch (Exception ex)
            {
                // Closes the reader on failure; entries added before the failure stay in
                // registers, but the 0 returned stops any store from being built.
                if (sr != null)
                {
                    sr.Close();
                }

                return 0;
            }
        }
        #endregion

        #region INTERNAL_IO
        /// <summary>
        /// Parses "register,count", so "40001,4" becomes register 40001 with 4 registers; fields
        /// after the second are ignored. Any failure, including a missing comma, a null line or a
        /// count outside Int16, yields an entry with IsValid false.
        /// </summary>
        static MODBUSRegisterEntry CreateRegister(string data)
        {
            char[] delimiter = new char[1] { ',' };
            string[] splitdata;
            MODBUSRegisterEntry newreg;

            try
            {
                splitdata = data.Split(delimiter);
                newreg = new MODBUSRegisterEntry(int.Parse(splitdata[0]), Int16.Parse(splitdata[1]));
            }
            catch (Exception ex)
            {
                newreg = new MODBUSRegisterEntry();
            }

            return newreg;
        }
        #endregion

        #region OUTPUT_LOGIC
        /// <summary>
        /// Fills bytes from the store that owns startReg. The store copies bytes.Length bytes, so
        /// the caller's buffer size decides how much is read, while noRegs only sets how many
        /// registers must exist. Returns 0, 1 for a bad address or an exception, or the store's 201
        /// when a register is not mapped.
        /// </summary>
        static public int ReadFromRegisters(int startReg, Int16 noRegs, ref byte[] bytes)
        {
            try
            {
                // The bounds leave out 30000, 40000 and 50000, so these addresses fall through and
                // return 1.
                if ((startReg >= 30001) && (startReg < 40000))
                {
                    return mInputRegisters.Read(startReg, noRegs, ref bytes);
                }
                else if ((startReg >= 40001) && (startReg < 50000))
                {
                    return mHoldingRegisters.Read(startReg, noRegs, ref bytes);
                }
                else
                {
                    return 1;
                }
            }
            catch (Exception ex)
            {
                return 1;
            }
        }

        /// <summary>
        /// Converts val with BigEndian.ConvertToByteArray and writes the result at startReg; as
        /// with every write method here, an address in the input range is accepted too.
        /// </summary>
        static public int WriteSingleRegisterValue(int startReg, Int16 val)
        {
            byte[] bytes;

            try
            {
                bytes = BigEndian.ConvertToByteArray(val);
                if ((startReg >= 30001) && (startReg < 40000))
                {
                    return mInputRegisters.Write(startReg, bytes);
                }
                else if ((startReg >= 40001) && (startReg < 50000))
                {
                    return mHoldingRegisters.Write(startReg, bytes);
                }
                else
                {
                    return 1;
                }
            }
            catch (Exception ex)
            {
                return 1;
            }
        }

        /// <summary>
        /// Packs each value into two bytes at offset i*2; three values give a six-byte buffer,
        /// which the store spreads over three consecutive registers from startReg.
        /// </summary>
        static public int WriteMultipleRegisterValues(int startReg, Int16[] registers)
        {
            byte[] bytes = new byte[2];
            byte[] data;

            try
            {
                data = new byte[(registers.Length) * 2];
                for (int i = 0; i < registers.Length; i++)
                {
                    bytes = BigEndian.ConvertToByteArray(registers[i]);
                    Array.Copy(bytes, 0, data, (i * 2), 2);
                }

                if ((startReg >= 30001) && (startReg < 40000))
                {
                    return mInputRegisters.Write(startReg, data);
                }
                else if ((startReg >= 40001) && (startReg < 50000))
                {
                    return mHoldingRegisters.Write(startReg, data);
                }
                else
                {
                    return 1;
                }
            }
            catch (Exception ex)
            {
                return 1;
            }
        }

        /// <summary>
        /// Each float takes four bytes and so two registers; two floats give eight bytes, written
        /// over startReg to startReg+3.
        /// </summary>
        static public int WriteMultipleRegisterValues(int startReg, float[] registers)
        {
            byte[] bytes = new byte[4];
            byte[] data;

            try
            {
                data = new byte[(registers.Length) * 4];
                for (int i = 0; i < registers.Length; i++)
                {
                    bytes = BigEndian.ConvertToByteArray(registers[i]);
                    Array.Copy(bytes, 0, data, (i * 4), 4);
                }

                if ((startReg >= 30001) && (startReg < 40000))
                {
                    return mInputRegisters.Write(startReg, data);
                }
                else if ((startReg >= 40001) && (startReg < 50000))
                {
                    return mHoldingRegisters.Write(startReg, data);
                }
                else
                {
                    return 1;
                }
            }

            catch (Exception ex)
            {
                return 1;
            }
        }

        /// <summary>
        /// Passes vals through unchanged, so it must already be in stored byte order; an odd length
        /// fills only the first byte of its last register.
        /// </summary>
        static public int WriteBigEndianArrayToRegisters(int startReg, byte[] vals)
        {
            try
            {
                if ((startReg >= 30001) && (startReg < 40000))
                {
                    return mInputRegisters.Write(startReg, vals);
                }
                else if ((startReg >= 40001) && (startReg < 50000))
                {
                    return mHoldingRegisters.Write(startReg, vals);
                }
                else
                {
                    return 1;
                }
            }
            catch (Exception ex)
            {
                return 1;
            }
        }

        /// <summary>
        /// Reverses the whole array before writing, which turns one little-endian value, such as a
        /// four-byte float spanning two registers, into big-endian order. With several values
        /// packed together, their order would be reversed as well.
        /// </summary>
        static public int WriteLittleEndianSingleValueArrayToRegisters(int startReg, byte[] vals)
        {
            try
            {
                // Array.Reverse works in place, so the caller's array stays reversed after the
                // call.
                Array.Reverse(vals, 0, vals.Length);
                if ((startReg >= 30001) && (startReg < 40000))
                {
                    return mInputRegisters.Write(startReg, vals);
                }
                else if ((startReg >= 40001) && (startReg < 50000))
                {
                    return mHoldingRegisters.Write(startReg, vals);
                }
                else
                {
                    return 1;
                }
            }
            catch (Exception ex)
            {
                return 1;
            }
        }
        #endregion
	}
}
