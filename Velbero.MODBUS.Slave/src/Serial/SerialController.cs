/*
 * Runs the serial side of a Modbus slave. It reads frames from a Charon serial connection, raises
 * RequestReceived for requests addressed to this slave, and sends the answer through
 * WriteResponse. mIsWaiting links the two halves: a read request sets it, WriteResponse transmits
 * only while it is set, and a 650 ms timer or newly arriving bytes clear it. A repeat of the last
 * answered read request within one second gets the cached response without a new event. A 10
 * second watchdog started by OpenPort reopens the port when no data has arrived.
 */
using System;
using Charon.Communications;
using System.Threading;

namespace Velbero.MODBUS.Slave.Serial
{
	/// <summary>
	/// Summary description for SerialController.
	/// </summary>
	internal class SerialController
	{
        protected SerialConnection mSerCnn;

        private int mTimeOut;
        private Int16 mSlaveID;
        private int mTC35;
        /// <summary>
        /// True from the moment a read request is accepted until its response is sent, the timeout
        /// fires or more bytes arrive.
        /// </summary>
        private bool mIsWaiting;

        private string mPort;
        private int mBaud;
        private Parity mParity;
        private int mDataBits;
        private StopBits mStopbits;

        /// <summary>
        /// The last answered request, its time and its response, used to spot a repeated request;
        /// the request starts as eight zero bytes, with time DateTime.MaxValue.
        /// </summary>
        protected byte[] mLastMODBUSRequest;
        protected DateTime mLastMODBUSRequestTime;
        protected byte[] mCurrentMODBUSRequest;
        protected DateTime mCurrentMODBUSRequestTime;
        protected byte[] mLastMODBUSRequestResponsePacket;

        private TimerCallback mTimerCallback;
        private Timer mTimer;

        private Timer mPortTimer;
        private TimerCallback mPortTimerCallback;

        public SerialController()
		{
            mSerCnn = new SerialConnection();
            mSerCnn.LicenseKey = "YOUR-LICENSE-KEY";
            mSerCnn.FlowControl = FlowControl.None;
            mSerCnn.DataAvailable += new EventHandler(mSerCnn_DataAvailable);
            mIsWaiting = false;
            mLastMODBUSRequest = new byte[8];
            mLastMODBUSRequestTime = DateTime.MaxValue;
		}

        public void Dispose()
        {
            if (mPortTimer != null)
            {
                mPortTimer.Dispose();
                mPortTimer = null;
            }

            if (mTimer != null)
            {
                mTimer.Dispose();
            }

            if (mSerCnn != null && mSerCnn.IsOpen)
            {
                mSerCnn.Close();
            }

            FT.Zystem.Debug.DebugLog.Close();
        }
        
        #region PREDELEGATE_PERFORMANCE
        public event MODBUSRequestEventHandler RequestReceived;
        public event MODBUSRequestInvalidCRCEventHandler InvalidCRCRequestReceived;
        #endregion
        
        #region PROPERTIES
        public bool IsOpen
        {
            get
            {
                return mSerCnn.IsOpen;
            }
        }

        public int TimeOut
        {
            get { return mTimeOut; }
            set { mTimeOut = value; }
        }

        public Int16 SlaveAddress
        {
            get { return mSlaveID; }
            set { mSlaveID = value; }
        }

        /// <summary>
        /// Watchdog: if no data arrives for 10 seconds, the port is closed and reopened. ClosePort
        /// stops it and OpenPort starts it again.
        /// </summary>
        private void StartPortTimer()
        {
            if (mPortTimer == null)
            {
                mPortTimerCallback = new TimerCallback(PortTimerElapsed);
                mPortTimer = new Timer(mPortTimerCallback, null, 10000, 0);
            }
            else
            {
                mPortTimer.Change(10000, 0);
            }
        }

