/*
 * Serial form of SlaveServer. It owns a SerialController, passes that controller's RequestReceived
 * on through the base class event, and hands port control and responses to it. StartSlaveServer
 * must follow OpenPort: it fails while the port is closed and copies SlaveAddress to the
 * controller only when it succeeds.
 */
using System;

namespace Velbero.MODBUS.Slave.Serial
{
	/// <summary>
	/// Summary description for SlaveServerSerial.
	/// </summary>
    internal class SlaveServerSerial : SlaveServer
	{
        protected SerialController mSerCnn;

		public SlaveServerSerial()
		{
            mSerCnn = new SerialController();
            mSerCnn.RequestReceived += new MODBUSRequestEventHandler(mSerCnn_RequestReceived);
		}

        public SlaveServerSerial(Int16 id) : base(id)
        {
            mSerCnn = new SerialController();
            mSerCnn.RequestReceived += new MODBUSRequestEventHandler(mSerCnn_RequestReceived);
        }

        public override void Dispose()
        {
            if (mSerCnn != null)
            {
                mSerCnn.Dispose();
            }
            
            base.Dispose();
        }
    
        /// <summary>
        /// Creates a controller only when none exists, since both constructors already make one.
        /// Returns the controller's code: 0 when open, 100 when not.
        /// </summary>
        public override int OpenPort(string port, int baud, MODBUS.Serial.Parity parity, int databits, MODBUS.Serial.StopBits stopBits)
        {
            if (mSerCnn == null)
            {
                mSerCnn = new SerialController();                
            }

            return mSerCnn.OpenPort(port, baud, parity, databits, stopBits);
        }

        public override int ClosePort()
        {
            return mSerCnn.ClosePort();
        }

        /// <summary>
        /// Returns 101 if the port is not open, 1 on an exception, otherwise 0. A later change to
        /// SlaveAddress reaches the controller only when this is called again.
        /// </summary>
        public override int StartSlaveServer()
        {
            try
            {
                if (!mSerCnn.IsOpen)
                {
                    return 101;
                }
                mSerCnn.SlaveAddress = SlaveAddress;

                // All register data lives in MODBUSDataManager's static fields; this instance is
                // kept so Dispose can release those stores.
                if (mDataManager == null)
                {
                    mDataManager = new MODBUSDataManager();
                }

                return 0;
            }

            catch (Exception ex)
            {
                return 1;
            }
        }

        /// <summary>
        /// Does nothing and returns 0; the port stays open until ClosePort.
        /// </summary>
        public override int StopSlaveServer()
        {
            return 0;
        }

		protected override void OnRequestReceived(MODBUSRequestEventArgs e)
		{
			base.OnRequestReceived(e);
		}

        #region EVENT_HANDLERS
        #endregion;

        #region OVERLOADED_EVENTS
        private void mSerCnn_RequestReceived(object sender, MODBUSRequestEventArgs e)
        {
            this.OnRequestReceived(e);
        }
        #endregion;


        public override int WriteResponse(byte[] response)
        {
            return mSerCnn.WriteResponse(response);
        }
    }
}
