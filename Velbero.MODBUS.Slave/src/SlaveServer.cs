/*
 * Base for Modbus slave servers. Its port, start, stop and response methods return 1, the failure
 * code used across these classes, until a transport subclass overrides them. RequestReceived is
 * raised through OnRequestReceived, which subclasses call when their transport reports a request.
 */
using System;
using System.Net.Sockets;

namespace Velbero.MODBUS.Slave
{
	/// <summary>
	/// Summary description for SlaveServer.
	/// </summary>
	internal class SlaveServer
	{
        /// <summary>
        /// Address the serial subclass copies to its controller in StartSlaveServer, where it is
        /// used to pick out incoming frames.
        /// </summary>
        public Int16 SlaveAddress;
        protected MODBUSDataManager mDataManager;

		public SlaveServer()
		{
		}

        public SlaveServer(Int16 id)
        {
            SlaveAddress = id;
        }

        public event MODBUSRequestEventHandler RequestReceived;

        /// <summary>
        /// Disposing the data manager also disposes the shared static register stores.
        /// </summary>
        public virtual void Dispose()
        {
            if (mDataManager != null)
            {
                mDataManager.Dispose();
            }
        }

        public virtual int StartSlaveServer()
        {
            return 1;
        }

        public virtual int StopSlaveServer()
        {
            return 1;
        }

        public virtual int WriteResponse(byte[] response)
        {
            return 1;
        }

        public virtual int OpenPort()
        {
            return 1;
        }

        public virtual int OpenPort(string port, int baud, MODBUS.Serial.Parity parity, int databits, MODBUS.Serial.StopBits stopBits)
        {
            return 1;
        }

        public virtual int ClosePort()
        {
            return 1;
        }

		protected virtual void OnRequestReceived(MODBUSRequestEventArgs e)
		{
			if (RequestReceived != null)
            {
				this.RequestReceived(this, e);
            }
		}
	}
}