        /// <summary>
        /// Runs on a timer thread and returns at once if Dispose has cleared mPortTimer. ClosePort
        /// disarms the timer, so it is armed again only after the reopen call succeeds.
        /// </summary>
        private void PortTimerElapsed(object state)
        {
            if (mPortTimer == null)
            {
                return;
            }

            if (ClosePort() == 0)
            {
                // Reopens with the settings saved by OpenPort; parity and stop bits are those from
                // the last time OpenPort actually opened the port.
                mSerCnn.Open(mPort, mBaud, mParity, mDataBits, mStopbits);
                mPortTimer.Change(10000, 0);
            }
        }
        #endregion;

        #region INITIALIZE
        /// <summary>
        /// Saves the settings for the watchdog, opens the port if it is not already open, and
        /// starts the watchdog once the port is open. Returns 0 when open and 100 otherwise.
        /// </summary>
        public int OpenPort(string port, int baud, MODBUS.Serial.Parity parity, int databits, MODBUS.Serial.StopBits stopBits)
        {
            mPort = port;
            mBaud = baud;
            mDataBits = databits;

            int nChars = baud / 8;
            mTC35 = Convert.ToInt32((Math.Round((1 / nChars) * 3.5)));
            if (mTC35 == 0)
            {
                mTC35++;
            }

            //Set MODBUSComms Port
            if (!mSerCnn.IsOpen)
            {
                mParity = GetCharonCommunicationsParity(parity);
                mStopbits = GetCharonCommunicationsStopBits(stopBits);

                mSerCnn.Open(mPort, baud, mParity, mDataBits, mStopbits);
            }

            if (mSerCnn.IsOpen)
            {
                StartPortTimer();
                return 0;
            }

            return 100;
        }

        public int ClosePort()
        {
            try
            {
                if (mPortTimer != null)
                {
                    // Timeout.Infinite disarms the watchdog so it does not reopen a port closed on
                    // purpose.
                    mPortTimer.Change(Timeout.Infinite, 0);
                }

                if (mSerCnn != null && mSerCnn.IsOpen)
                {
                    mSerCnn.Close();
                }
                return 0;
            }
            catch (Exception ex)
            {
                return 1;
            }
        }

        /// <summary>
        /// Odd and Even map directly; any other value becomes Parity.None.
        /// </summary>
        private Charon.Communications.Parity GetCharonCommunicationsParity(MODBUS.Serial.Parity parity)
        {
            switch (parity)
            {
                case MODBUS.Serial.Parity.Odd:
                    return Charon.Communications.Parity.Odd;
                case MODBUS.Serial.Parity.Even:
                    return Charon.Communications.Parity.Even;
                default:
                    return Charon.Communications.Parity.None;
            }
        }

        /// <summary>
        /// One and Two map directly; any other value becomes StopBits.None.
        /// </summary>
        private Charon.Communications.StopBits GetCharonCommunicationsStopBits(MODBUS.Serial.StopBits stopbits)
        {
            switch (stopbits)
            {
                case MODBUS.Serial.StopBits.One:
                    return Charon.Communications.StopBits.One;
                case MODBUS.Serial.StopBits.Two:
                    return Charon.Communications.StopBits.Two;
                default:
                    return Charon.Communications.StopBits.None;
            }
        }

        #endregion;

