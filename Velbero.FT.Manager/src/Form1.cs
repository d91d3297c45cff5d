/*
 * Hosts a socket server on the device: the form starts listening a few seconds after it loads,
 * retrying until it succeeds, and routes each incoming packet by its first byte to file transfer,
 * file explorer, configuration, application control or firmware upgrade handlers. For each packet
 * it also answers two questions the SocketServer asks, whether more data follows and whether the
 * client is expected to respond, by reading bytes 0 and 5. A FirmwareUpgradeManager is created on
 * the first upgrade packet, and its kill, start and status events are answered by stopping,
 * launching or checking Velbero.FT.exe in \Storage Card\Startup. Replies go out through one
 * SocketServer, which the upgrade manager and the file explorer share.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Net.Sockets;
using System.Collections;
using System.Net;

namespace Velbero.FT.Manager
{
    public class Form1 : System.Windows.Forms.Form
    {
		   private System.Windows.Forms.Label label3;
		   private System.Windows.Forms.Label label2;
		   private System.Windows.Forms.TextBox textBoxPort;
		   private System.Windows.Forms.TextBox textBoxMsg;
		   private System.Windows.Forms.Button buttonStopListen;
		   private System.Windows.Forms.Label label1;
		   private System.Windows.Forms.TextBox textBoxIP;
		   private System.Windows.Forms.Button buttonStartListen;
		   public System.AsyncCallback pfnWorkerCallBack;

        /// <summary>
        /// Created by the first FirmwareUpgrade packet and kept from then on, so upgrade state
        /// carries across packets.
        /// </summary>
        FirmwareUpgradeManager mFirmwareUpgradeManager;

		   /// <summary>
		   /// Holds the file being received across FileTransfer packets; RequestFile replaces it
		   /// and then sets it back to null.
		   /// </summary>
		   FileTransferCommand mFileCommand;

		   SocketServer mSocketServer;
		   FTFileExplorer mFTFileExplorer;
		   private System.Windows.Forms.Button btnStartProcess;
        private System.Windows.Forms.Button btnKillProcess;

        /// <summary>
        /// Retry timer for starting the listener; it is disposed and set to null once listening
        /// succeeds.
        /// </summary>
        System.Threading.Timer mTimer;
        TimerCallback mTimerCallback;

        public string receivedPath = "\\Storage Card\\Startup";
        /// <summary>
        /// The socket handlers are attached here, before any listening starts; Form1_Load triggers
        /// listening later.
        /// </summary>
        public Form1()
        {
            InitializeComponent();


            mSocketServer = new SocketServer();
            mSocketServer.DataReceived += new SocketServer.DataReceivedEventHandler(mSocketServer_DataReceived);
            mSocketServer.ResponseExpected += new SocketServer.IsResponseExpectedEventHandler(mSocketServer_ResponseExpected);
            mSocketServer.MoreDataExpected += new SocketServer.IsMoreDataExpectedEventHandler(mSocketServer_MoreDataExpected);
            mSocketServer.ClientDisconnected += new SocketServer.ClientDisconnectedEventHandler(mSocketServer_ClientDisconnected);


            mFTFileExplorer = new FTFileExplorer(mSocketServer);
        }

        public static void Main(string[] args)
        {
            Application.Run(new Form1());
        }

        /// <summary>
        /// Builds the controls in code; the IP and port boxes start as "ANY" and "6661", which
        /// StartListening passes to the socket server as text, and the Load handler hooked here
        /// starts the listener.
        /// </summary>
        private void InitializeComponent()
        {
            buttonStartListen = new System.Windows.Forms.Button();
            textBoxIP = new System.Windows.Forms.TextBox();
            label1 = new System.Windows.Forms.Label();
            buttonStopListen = new System.Windows.Forms.Button();
            textBoxMsg = new System.Windows.Forms.TextBox();
            textBoxPort = new System.Windows.Forms.TextBox();
            label2 = new System.Windows.Forms.Label();
            label3 = new System.Windows.Forms.Label();
            btnStartProcess = new System.Windows.Forms.Button();
            btnKillProcess = new System.Windows.Forms.Button();
            // 
            // buttonStartListen
            // 
            buttonStartListen.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            buttonStartListen.Location = new System.Drawing.Point(224, 16);
            buttonStartListen.Size = new System.Drawing.Size(104, 32);
            buttonStartListen.Text = "Start";
            buttonStartListen.Click += new System.EventHandler(ButtonStartListenClick);
            // 
            // textBoxIP
            // 
            textBoxIP.Location = new System.Drawing.Point(88, 14);
            textBoxIP.Size = new System.Drawing.Size(120, 20);
            textBoxIP.Text = "ANY";
            // 
            // label1
            // 
            label1.Location = new System.Drawing.Point(16, 42);
            label1.Size = new System.Drawing.Size(64, 16);
            label1.Text = "Server Port:";
            // 
            // buttonStopListen
            // 
            buttonStopListen.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            buttonStopListen.Location = new System.Drawing.Point(336, 16);
            buttonStopListen.Size = new System.Drawing.Size(104, 32);
            buttonStopListen.Text = "Stop";
            buttonStopListen.Click += new System.EventHandler(ButtonStopListenClick);
            // 
            // textBoxMsg
            // 
            textBoxMsg.BackColor = System.Drawing.SystemColors.Control;
            textBoxMsg.ForeColor = System.Drawing.SystemColors.HotTrack;
            textBoxMsg.Location = new System.Drawing.Point(136, 96);
            textBoxMsg.ReadOnly = true;
            textBoxMsg.Size = new System.Drawing.Size(304, 20);
            textBoxMsg.Text = "None";
            // 
            // textBoxPort
            // 
            textBoxPort.Location = new System.Drawing.Point(88, 40);
            textBoxPort.Size = new System.Drawing.Size(40, 20);
            textBoxPort.Text = "6661";
            // 
            // label2
            // 
            label2.Location = new System.Drawing.Point(16, 16);
            label2.Size = new System.Drawing.Size(56, 16);
            label2.Text = "Server IP:";
            // 
            // label3
            // 
            label3.Location = new System.Drawing.Point(16, 96);
            label3.Size = new System.Drawing.Size(112, 16);
            label3.Text = "Status Message:";
            // 
            // btnStartProcess
            // 
            btnStartProcess.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            btnStartProcess.Location = new System.Drawing.Point(336, 56);
            btnStartProcess.Size = new System.Drawing.Size(104, 32);
            btnStartProcess.Text = "Start Process";
            btnStartProcess.Click += new System.EventHandler(this.btnStartProcess_Click);
            // 
            // btnKillProcess
            // 
            btnKillProcess.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            btnKillProcess.Location = new System.Drawing.Point(224, 56);
            btnKillProcess.Size = new System.Drawing.Size(104, 32);
            btnKillProcess.Text = "Kill Process";
            btnKillProcess.Click += new System.EventHandler(this.btnKillProcess_Click);
            // 
            // Form1
            // 
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.ClientSize = new System.Drawing.Size(450, 128);
            this.Controls.Add(btnStartProcess);
            this.Controls.Add(textBoxMsg);
            this.Controls.Add(label3);
            this.Controls.Add(textBoxIP);
            this.Controls.Add(buttonStopListen);
            this.Controls.Add(buttonStartListen);
            this.Controls.Add(label2);
            this.Controls.Add(label1);
            this.Controls.Add(textBoxPort);
            this.Controls.Add(btnKillProcess);
            this.MaximizeBox = false;
            this.Text = "FT Configuration Server";
            this.Load += new System.EventHandler(this.Form1_Load);

        }

        /// <summary>
        /// Schedules the first listen attempt 5000 ms later rather than starting at once;
        /// Form1_Load also calls this, with null arguments.
        /// </summary>
        private void ButtonStartListenClick(object sender, System.EventArgs e)
        {
            mTimerCallback = new TimerCallback( StartServerTimerElapsed );
            mTimer = new System.Threading.Timer( mTimerCallback, null, 5000, Timeout.Infinite );
        }

        /// <summary>
        /// Timing: the first attempt comes at 5 s and then one every 2 s (7 s, 9 s and so on) until
        /// the server is listening.
        /// </summary>
        private void StartServerTimerElapsed(Object state)
        {
            // The timer ticks on a thread-pool thread: start listening on the form's own thread, which owns its controls
            if (InvokeRequired)
            {
                // Invoke runs this same callback on the form's thread and blocks the pool thread
                // until it returns; the return stops the pool-thread pass from running the body a
                // second time.
                Invoke(mTimerCallback, new object[] { state });
                return;
            }

            if (!mSocketServer.IsListening)
            {
                StartListening();
            }

            // Listening is checked again here instead of using StartListening's result, so a
            // server that was already listening also stops the timer.
            if (mSocketServer.IsListening)
            {
                //Stop Timer
                mTimer.Dispose();
                mTimer = null;
            }
            else
            {
                //Try Again
                mTimer.Change(2000, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Returns true only when SocketServer.StartListening does; a false result or an exception
        /// leaves Start enabled for another try.
        /// </summary>
        private bool StartListening()
        {
            try
            {
                if (mSocketServer.StartListening(textBoxIP.Text, textBoxPort.Text))
                {
                    UpdateControls(true);
                    return true;
                }
            }
            catch (Exception ex)
            {
            }

            UpdateControls(false);
            return false;
        }

        /// <summary>
        /// Keeps exactly one of the Start and Stop buttons enabled.
        /// </summary>
        private void UpdateControls(bool listening)
        {
            buttonStartListen.Enabled = !listening;
            buttonStopListen.Enabled = listening;
        }

        /// <summary>
        /// Disconnects and re-enables Start.
        /// </summary>
        private void ButtonStopListenClick(object sender, System.EventArgs e)
        {
            CloseSockets();
            UpdateControls(false);
        }

        /// <summary>
        /// Returns the first address resolved for this host's name, or an empty string when no
        /// address comes back.
        /// </summary>
        private string GetIP()
        {
            String strHostName = Dns.GetHostName();
            IPHostEntry ipEntry = Dns.GetHostByName(strHostName);

            String IPStr = "";

            foreach (IPAddress ipaddress in ipEntry.AddressList)
            {
                IPStr = ipaddress.ToString();
                return IPStr;
            }
            return IPStr;
        }

        private void CloseSockets()
        {
            if (mSocketServer != null)
            {
                mSocketServer.Disconnect();
            }
        }

        private void ButtonCloseClick(object sender, System.EventArgs e)
        {
            CloseSockets();
            this.Close();
        }

        /// <summary>
        /// Looks the process up by trimmed name, and no match counts as success. After Kill it
        /// blocks one second and succeeds only if a second lookup finds nothing.
        /// </summary>
        private bool KillProcess(string pProcessName)
        {
            Process p = Process.GetProcess(pProcessName.Trim());

            if (p != null)
            {
                p.Kill();
                System.Threading.Thread.Sleep(1000);
                if (Process.GetProcess(pProcessName.Trim()) == null) { return true; }
            }
            else
            {
                return true; //No process running
            }
            
            return false;
        }


        private void btnStartProcess_Click(object sender, System.EventArgs e)
        {
            StartApplication("Velbero.FT.exe");
        }

        /// <summary>
        /// Launches the named file from \Storage Card\Startup with empty arguments; a failure shows
        /// a message box and returns false, so callers get no exception.
        /// </summary>
        private bool StartApplication(string pApplicationName)
        {
            try
            {
                Firmware.StartApplication(@"\Storage Card\Startup\" + pApplicationName, "");
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message);
            }
            
            return false;

        }

        /// <summary>
        /// Calls Firmware.KillProcess directly and ignores its outcome, without the wait or recheck
        /// that KillProcess performs.
        /// </summary>
        private void btnKillProcess_Click(object sender, EventArgs e)
        {
            Firmware.KillProcess();
        }

        /// <summary>
        /// Null packets are dropped before dispatch.
        /// </summary>
        private void mSocketServer_DataReceived(byte[] pData)
        {
            if (pData != null)
            {
                ProcessResponse(pData);
            }
        }

        /// <summary>
        /// Subscribes all four manager events, so the kill, start and status steps in ApplyUpgrade
        /// reach this form's handlers.
        /// </summary>
        void InitFirmwareUpgradeManager()
        {
            mFirmwareUpgradeManager = new FirmwareUpgradeManager(mSocketServer);
            mFirmwareUpgradeManager.FirmwareUpgradeCompleted += new FirmwareUpgradeManager.FirmwareUpgradeCompleteEventHandler(mFirmwareUpgradeManager_FirmwareUpgradeCompleted);
            mFirmwareUpgradeManager.KillFirmware += new FirmwareUpgradeManager.KillFirmwareEventHandler(mFirmwareUpgradeManager_KillFirmware);
            mFirmwareUpgradeManager.StartFirmware += new FirmwareUpgradeManager.StartFirmwareEventHandler(mFirmwareUpgradeManager_StartFirmware);
            mFirmwareUpgradeManager.GetFirmwareStatus += new FirmwareUpgradeManager.GetFirmwareStatusEventHandler(mFirmwareUpgradeManager_GetFirmwareStatus);
        }

        /// <summary>
        /// Byte 0 selects the handler. Packets whose command has no case are ignored, and an
        /// exception from any handler is caught at the end and not reported.
        /// </summary>
        private void ProcessResponse(byte[] pData)
        {
            try
            {
                SocketCommand command = (SocketCommand)pData[0];

                switch (command)
                {
                    case SocketCommand.OperationComplete:
                        // OperationComplete only sets the server waiting asynchronously for the
                        // next data.
                        mSocketServer.WaitForDataAsync();
                        break;

                    case SocketCommand.KillFTApplication:
                        ProcessKillApplicationCommand(pData);
                        break;

                    case SocketCommand.StartFTApplication:
                        ProcessStartApplicationCommand(pData);
                        break;

                    case SocketCommand.FirmwareUpgrade:
                        // Created on first use, and the same manager handles every later upgrade
                        // packet.
                        if (mFirmwareUpgradeManager == null)
                        {
                            InitFirmwareUpgradeManager();            
                        }
                        mFirmwareUpgradeManager.ProcessBytes(pData);

                        break;

                    case SocketCommand.FileTransfer:
                        // Reused across packets, so a file sent in several FileTransfer packets
                        // builds up in one command object.
                        if (mFileCommand == null)
                        {
                            mFileCommand = new FileTransferCommand();
                        }

                        mFileCommand.ProcessBytes(pData);

                        break;

                    case SocketCommand.RequestFile:
                        FileRequestCommand fileRequestCommand = new FileRequestCommand();
                        fileRequestCommand.ProcessBytes(pData);

                        // The whole requested file is turned into a list of packets and sent in
                        // order, followed by a FileTransferCompleteCommand naming the same path; a
                        // null list sends nothing at all.
                        mFileCommand = new FileTransferCommand(fileRequestCommand.FilePath);
                        ArrayList bytesArray = mFileCommand.ToBytesList();

                        if (bytesArray != null)
                        {
                            for (int i = 0; i < bytesArray.Count; i++)
                            {
                                byte[] dataBytes = (byte[])bytesArray[i];
                                mSocketServer.SendData(dataBytes);
                            }

                            FileTransferCompleteCommand fileTransferComplete = new FileTransferCompleteCommand( fileRequestCommand.FilePath );
                            byte[] fileTransferCompleteBytes = fileTransferComplete.ToBytes();
                            mSocketServer.SendData(fileTransferCompleteBytes);
                        }
                        
                        // Cleared so that a later FileTransfer packet starts a new command instead
                        // of adding to this one.
                        mFileCommand = null;

                        break;

                    case SocketCommand.DirectoryFileListRequest:
                        DirectoryFileListRequestCommand directoryFileListCommand = new DirectoryFileListRequestCommand();

                        // A reply is sent only when the request parses and names a directory;
                        // otherwise the client gets nothing.
                        if (directoryFileListCommand.ProcessBytes(pData))
                        {
                            if (directoryFileListCommand.DirectoryName != string.Empty)
                            {
                                DirectoryFileListResponseCommand directoryResponse = new DirectoryFileListResponseCommand(directoryFileListCommand.DirectoryName);
                                byte[] dataBytes = directoryResponse.ToBytes();
                                mSocketServer.SendData(dataBytes);
                            }
                        }

                        break;

                    case SocketCommand.DeleteFileRequest:
                        // Delete, rename and create-directory packets are handed to FTFileExplorer
                        // unparsed.
                        mFTFileExplorer.DeleteFile(pData);
                        break;

                    case SocketCommand.RenameFileRequest:
                        mFTFileExplorer.RenameFile(pData);
                        break;

                    case SocketCommand.CreateNewDirectoryRequest:
                        mFTFileExplorer.CreateNewDirectory(pData);
                        break;

                    case SocketCommand.ConfigParameterRequest:
                        ProcessConfigParameterRequestCommand(pData);
                        break;

                    case SocketCommand.FirmwareStatusRequest:
                        ProcessFirmwareStatusRequest(pData);
                        break;


                }

            }
            catch (Exception ex)
            { 
            }
        }

        /// <summary>
        /// The success flag carries Firmware.IsFirmwareRunning and the message is empty.
        /// </summary>
        void ProcessFirmwareStatusRequest(byte[] pData)
        {
            SendOperationResult(SocketCommand.FirmwareStatusResponse, Firmware.IsFirmwareRunning, string.Empty);
        }

        /// <summary>
        /// Only VersionNo is answered, with Firmware.FirmwareVersionInfo; any other parameter gets
        /// no reply.
        /// </summary>
        void ProcessConfigParameterRequestCommand(byte[] pData)
        {
            ConfigParameterRequestCommand request = new ConfigParameterRequestCommand();
            request.ProcessBytes(pData);

            switch (request.Parameter)
            {
                case Configuration.ConfigurationParameter.VersionNo:
                    ConfigParameterResponseCommand response = new ConfigParameterResponseCommand();
                    response.Parameter = request.Parameter;
                    response.Value = Firmware.FirmwareVersionInfo;

                    byte[] responseBuffer = response.ToBytes();

                    if (responseBuffer != null)
                    {
                        mSocketServer.SendData(responseBuffer);
                    }
                    else
                    {
                        mSocketServer.SendData(responseBuffer);
                    }

                    break;
            }
        }

        /// <summary>
        /// Replies with KillFTApplication as the operation and KillProcess's result as the flag; an
        /// exception turns into false with its message.
        /// </summary>
        void ProcessKillApplicationCommand(byte[] pData)
        {
            KillAppCommand command = new KillAppCommand();
            command.ProcessBytes(pData);

            bool isSuccess = false;
            string message = string.Empty;

            try
            {
                isSuccess = KillProcess("Velbero.FT.exe");
                message = "Velbero.FT.exe terminated successfully";
            }
            catch (Exception ex)
            {
                message = "Error terminating Velbero.FT.exe. Error Message: " + ex.Message;
            }

            SendOperationResult(SocketCommand.KillFTApplication, isSuccess, message);
        }

        /// <summary>
        /// StartApplication catches its own errors and returns false, so the reply's flag follows
        /// its return value.
        /// </summary>
        void ProcessStartApplicationCommand(byte[] pData)
        {
            StartAppCommand command = new StartAppCommand();
            command.ProcessBytes(pData);

            bool isSuccess = false;
            string message = string.Empty;

            try
            {
                isSuccess = StartApplication("Velbero.FT.exe");
                message = "Velbero.FT.exe started successfully";
            }
            catch (Exception ex)
            {
                message = "Error starting Velbero.FT.exe. Error Message: " + ex.Message;
            }

            SendOperationResult(SocketCommand.StartFTApplication, isSuccess, message);
        }

        /// <summary>
        /// Packs the operation, flag and text into an OperationResultCommand and sends it;
        /// SendData's result is not checked.
        /// </summary>
        void SendOperationResult(SocketCommand pOperationRequested, bool pIsSuccess, string pMessage)
        {
            OperationResultCommand command = new OperationResultCommand();
            command.OperationRequested = pOperationRequested;
            command.IsSuccess = pIsSuccess;
            command.Message = pMessage;

            byte[] responseBytes = command.ToBytes();
            mSocketServer.SendData(responseBytes);
        }

        /// <summary>
        /// Starts the delayed listen as soon as the form loads.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            ButtonStartListenClick(null, null);
        }

        #region FirmwareUpgrade Events

        void mFirmwareUpgradeManager_FirmwareUpgradeCompleted()
        {
        }
        #endregion

        #region mSocketServer Event Handlers

        /// <summary>
        /// Answers SocketServer through the out parameter using IsResponseExpected.
        /// </summary>
        void mSocketServer_ResponseExpected(byte[] pData, out bool pIsResponseExpected)
        {
            pIsResponseExpected  = IsResponseExpected(pData);            
        }

        /// <summary>
        /// Answers SocketServer through the out parameter using IsMoreDataExpected.
        /// </summary>
        void mSocketServer_MoreDataExpected(byte[] pData, out bool pIsMoreDataExpected)
        {
            pIsMoreDataExpected = IsMoreDataExpected(pData);
        }

        /// <summary>
        /// True for FileTransfer packets and for FirmwareUpgrade packets whose byte 5 is the
        /// FileTransfer header; every other packet gives false. Example: a FirmwareUpgrade packet
        /// with the ApplyUpgrade header gives false.
        /// </summary>
        bool IsMoreDataExpected(byte[] pDataReceived)
        {
            SocketCommand command = (SocketCommand)pDataReceived[0];

            switch (command)
            {
                case SocketCommand.FileTransfer:
                    return true;
                case SocketCommand.FirmwareUpgrade : 

                    FirmwareUpgradeHeaders header = (FirmwareUpgradeHeaders)pDataReceived[5];

                    switch (header)
                    {
                        case FirmwareUpgradeHeaders.FileTransfer:
                            return true;
                    }

                    break;
            }

            return false;
        }

        /// <summary>
        /// Check the data being sent to Client to understand if the Client is expected to send a response
        /// </summary>
        /// <param name="pDataSent">The Data being sent</param>
        /// <returns></returns>
        bool IsResponseExpected(byte[] pDataSent)
        {
            SocketCommand command = (SocketCommand)pDataSent[0];

            switch (command)
            {
                case SocketCommand.FirmwareUpgrade:

                    // Byte 5 is read as the upgrade header, the position
                    // FirmwareUpgradeManager.ProcessBytes reads. UpgradeApplied, which
                    // ApplyUpgrade sends, reaches default and gives false.
                    FirmwareUpgradeHeaders header = (FirmwareUpgradeHeaders)pDataSent[5];

                    switch (header)
                    {
                        case FirmwareUpgradeHeaders.ReadyToReceiveUpgrade :
                            return true;
                        
                        case FirmwareUpgradeHeaders.ReadyToApplyUpgrade:
                            return true;

                        case FirmwareUpgradeHeaders.UpgradeSuccessful:
                        case FirmwareUpgradeHeaders.UpgradeFailed:
                            return true;
                            
                        default : 
                            break;
                    }

                    break;
                    
                // Each of these response commands expects a client reply; any command not listed
                // gives false.
                case SocketCommand.FileTransferComplete:
                case SocketCommand.DeleteFileResponse:
                case SocketCommand.RenameFileResponse:
                case SocketCommand.CreateNewDirectoryResponse:
                case SocketCommand.DirectoryFileListResponse:
                case SocketCommand.OperationResult:
                case SocketCommand.FirmwareStatusResponse:
                case SocketCommand.ConfigParameterResponse:
                    
                    return true;
                    
                

            }

            return false;
        }

        void mSocketServer_ClientDisconnected()
        {
        }
        #endregion

        #region mFirmwareUpgradeManager Event Handlers

        /// <summary>
        /// KillProcess blocks about a second when the process was found, on top of the second
        /// OnKillFirmware waits afterwards, and its result is ignored.
        /// </summary>
        void mFirmwareUpgradeManager_KillFirmware()
        {
            KillProcess("Velbero.FT.exe");
        }

        /// <summary>
        /// A launch failure shows a message box and is not reported to the manager.
        /// </summary>
        void mFirmwareUpgradeManager_StartFirmware()
        {
            StartApplication("Velbero.FT.exe");
        }

        /// <summary>
        /// Gives Started when Firmware.IsFirmwareRunning is true, Stopped when it is false, and
        /// Unknown if the check throws; the manager's polling treats both Stopped and Unknown as
        /// not yet started.
        /// </summary>
        void mFirmwareUpgradeManager_GetFirmwareStatus(out FirmwareStatus pStatus)
        {
            try
            {
                if (Firmware.IsFirmwareRunning)
                {
                    pStatus = FirmwareStatus.Started;
                }
                else
                {
                    pStatus = FirmwareStatus.Stopped;
                }
            }
            catch (Exception ex)
            {
                pStatus = FirmwareStatus.Unknown;
            }
        }
        #endregion
    }
}
