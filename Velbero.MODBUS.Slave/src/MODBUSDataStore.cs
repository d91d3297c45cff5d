/*
 * Keeps the values of a block of Modbus registers as a byte array, two bytes per register, with a
 * hashtable mapping each register number to its byte offset. The index is built from the entry
 * list the manager parsed. Read and Write first check that every requested register is in that
 * index, then copy from or into the array at the start register's offset. With a file path, values
 * are loaded from the file at construction. The whole array is saved back on the first write and
 * on every tenth write after it.
 */
using System;
using System.Collections;
using System.IO;

namespace Velbero.MODBUS.Slave
{
	/// <summary>
	/// Summary description for MODBUSDataStore.
	/// </summary>
	public class MODBUSDataStore
	{
        /// <summary>
        /// Registers are packed in entry order with no gaps, so byte offsets do not follow register
        /// numbers across entries.
        /// </summary>
        private byte[] mValues;
        private int mStartRegister;
        private Hashtable mHash;
        private string mFilePath;
        private FileStream mFs;
        private BinaryWriter mBw;
        private BinaryReader mBr;
        /// <summary>
        /// Write counter that decides when to save; it is 0 until the first write, so that write
        /// saves.
        /// </summary>
        private int mCount;


		public MODBUSDataStore(int startingRegister, int regCount, ref ArrayList registers)
		{
            mStartRegister = startingRegister;
            // Two bytes per register, all starting at zero.
            mValues = new byte[regCount * 2];
            for (int i = 0; i < mValues.Length; i++)
            {
                mValues[i] = 0;
            }
            this.CreateIndexTable(ref registers);
            mCount = 0;
		}

        public MODBUSDataStore(string filepath, int startingRegister, int regCount, ref ArrayList registers)
        {
            mFilePath = filepath;
            mStartRegister = startingRegister;
            mValues = new byte[regCount * 2];

            // Loads saved values before the index is built; a missing file leaves the array
            // zeroed.
            ReadFromFile();
            this.CreateIndexTable(ref registers);
        }

        public virtual void Dispose()
        {
            this.ClearDataTable();
            this.mHash.Clear();
            this.mHash = null;
        }

        public Hashtable Registers
        {
            get
            {
                return mHash;
            }
        }

        public int ClearDataTable()
        {
            try
            {
                Array.Clear(mValues, 0, mValues.Length);
                return 0;
            }

            catch (Exception ex)
            {
                return 1;
            }
        }

        /// <summary>
        /// Assigns offsets 0, 2, 4 and so on in list order; entries (40001, 2) and (40010, 1) map
        /// 40001 to 0, 40002 to 2 and 40010 to 4. A register listed twice makes Add throw, and an
        /// empty list leaves mHash null.
        /// </summary>
        private void CreateIndexTable(ref ArrayList registers)
        {
            Int16 index = 0;
            MODBUSRegisterEntry entry;
            int regId;
            Int16 numRegs;

            if (registers.Count > 0)
            {
                mHash = new Hashtable();
                lock (mHash.SyncRoot)
                {
                    foreach (object reg in registers)
                    {
                        entry = (MODBUSRegisterEntry)reg;
                        regId = entry.Register;
                        for (numRegs = 0; numRegs < entry.NoOfRegisters; numRegs++)
                        {
                            mHash.Add(regId, index);
                            // Offsets are held as Int16, and Read and Write turn them back into
                            // int with Convert.ToInt32.
                            index += 2;
                            regId++;
                        }
                    }
                }
            }                
        }

        /// <summary>
        /// Overwrites the file with the full value array each time; a failure is swallowed after
        /// the stream is closed.
        /// </summary>
        public void WriteToFile()
        {
            try
            {
                mFs = new FileStream(mFilePath, FileMode.Create);
                mBw = new BinaryWriter(mFs);
                lock (mValues.SyncRoot)
                {
                    mBw.Write(mValues);
                    mBw.Close();
                    mFs.Close();
                }
            }
            catch (Exception ex)
            {
                if (mFs != null)
                {
                    mFs.Close();
                }
            }
        }

        /// <summary>
        /// A saved file shorter than the store fills only the registers it holds; the rest stay
        /// as they are. A missing or unreadable file leaves all values at zero.
        /// </summary>
        public void ReadFromFile()
        {
            int i;

            try
            {
                if (File.Exists(mFilePath))
                {
                    mFs = new FileStream(mFilePath, FileMode.Open);
                    mBr = new BinaryReader(mFs);
                    lock (mValues.SyncRoot)
                    {
                        // ReadBytes returns at most mValues.Length bytes, so any extra bytes in a
                        // longer file are ignored.
                        byte[] saved = mBr.ReadBytes(mValues.Length);
                        Array.Copy(saved, mValues, saved.Length);
                        mBr.Close();
                        mFs.Close();
                    }
                }
                else
                {
                    for (i = 0; i < mValues.Length; i++)
                    {
                        mValues[i] = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                if (mFs != null)
                {
                    mFs.Close();
                }

                for (i = 0; i < mValues.Length; i++)
                {
                    mValues[i] = 0;
                }
            }
        }

        /// <summary>
        /// Covers (bytes.Length + 1) / 2 registers: 4 bytes cover 2 registers, and 3 bytes also
        /// cover 2, with only the first byte of the last one written. Returns 201 if any covered
        /// register is not mapped, 1 on any exception, else 0.
        /// </summary>
        public int Write(int startReg, byte[] bytes)
        {
            int index;
            int currReg;
            int noRegs;
            try
            {
                noRegs = (bytes.Length + 1) / 2;
                currReg = startReg;
                lock (mHash.SyncRoot)
                {
                    for (int i = 0; i < noRegs; i++)
                    {
                        if (mHash[currReg] == null)
                        {
                            return 201;
                        }
                        currReg++;
                    }

                    // Only the start offset is used; the copy relies on the covered registers
                    // sitting at consecutive offsets, as they do within one entry.
                    index = Convert.ToInt32(mHash[startReg]);
                }

                lock (mValues.SyncRoot)
                {
                    Array.Copy(bytes, 0, mValues, index, bytes.Length);
                }

                // At mCount 0 the write saves and mCount becomes 1. Writes 2 to 10 raise it to 10,
                // so write 11 saves again; writes 1, 11, 21 and so on reach the file.
                if ((mCount % 10) == 0)
                {
                    WriteToFile();
                    mCount = 1;
                }
                else
                {
                    mCount++;
                }

                return 0;
            }

            catch (Exception ex)
            {
                return 1;
            }
        }

        /// <summary>
        /// Copies bytes.Length bytes from the start register's offset, so the buffer must be sized
        /// for noRegs registers. A buffer reaching past the array makes Array.Copy throw, and 1 is
        /// returned.
        /// </summary>
        public int Read(int startReg, Int16 noRegs, ref byte[] bytes)
        {
            int index;
            Int16 i;
            int currReg;
           
            try
            {
                currReg = startReg;
                lock (mHash.SyncRoot)
                {
                    for (i = 0; i < noRegs; i++)
                    {
                        if (mHash[currReg] == null)
                        {
                            return 201;
                        }
                        currReg++;
                    }

                    index = Convert.ToInt32(mHash[startReg]);
                }

                lock (mValues.SyncRoot)
                {
                    Array.Copy(mValues, index, bytes, 0, bytes.Length);
                }
                return 0;
            }
            catch (Exception ex)
            {
                return 1;
            }
        }
	}
}