        #region IO
        /// <summary>
        /// Raised by the connection when bytes arrive. It consumes the buffer a byte or a frame at
        /// a time, skipping bytes until one equals the slave address, then handles the frame by its
        /// function code.
        /// </summary>
        private void mSerCnn_DataAvailable(object sender, EventArgs e)
        {
            MODBUSFunction func;
            byte[] tempBuff;
            Int16 slaveID;

            mIsWaiting = false;
            // The 150 ms pause gives the rest of a frame time to arrive before BytesAvailable is
            // checked.
            Thread.Sleep(150);
            while (mSerCnn.BytesAvailable() > 0)
            {
                if(mPortTimer != null)
                {
                    // Any incoming data pushes the watchdog back another 10 seconds.
                    mPortTimer.Change(10000, 0);
                }

                FT.CPU.LED.LEDController.ChangeLEDStatus(4, true);
                if (!mIsWaiting)
                {
                    slaveID = Convert.ToInt16(mSerCnn.PeekByte());
                    if (slaveID == mSlaveID)
                    {
                        slaveID = Convert.ToInt16(mSerCnn.ReadByte());
                        // The function byte is only peeked, so it is still unread when the frame
                        // is read below.
                        func = (MODBUSFunction)mSerCnn.PeekByte();

                        switch (func)
                        {
                            case MODBUSFunction.ReadInputRegisters:
                            case MODBUSFunction.ReadHoldingRegisters:
                                // A read request is eight bytes: address, function, two
                                // start-address bytes, two count bytes and two CRC bytes. With the
                                // address consumed, more than seven bytes left means extra data,
                                // and the whole buffer is discarded.
                                if (mSerCnn.BytesAvailable() > 7)
                                {
                                    mSerCnn.ReadToEnd();
                                    continue;
                                }

                                tempBuff = new byte[8];
                                tempBuff[0] = Convert.ToByte(slaveID);
                                mSerCnn.Read(ref tempBuff, 1, 7);

                                // Set before the event is raised, so a handler that answers
                                // synchronously finds mIsWaiting true and its WriteResponse is
                                // sent.
                                mIsWaiting = true;
                                // A frame whose last two bytes, the CRC, match the last answered
                                // request within one second is treated as a retry and answered
                                // from the cache.
                                if (this.IsSameRequest(tempBuff, mLastMODBUSRequest) && (DateTime.Now <= mLastMODBUSRequestTime.AddSeconds(1)))
                                {
                                    WriteResponse(mLastMODBUSRequestResponsePacket);
                                    mIsWaiting = false;
                                }
                                else
                                {
                                    mCurrentMODBUSRequest = tempBuff;
                                    // Arms the 650 ms timeout before the event is raised, so a
                                    // response coming later than that is dropped by WriteResponse.
                                    this.StartTimeOutTimer();
                                    OnRequestReceived(new MODBUSRequestEventArgs(new MODBUSFunctionRequest(tempBuff)));
                                }

                                mCurrentMODBUSRequestTime = DateTime.Now;
                                continue;

                            case MODBUSFunction.ReadCoilStatus:
                                // For this and the following function codes, the event is built
                                // from values other than the frame bytes, which stay in the buffer
                                // for the next pass of the loop.
                                OnRequestReceived(new MODBUSRequestEventArgs(new MODBUSFunctionRequest(MODBUSFunction.ReadCoilStatus, mSlaveID)));
                                continue;

                            case MODBUSFunction.ReadInputStatus:
                                OnRequestReceived(new MODBUSRequestEventArgs(new MODBUSFunctionRequest(MODBUSFunction.ReadCoilStatus, mSlaveID)));
                                continue;

                            case MODBUSFunction.ReadWriteMultipleRegisters:
                                OnRequestReceived(new MODBUSRequestEventArgs(new MODBUSFunctionRequest(MODBUSFunction.ReadCoilStatus, mSlaveID)));
                                continue;

                            case MODBUSFunction.ForceSingleCoil:
                                OnRequestReceived(new MODBUSRequestEventArgs(new MODBUSFunctionRequest(MODBUSFunction.ReadCoilStatus, mSlaveID)));
                                continue;

                            case MODBUSFunction.ForceMultipleCoils:
                                OnRequestReceived(new MODBUSRequestEventArgs(new MODBUSFunctionRequest(MODBUSFunction.ReadCoilStatus, mSlaveID)));
                                continue;

                            case MODBUSFunction.PresetMultipleRegisters:
                                OnRequestReceived(new MODBUSRequestEventArgs(new MODBUSFunctionRequest(MODBUSFunction.ReadCoilStatus, mSlaveID)));
                                continue;

                            case MODBUSFunction.PresetSingleRegister:
                                OnRequestReceived(new MODBUSRequestEventArgs(new MODBUSFunctionRequest(MODBUSFunction.ReadCoilStatus, mSlaveID)));
                                continue;

                            default:
                                // An unknown function code drops one byte so the scan moves on.
                                mSerCnn.ReadByte();
                                continue;
                        }
                    }
                    else
                    {
                        // A byte that is not this slave's address is dropped, so the scan lines up
                        // again on the next matching byte.
                        mSerCnn.ReadByte();
                    }
                }
                else
                {
                    // Bytes arriving while a response is still pending are discarded, and the wait
                    // is cancelled.
                    mIsWaiting = false;
                    mSerCnn.ReadToEnd();
                }

            }

            FT.CPU.LED.LEDController.ChangeLEDStatus(4, false);
        }


