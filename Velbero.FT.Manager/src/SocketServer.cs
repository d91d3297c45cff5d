using System;
using System.Net.Sockets;
using System.Net;
using System.Threading;

namespace Velbero.FT.Manager
{
    public class SocketServer
    {
        public delegate void DataReceivedEventHandler(byte[] pData);
        public delegate void ClientConnectedEventHandler(EndPoint pEndPoint);
        public delegate void ClientDisconnectedEventHandler();
        public delegate void AbortLastCommandEventHandler(byte[] pData);
        public delegate void IsResponseExpectedEventHandler(byte[] pData, out bool pIsResponseExpected);
        public delegate void IsMoreDataExpectedEventHandler(byte[] pData, out bool pIsMoreDataExpected);

        public event DataReceivedEventHandler DataReceived;
        public event ClientConnectedEventHandler ClientConnected;
        public event ClientDisconnectedEventHandler ClientDisconnected;
        public event AbortLastCommandEventHandler LastCommandAborted;
        public event IsResponseExpectedEventHandler ResponseExpected;
        public event IsMoreDataExpectedEventHandler MoreDataExpected;

        private DataQueue mDataQueue;
        private Socket mClientSocket = null;

        public AsyncCallback pfnWorkerCallBack ;
        public AsyncCallback m_pfnCallBack;

        private Socket mMainSocket;
        private string mLastErrorMessage;
        private bool mIsListening = false;

        public SocketServer()
		{
            mDataQueue = new DataQueue();
            m_pfnCallBack = new AsyncCallback(AsyncDataReceived);
            mIsListening = false;
		}

        public bool IsListening
        {
            get { return mIsListening; }
        }

        public bool IsConnected
        {
            get 
            { 
                if (mClientSocket == null)
                {
                    return false;
                }
                return mClientSocket.Connected; 
            }
        }

        public string LastErrorMessage
        {
            get { return mLastErrorMessage; }
            
        }

        public bool StartListening(string pIPAdress, string pPort)
        {
            IPAddress ip = null;
            int port = -1;
            try
            {
                if (pIPAdress.Trim().ToUpper() == "ANY")
                {
                    ip = IPAddress.Any;
                }
                else
                {
                    ip = IPAddress.Parse(pIPAdress);
                }

                if (pPort.Trim().Length > 0)
                {
                    port = Convert.ToInt32(pPort);
                }
                else
                {
                    port = Constants.ServerListeningPort;
                }
            }
            catch
            {
                mLastErrorMessage = "Error Parsing IP Address or Port Number";
                return false;
            }

            if (ip != null && port > -1)
            {
                return StartListening(ip, port);
            }
            return false;
        }

        public bool StartListening(IPAddress pIPAdress, int pPort)
        {
            mMainSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp); 
            // Create the listening socket...
            IPEndPoint ipLocal = new IPEndPoint(pIPAdress, pPort);
            try
            {
                // Bind to local IP Address...
                mMainSocket.Bind(ipLocal);
                // Start listening...
                mMainSocket.Listen(4);
                // Create the call back for any client connections...
                mMainSocket.BeginAccept(new AsyncCallback(OnClientConnect), null);
                mIsListening = true;
                return true;
            }
            catch (SocketException se)
            {
                mLastErrorMessage = se.Message;
                mIsListening = false;
                return false;
            }
        }

        public bool StopListening()
        {
            mIsListening = false;
            return true;
        }

        /// <summary>
        /// This call back is hit when a new client connects, The socket is closed in the 
        /// Disconnect method.
        /// </summary>
        /// <param name="asyn"></param>
        public void OnClientConnect(IAsyncResult asyn)
        {
            try
            {
                // Here we complete/end the BeginAccept() asynchronous call
                // by calling EndAccept() - which returns the reference to
                // a new Socket object
                mClientSocket = mMainSocket.EndAccept(asyn);
                OnConnected(mClientSocket.RemoteEndPoint);

                mDataQueue = new DataQueue();
                WaitForDataAsync(mClientSocket);

                // Re-create the call back for anyone else who wants to come in...
                mMainSocket.BeginAccept(new AsyncCallback(OnClientConnect), null);
            }
            catch (SocketException se)
            {
                mLastErrorMessage = se.Message;
                // Keep accepting the clients that come after this one
                mMainSocket.BeginAccept(new AsyncCallback(OnClientConnect), null);
                return;
            }
        }

        public bool Disconnect()
        {
            if (mClientSocket != null)
            {
                try
                {
                    try
                    {
                        mClientSocket.Shutdown(SocketShutdown.Both);
                    }
                    catch (Exception e)
                    { }
                }
                finally
                {
                    mClientSocket.Close();
                    mClientSocket = null;
                }
            }

            OnDisconnected();
            return true;
        }

