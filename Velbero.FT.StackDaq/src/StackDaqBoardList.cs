using System;
using System.IO;
using System.Collections;

using Velbero.FT.StackDaq.DataModules;

namespace Velbero.FT.StackDaq
{
	/// <summary>
    /// The BoardList class will already contain a collection of all channels
    /// that will exist in the list.  This will allow for data to be returned
    /// as requested.
	/// </summary>
    public class StackDaqBoardList
    {
        /// <summary>
        /// Keyed by the address text taken from the file. It is filled only by the static
        /// constructor and never changed afterwards.
        /// </summary>
        private static Hashtable StackDaqs;

        #region Constructor
        /// <summary>
        /// Static constructor to create only one instance of the board list
        /// </summary>
        static StackDaqBoardList()
        {
            StackDaqs = new Hashtable();
            // A missing file leaves the list empty, so every lookup returns null or false.
            if(File.Exists("\\Storage Card\\Velbero\\IO\\ioboards.cfg") == true)
            {
		        // If Read throws, for example on a duplicate address, reading stops there: the
		        // boards read before that line are kept and the reader is closed.
		        StreamReader sr = new StreamReader("\\Storage Card\\Velbero\\IO\\ioboards.cfg");
                try
                {
                    Read(ref sr);
                }
                catch
                {
                }
                finally
                {
                    sr.Close();
                }
            }
        }
        #endregion

        #region Getters
        /// <summary>
        /// Returns the board instance of the DataModule that corresponds
        /// </summary>
        /// <param name="address">The MAC id of the board on the network</param>
        /// <returns>Data Module object which can access board</returns>
        public static StackDaqDataModule GetStackDaqDataModuleByAddress(String address)
        {
            // An unknown address returns null. Matching is exact and case-sensitive.
            return (StackDaqDataModule)StackDaqs[address];
        }

        /// <summary>
        /// Queries for the type of board and returns if true or false
        /// </summary>
        /// <param name="address">Address to be checked</param>
        /// <param name="type">Type of stackdaq</param>
        /// <returns>True if it exists and is of the type, false if not</returns>
        public static bool IsStackDaqDataModuleOfType(String address, StackDaqModuleType type)
        {
            StackDaqDataModule module = (StackDaqDataModule)StackDaqs[address];
            if(module != null && module.ModuleType == type)
                return true;

            return false;
        }
        #endregion

        #region Read
        /// <summary>
        /// Reads a stream from a streamreader and builds dictionary of type and address
        /// pairs to create each of the stackdaq modules
        /// </summary>
        private static void Read(ref StreamReader sr)
        {
            string line = null;
            string address = null;
            while(sr.Peek() != -1)
            {
                //Parse the line of the file and create the boards for the system
                line = sr.ReadLine();
                // The first model found wins and lines naming no known model are skipped. The
                // address is what follows the model: "SD-DAC 01010" gives address "01010".
                if(line.IndexOf("SD-ADC") >= 0)
                {
                    address = GetAddress(line,"SD-ADC");
                    StackDaqs.Add(address,new StackDaqDataModule(StackDaqModuleType.AnalogInput, address));
                }
                else if(line.IndexOf("SD-DAC") >= 0)
                {
                    address = GetAddress(line,"SD-DAC");
                    // Only analog output boards get a subclass with commands; every other type
                    // uses the base class.
                    StackDaqs.Add(address,new StackDaqAnalogOutputModule(address));
                }
                else if(line.IndexOf("SD-TCI") >= 0)
                {
                    address = GetAddress(line,"SD-TCI");
                    StackDaqs.Add(address,new StackDaqDataModule(StackDaqModuleType.ThermocoupleInput, address));
                }
                else if(line.IndexOf("SD-DIO") >= 0)
                {
                    address = GetAddress(line,"SD-DIO");
                    StackDaqs.Add(address,new StackDaqDataModule(StackDaqModuleType.DigitalIO, address));
                }
                else if(line.IndexOf("SD-SSR") >= 0)
                {
                    address = GetAddress(line,"SD-SSR");
                    StackDaqs.Add(address,new StackDaqDataModule(StackDaqModuleType.SolidStateRelay, address));
                }
                else if(line.IndexOf("SD-PCT") >= 0)
                {
                    address = GetAddress(line,"SD-PCT");
                    StackDaqs.Add(address,new StackDaqDataModule(StackDaqModuleType.PulseCount, address));
                }
                else if(line.IndexOf("SD-SMD") >= 0)
                {
                    address = GetAddress(line,"SD-SMD");
                    StackDaqs.Add(address,new StackDaqDataModule(StackDaqModuleType.StepperMotor, address));
                }
                else if(line.IndexOf("SD-MPI") >= 0)
                {
                    address = GetAddress(line,"SD-MPI");
                    StackDaqs.Add(address,new StackDaqDataModule(StackDaqModuleType.SerialExtender, address));
                }
            }
        }

        /// <summary>
        /// Returns just the address from a string line
        /// </summary>
        /// <param name="line">Complete line from file</param>
        /// <param name="model">Known stackdaq model name</param>
        /// <returns>Address of the stackdaq</returns>
        private static String GetAddress(String line, String model)
        {
            // The line always contains the model, so the cut cannot run past its end.
            return line.Substring(line.IndexOf(model) + model.Length).Trim();
        }
        #endregion
    }
}