        /// <summary>
        /// Compares only the last two bytes of each array, which hold the CRC in a Modbus RTU
        /// frame. A null array or one shorter than two bytes throws inside the try and returns
        /// false.
        /// </summary>
        private bool IsSameRequest(byte[] request1, byte[] request2)
        {
            try
            {
                if ((request1[request1.Length - 2] == request2[request2.Length-2]) && (request1[request1.Length - 1] == request2[request2.Length-1]))
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends only if a request is pending and no unread bytes are in the buffer; otherwise
        /// nothing is sent, but 0 is still returned. mIsWaiting is cleared either way, so a second
        /// call for the same request sends nothing.
        /// </summary>
        public int WriteResponse(byte[] response)
        {
            try
            {
                if (mIsWaiting && (mSerCnn.BytesAvailable() == 0))
                {
                    if(Velbero.FT.Configuration.Reader.RS485)
                    {
                        // When the configuration's RS485 flag is set, RTS is raised for the length
                        // of the write and lowered afterwards.
                        mSerCnn.Rts = true;
                        mSerCnn.Flush(true);
                        mSerCnn.Write(response, 0, response.Length);
                        mSerCnn.Rts = false;
                    }
                    else
                    {
                        mSerCnn.Flush(true);
                        mSerCnn.Write(response, 0, response.Length);
                    }
                    
                    // Recording the answered request, its time and its response is what lets
                    // mSerCnn_DataAvailable spot a repeat.
                    mLastMODBUSRequest = mCurrentMODBUSRequest;
                    mLastMODBUSRequestTime = mCurrentMODBUSRequestTime;
                    mLastMODBUSRequestResponsePacket = response;
                }

                mIsWaiting = false;
                return 0;

            }
            catch (Exception ex)
            {
                return 1;
            }
        }
        #endregion;

        #region INTERNALS
        /// <summary>
        /// A dueTime of 650 ms with period 0 makes the timer fire once; each new request re-arms it
        /// with Change.
        /// </summary>
        private void StartTimeOutTimer()
        {
            if (mTimer == null)
            {
                mTimerCallback = new TimerCallback(TimerElapsed);
                mTimer = new Timer(mTimerCallback, null, 650, 0);
            }
            else
            {
                mTimer.Change(650, 0);
            }
            
        }

        /// <summary>
        /// Runs on a timer thread; clearing mIsWaiting makes a later WriteResponse for that request
        /// send nothing.
        /// </summary>
        private void TimerElapsed(Object state)
        {
            mIsWaiting = false;            
        }
        #endregion;

        #region EVENTS

		protected virtual void OnRequestReceived(MODBUSRequestEventArgs e)
		{
			if (RequestReceived != null)
				this.RequestReceived(this, e);
		}

		protected virtual void OnInvalidCRCRequestReceived(System.EventArgs e)
		{
			if (InvalidCRCRequestReceived != null)
				this.InvalidCRCRequestReceived(this,e);
		}
        #endregion;
    }
}