        public bool SendData(byte[] pData)
        {
            try
            {
                if (mDataQueue == null)
                {
                    mDataQueue = new DataQueue();
                }
                mDataQueue.Enqueue(pData);
                return TransmitData();
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void OnDataReceived(byte[] pData)
        {
            if (DataReceived != null)
            {
                DataReceived(pData);
            }
        }

        private void OnConnected(EndPoint pEndPoint)
        {
            if (ClientConnected != null)
            {
                ClientConnected(pEndPoint);
            }
        }

        private void OnDisconnected()
        {
            if (ClientDisconnected != null)
            {
                ClientDisconnected();
            }
        }

        private void OnLastCommandAborted(byte[] pData)
        {
            if (LastCommandAborted != null)
            {
                LastCommandAborted(pData);
            }
        }

        /// <summary>
        /// Sends an event to determine whether a response is expected for 
        /// the FT Command that is currently been sent....
        /// </summary>
        /// <returns></returns>
        private bool OnResponseExpected(byte[] pData)
        {
            bool isResponseExpected = false;
            if (ResponseExpected != null)
            {
                ResponseExpected(pData, out isResponseExpected);
            }

            return isResponseExpected;
        }

        private bool OnMoreDataExpected(byte[] pData)
        {
            bool isMoreDataExpected = false;
            if (MoreDataExpected != null)
            {
                MoreDataExpected(pData, out isMoreDataExpected);
            }
            return isMoreDataExpected;
        }

        private bool TransmitData()
        {
            int tryCount = 0;
            while (mDataQueue.HasData)
            {
                /// NOTE: DO NOT DEQUEUE THE DATA HERE....
                byte[] pData = mDataQueue.Peek();

                /// Transmit the current one and wait for an acknowledgement
                /// Send without doing anything...
                try
                {
                    mClientSocket.Send(pData);
                    Thread.Sleep(150);
                }
                catch (Exception)
                {
                    return false;
                }

                /// Set Socket Recieve Timeout...
                SetSocketRecieveTimeout(ref mClientSocket, Constants.SocketReceiveTimeout);

                /// Wait for an acknowledgement using the same socket...
                bool isACK;
                try
                {
                    isACK = ReceiveCRC();
                    if (isACK)
                    {
                        /// Dequeue the data as it has been sent and we have received the acknowledgement...
                        mDataQueue.Dequeue();

                        /// Check whether a response is expected..
                        /// If a response is expected then wait for data...
                        bool isResponseExpected = OnResponseExpected(pData);
                        if (isResponseExpected)
                        {
                            WaitForData();
                        }
                    }
                    else
                    {
                        /// Implement a retry...
                        if (tryCount >= Constants.SocketReceiveMaxRetryCount)
                        {
                            /// Stop looping here and return as we have not received
                            /// a CRC even after 3 tries...
                            AbortLastCommand(mDataQueue.Dequeue());
                        }
                        tryCount++;
                    }
                }
                catch (Exception)
                {
                    /// Implement a retry...
                    if (tryCount >= Constants.SocketReceiveMaxRetryCount)
                    {
                        /// Stop looping here and return as we have not received
                        /// a CRC even after 3 tries...
                        AbortLastCommand(mDataQueue.Dequeue());
                    }
                    tryCount++;
                }
            }
            return true;
        }

        /// <summary>
        /// This method dequeues the current command and fires an event 
        /// to notify the listener about the abort
        /// </summary>
        /// <param name="pData"></param>
        private void AbortLastCommand(byte[] pData)
        {
            /// Clear the queue, this informs any one hanging around waiting for a message/queue to be 
            /// empty to return...
            mDataQueue.Clear();

            /// Fire an event here to notify listeners that the last command has been aborted..
            OnLastCommandAborted(pData);

            /// Go back to listening for messages
            WaitForDataAsync();
        }

        private SocketCommand GetSocketCommand(byte[] pData)
        {
            try
            {
                return (SocketCommand)pData[0];
            }
            catch
            {
                return SocketCommand.Invalid;
            }
        }

        /// <summary>
        /// Sends the response immediately..
        /// </summary>
        /// <param name="pData"></param>
        private bool SendImmediately(byte[] pData)
        {
            if (mClientSocket != null)
            {
                try
                {
                    mClientSocket.Send(pData);
                    return true;
                }
                catch (Exception)
                {
                    
                }
            }
            return false;
        }

        /// This method calls the overloaded method using the currently
        /// active Client Socket...
        public void WaitForDataAsync()
        {
            WaitForDataAsync(mClientSocket);
        }

        /// This method sets up a packet for waiting for data from
        /// the FT Client
        /// 
        private void WaitForDataAsync(Socket pClientSocket)
        {
            try
            {
                /// Set the recieving socket
                FTSocketPacket packet = new FTSocketPacket();
                packet.Socket = pClientSocket;

                /// Set up the wait for data operation...
                WaitForDataAsync(packet);
            }
            catch
            { 
            }
        }

        /// <summary>
        /// Waits for data using Async pattern
        /// </summary>
        private void WaitForDataAsync(FTSocketPacket pPacket)
        {
            try
            {
                /// WaitForData Asynchronously
                pPacket.Socket.BeginReceive(pPacket.Buffer,
                                           pPacket.StartIndex,
                                           pPacket.Buffer.Length - pPacket.StartIndex,
                                           SocketFlags.None,
                                           m_pfnCallBack,
                                           pPacket);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Data Received function
        /// </summary>
        private void AsyncDataReceived(IAsyncResult asyn)
        {
            try
            {
                FTSocketPacket pkt = (FTSocketPacket)asyn.AsyncState;
                int bytesReceived = pkt.Socket.EndReceive(asyn);

                // Zero bytes returned means client dropped connection...
                if (bytesReceived == 0)
                {
                    Disconnect();
                    return;
                }

                /// A packet can arrive in pieces: wait for the rest of the buffer
                pkt.StartIndex += bytesReceived;
                if (pkt.StartIndex < pkt.Buffer.Length)
                {
                    WaitForDataAsync(pkt);
                    return;
                }

                /// Check whether we have received a variable length packet, 
                /// if we have received a variable length packet then the GetVariableLength
                /// method will set up another packet to received the data 
                /// as required.
                /// 
                /// If this method (GetVariableLength) returns true then the incoming packet
                /// is variable length, hence we simply return...
                bool isVariableLength = GetVariableLength(pkt.Header, pkt, false);
                if (isVariableLength)
                {
                    return;
                }

                /// Send the CRC here...
                /// NOTE: This should only be sent if the data received does not
                /// have a header or is a variable length packet. This is because
                /// the packet will not be properly formed at this point otherwise...
                /// 
                /// Also do not send back CRC for a Header, which will cause an infinite loop
                bool isValidCRC = ProcessAndSendCRC16(pkt.Buffer);
                if (isValidCRC)
                {
                    /// Let the recipient know that data has been recieved here...                
                    pkt.Buffer = CRC16.RemoveCRC16(pkt.Buffer);
                    OnDataReceived(pkt.Buffer);
                }
                
                /// Check if more data is expected for the socket command, this is a call back from 
                /// the Firmware Serial Port method because the incoming packet was transferred 
                /// via that mechanism.. A packet with an invalid CRC is sent again by the client.
                bool isMoreData = OnMoreDataExpected(pkt.Buffer);
                if (isMoreData || !isValidCRC)
                {
                    /// Find out what the command is
                    SocketCommand command = GetSocketCommand(pkt.Buffer);

                    if(command == SocketCommand.FirmwareUpgrade)
                    {
                        int packetNumber = (int)pkt.Buffer[5];
                    }
                    
                    /// Wait until data begins..
                    WaitForData();
                }
            }
            catch (SocketException)
            {
                /// The connection is lost (e.g. reset by the client)
                Disconnect();
            }
            catch
            {
            }
        }

        /// <summary>
        /// This method starts waiting for data from the Threading point of view
        /// </summary>
        private void WaitForData()
        {
            try
            {
                FTSocketPacket pkt = new FTSocketPacket();
                WaitForData(pkt);
            }
            catch(Exception e)
            {
            }
        }

        /// <summary>
        /// This method starts waiting for data from the Threading point of view
        /// </summary>
        private bool WaitForData(FTSocketPacket pkt)
        {
            pkt.Socket = mClientSocket;
            try
            {
                int bytesReceived = mClientSocket.Receive(pkt.Buffer, pkt.StartIndex, pkt.Buffer.Length - pkt.StartIndex, SocketFlags.None);                
                if (bytesReceived == 0)
                {
                    Disconnect();
                    return false;
                }

                /// A packet can arrive in pieces: wait for the rest of the buffer
                pkt.StartIndex += bytesReceived;
                if (pkt.StartIndex < pkt.Buffer.Length)
                {
                    return WaitForData(pkt);
                }

                /// Process the data here...
                SyncDataReceived(pkt);
            }
            catch (Exception e)
            {
                mLastErrorMessage = "Error receiving data from server. Error Message: " + e.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Data Received method would be used for receiving data with 
        /// Variable length packets..
        ///  
        /// NOTE: This only handles variable length headers and this 
        /// method should only be called within a wait for data
        /// </summary>
        ///
        private void SyncDataReceived(FTSocketPacket pPacket)
        {
            try
            {
                /// Check whether we have received a variable length packet, 
                /// if we have received a variable length packet then the GetVariableLength
                /// method will set up another packet to received the data 
                /// as required.
                /// 
                /// If this method (GetVariableLength) returns true then the incoming packet
                /// is variable length, hence we simply return...
                bool isVariableLength = GetVariableLength(pPacket.Header, pPacket, true);
                if (isVariableLength)
                {
                    return;
                }

                /// Send the CRC here...
                /// NOTE: This should only be sent if the data received does not
                /// have a header or is a variable length packet. This is because
                /// the packet will not be properly formed at this point otherwise...
                bool isValidCRC = ProcessAndSendCRC16(pPacket.Buffer);
                /// Let the recipient know that data has been recieved here...                
                if (isValidCRC)
                {
                    pPacket.Buffer = CRC16.RemoveCRC16(pPacket.Buffer);
                    OnDataReceived(pPacket.Buffer);
                }                    

                /// Check if more data is expected for the socket command, this is a call back from 
                /// the Firmware Serial Port method because the incoming packet was transferred 
                /// via that mechanism.. A packet with an invalid CRC is sent again by the client.
                bool isMoreData = OnMoreDataExpected(pPacket.Buffer);
                if (isMoreData || !isValidCRC)
                {
                    /// Wait until data begins..
                    WaitForData();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Waits for the acknowledgement packet of a command sent to
        /// the FT and checks whether it reports a valid CRC
        /// </summary>
        private bool  ReceiveCRC()
        {
            /// Structured Packet... but for the purposes of simplicity we will
            /// allocate an array of bytes here
            byte[] ackBuffer = new byte[VelberoAcknowledgementPacket.PacketLength];

            try
            {
                ///  Socket Recieve Timeout is implemented in the socket itself...
                int receivedBytes = mClientSocket.Receive(ackBuffer, 0, ackBuffer.Length, SocketFlags.None);

                /// Check whether it is a valid CRC...                
                if (CRC16.CheckCRC16(ackBuffer))
                {
                    /// 0 means valid....
                    if (ackBuffer[1] == (byte)CRCCheckResult.Valid)
                    {
                        mLastErrorMessage = string.Empty;
                        return true;
                    }
                    else
                    {
                        mLastErrorMessage = "Invalid CRC received... Packet sent was corrupted... lets try to send again...";
                        return false;
                    }
                }
                else
                {
                    mLastErrorMessage = "Invalid CRC of CRC Packet";
                    return false;
                }
            }
            catch (Exception e)
            {
                mLastErrorMessage = "Error receiving CRC from Client. Error Message: " + e.Message;
                return false;
            }
        }

        private bool ProcessAndSendCRC16(byte[] pData)
        {
            CRCCheckResult result = CRCCheckResult.Invalid;
            /// Check the CRC16 of the Received packet...                
            if (CRC16.CheckCRC16(pData))
            {
                result = CRCCheckResult.Valid;
            }

            /// Send back Acknowledgements....
            VelberoAcknowledgementPacket ack = new VelberoAcknowledgementPacket(result);
            try
            {
                mClientSocket.Send(ack.ToBytes());                
            }
            catch (Exception e)
            {
            }

            return result == CRCCheckResult.Valid;
        }

        /// <summary>
        /// This method checks whether the command is a variable length command, if it isn't
        /// then it simply returns false...
        /// </summary>
        /// <param name="pHeader"></param>
        /// <param name="pkt"></param>
        /// <returns></returns>
        private bool GetVariableLength(byte pHeader, FTSocketPacket pkt, bool IsSynchronous)
        {
            int dataLength = 0;
            try
            {
                /// Check if the header is a valid one..
                if (pHeader > (byte)SocketCommand.CRCReturn)
                {
                    mLastErrorMessage = "Invalid packet header received: " + pHeader;
                    return true;
                }

                /// We need to cache this in the SocketBuffer object later..
                SocketCommand command = (SocketCommand)pHeader;

                if(command == SocketCommand.CRCReturn)
                {
                    dataLength = VelberoAcknowledgementPacket.PacketLength;
                }
                else
                {
                    /// Create a temporary buffer to store the size of the packet
                    byte[] temp = new byte[4];

                    /// Copy the size of the packet here...
                    Array.Copy(pkt.Buffer, 1, temp, 0, 4);
                    dataLength = BitConverter.ToInt32(temp, 0);
                }

                /// Are we only expecting the header byte..
                if (pkt.Length < dataLength)
                {
                    pkt.Length = dataLength;
                    if (IsSynchronous)
                    {
                        WaitForData(pkt);
                    }
                    else
                    {
                        WaitForDataAsync(pkt);
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                mLastErrorMessage = "Error: " + e.Message;
            }
            return true;
        }

        private void SetSocketRecieveTimeout(ref Socket pSocket, int pSocketReceiveTimeout)
        {
            try
            {
                pSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, pSocketReceiveTimeout);
            }
            catch (Exception)
            {                
            }
        }
    }
}
