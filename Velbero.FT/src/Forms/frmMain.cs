/*
 * Main window of the field transceiver firmware, showing what the transceiver is doing and letting
 * the user change its stored configuration. The constructor sets up debug output, builds the
 * controls, records the assembly version, creates a FieldTransceiver, subscribes to its events and
 * starts a one-second timer. Each timer tick starts the transceiver if it is off, blinks LED 1 and
 * counts toward the next watchdog pulse. The event handlers turn transceiver events into list box
 * rows and LED panel colours. The menu handlers write settings through Writer and set menu
 * checkmarks from Reader values. mListedAddresses exists only while the display is switched on,
 * and two static mutexes serialise the LED and transmitted-data handlers.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.Text;
using System.IO.Ports;
using System.Reflection;
using Velbero.FT.Forms;
using Velbero.FT.Diagnostics;
using Velbero.FT.Zystem;
using Velbero.FT.Modem;
using Velbero.FT.Configuration;
using Velbero.FT.Analog.Output;
using Velbero.FT.Analog.Forms;
using Velbero.MODBUS;
using Velbero.FT.CPU.LED;
using Velbero.FT.Transmitters;

namespace Velbero.FT.Forms
{
	/// <summary>
	/// Summary description for frmMain.
	/// </summary>
	public class frmMain : System.Windows.Forms.Form
	{
		#region variables

		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.ListBox lbMODBUSRequest;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Panel panel4;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ListBox lbTransList;
		private System.Windows.Forms.MainMenu mnuMain;
		private System.Windows.Forms.MenuItem mnuDiagnostics;
		private System.Windows.Forms.MenuItem mnuConfig;
		private System.Windows.Forms.MenuItem mnuConfigFTOp;
		private System.Windows.Forms.MenuItem mnuFTOpFTwBuffer;
		private System.Windows.Forms.MenuItem mnuFTOpFTwoBuffer;
		private System.Windows.Forms.MenuItem mnuFTOpSerialGateway;
		private System.Windows.Forms.MenuItem mnuFTOpEthernetGateway;
		private System.Windows.Forms.MenuItem mnuFTOpRepeater;
		private System.Windows.Forms.MenuItem mnuConfigUniversal;
		private System.Windows.Forms.MenuItem mnuUniversalTrue;
		private System.Windows.Forms.MenuItem mnuUniversalFalse;
		private System.Windows.Forms.MenuItem mnuConfigLDModem;
		private System.Windows.Forms.MenuItem mnuLDModemSpectra;
		private System.Windows.Forms.MenuItem mnuLDModemGPRS;
		private System.Windows.Forms.MenuItem mnuLDModemLEO;
		private System.Windows.Forms.MenuItem mnuLDModemNone;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem mnuLDModemCOMSettings;
		private System.Windows.Forms.MenuItem mnuLDModemCOMPort;
		private System.Windows.Forms.MenuItem mnuLDModemCOMPort2;
		private System.Windows.Forms.MenuItem mnuLDModemCOMPort3;
		private System.Windows.Forms.MenuItem mnuLDModemBaudRate;
		private System.Windows.Forms.MenuItem mnuLDModemBaudRate4800;
		private System.Windows.Forms.MenuItem mnuLDModemBaudRate9600;
		private System.Windows.Forms.MenuItem mnuLDModemBaudRate15200;
		private System.Windows.Forms.Panel panel5;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ListBox lbEventLog;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ListBox lbTransTransList;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Panel pnlLED1;
		private System.Windows.Forms.Panel pnlLED2;
		private System.Windows.Forms.Panel pnlLED3;
		private System.Windows.Forms.Panel pnlLED4;
		private System.Windows.Forms.Panel pnlLED5;
		private System.Windows.Forms.Panel pnlLED7;
		private System.Windows.Forms.Panel pnlLED8;
		private System.Windows.Forms.MenuItem mnuDisplay;
		private System.Windows.Forms.MenuItem mnuDisplayOn;
		private System.Windows.Forms.MenuItem mnuDisplayOff;
		private System.Windows.Forms.Label labelpnl;
		private System.Windows.Forms.Panel pnlLED6;
		private System.Windows.Forms.Panel panel6;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.ListBox lbMTs;

		/// <summary>
		/// Delegate for TimerElapsed, kept in a field alongside the timer it was passed to.
		/// </summary>
		private System.Threading.TimerCallback mTimerCallback = null;
		/// <summary>
		/// System.Threading.Timer runs its callback on thread pool threads, not on the window's
		/// thread, so TimerElapsed must marshal any control update through BeginInvoke. It is
		/// disposed in frmMain_Closed.
		/// </summary>
		private System.Threading.Timer mTimer = null;
		/// <summary>
		/// The transceiver this window shows. Every handler in the event listener region is
		/// attached to it in the constructor.
		/// </summary>
		private FieldTransceiver mFT = null;

		/// <summary>
		/// Timer ticks since the last watchdog pulse; TimerElapsed pulses and resets it when it
		/// reaches 180.
		/// </summary>
		private int mWatchdogCount;
        /// <summary>
        /// Last state written to hardware LED 1 by TimerElapsed; each tick writes the opposite
        /// state.
        /// </summary>
        private bool IsAppLEDOn;

        /// <summary>
        /// Static, so the lock is shared by every frmMain instance; used only by mFT_LEDChanged.
        /// </summary>
        private static System.Threading.Mutex mMutex = new Mutex();
        /// <summary>
        /// Static lock used only by mFT_TransmitterDataTransmitted, separate from mMutex so LED
        /// updates and transmitted-data rows do not wait on each other.
        /// </summary>
        private static System.Threading.Mutex mTransmittedDataMutex = new Mutex();

		#endregion

		#region Constructors
		//======================================================================

		public frmMain()
		{
			// Any exception from the steps below is shown in a message box and construction ends
			// there. The form still opens with whatever was set up before the failure, and mTimer
			// stays null if the failure came before it was created.
			try
			{
                // Set up debug output
                FTDebug.IsConsoleOutput = Reader.DebugConsoleOutput;
                // These are set before the first WriteLine so the startup banner goes to the
                // configured outputs.
                FTDebug.IsFileOutput = Reader.DebugFileOutput;

                FTDebug.WriteLine("**********************************************************");
                FTDebug.WriteLine("**********************************************************");
                FTDebug.WriteLine("frmMain() : STARTING FIRMWARE...");
                FTDebug.WriteLine("**********************************************************");

				//
				// Required for Windows Form Designer support
				//			
				InitializeComponent();
                // Writes the running assembly's version into the configuration before the
                // transceiver is created.
                UpdateVersionInfo();

                System.Threading.Thread.Sleep(500);
                InitDebugger();

                FTDebug.WriteLine("frmMain() : SUCCESS : FIRMWARE STARTED");
                mWatchdogCount = 0;

                // Every handler is attached before the timer exists. Start is first called from a
                // timer tick, so no transceiver event can be raised before its handler is in
                // place.
                mFT = new FieldTransceiver();

                // Events for this class 
                mFT.TransmitterDataReceived += new TransmitterDataEventHandler(mFT_TransmitterDataReceived);
                mFT.StatusChange += new StatusChangeEventHandler(mFT_StatusChange);
                mFT.MODBUSRequestReceived += new Velbero.MODBUS.MODBUSRequestEventHandler(mFT_RequestReceived);
                mFT.MODBUSRequestSent += new Velbero.MODBUS.MODBUSRequestEventHandler(mFT_MODBUSRequestSent);
                mFT.MODBUSDataReceived += new MODBUSTransmitterDataAvailableEventHandler(mFT_MODBUSDataReceived);
                mFT.LEDChanged += new LEDChangedEventHandler(mFT_LEDChanged);
                mFT.TransmitterDataTransmitted += new TransmitterDataEventHandler(mFT_TransmitterDataTransmitted);
                mFT.AnalogOutputValueChanged += new AnalogOutputChannelValueChange(mFT_AnalogOutputValueChanged);

                // Set up timer callback to flash LED when FT is active, start FT operations
                mTimerCallback = new System.Threading.TimerCallback(this.TimerElapsed);
                // First tick after 3000 ms, then one every 1000 ms. The LEDs are switched off
                // below, before that first tick.
                mTimer = new System.Threading.Timer(mTimerCallback, null, 3000, 1000);
                TurnOffLEDs();
                // With the flag false, the first tick switches LED 1 on.
                IsAppLEDOn = false;

                // Replaces the designer's default checkmarks with the values read from
                // configuration.
                SetConfigurationMenuOptions();
			}
			catch(Exception ex)
			{
				// Only the message text is shown; nothing is written to FTDebug here.
				MessageBox.Show(ex.Message);
			}

		}

        private void InitDebugger()
        {
            // re-set output options in case they have been changed during initializations
            FTDebug.IsConsoleOutput = Reader.DebugConsoleOutput;
            FTDebug.IsFileOutput = Reader.DebugFileOutput;

            // Write to file every 30 seconds
            if(FTDebug.IsFileOutput)
            {
                // Interval in milliseconds, 30000 being 30 seconds. It is set only when file
                // output is on; otherwise FTDebug keeps whatever interval it already has.
                FTDebug.FlushInterval = 30000;
            }
        }

        private void UpdateVersionInfo()
        {
            try
            {
                AssemblyName assemb = Assembly.GetExecutingAssembly().GetName();
                string version = assemb.Version.Major.ToString() + '.' + assemb.Version.Minor.ToString() + '.' + assemb.Version.Build.ToString();
                Writer.UpdateConfigurationParameter(Parameter.VersionNo,version);
            }
            catch(Exception ex)
            {
                // A failure here is only logged and does not stop the constructor.
                FTDebug.WriteLine("frmMain.UpdateVersionInfo() : EXCEPTION : " + ex.Message);
            }
        }

		#endregion

        #region Dispose

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the base form is disposed here; the timer is disposed in frmMain_Closed.
            base.Dispose(disposing);
        }

        #endregion

        #region Initialization Code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmMain));
            this.panel2 = new System.Windows.Forms.Panel();
            this.lbMODBUSResponse = new System.Windows.Forms.ListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.lbMODBUSRequest = new System.Windows.Forms.ListBox();
            this.panel4 = new System.Windows.Forms.Panel();
            this.chkReadingsReceived = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.lbTransList = new System.Windows.Forms.ListBox();
            this.mnuMain = new System.Windows.Forms.MainMenu();
            this.mnuDisplay = new System.Windows.Forms.MenuItem();
            this.mnuDisplayOn = new System.Windows.Forms.MenuItem();
            this.mnuDisplayOff = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.mnuAOChannels = new System.Windows.Forms.MenuItem();
            this.mnuDiagnostics = new System.Windows.Forms.MenuItem();
            this.mnuConfig = new System.Windows.Forms.MenuItem();
            this.mnuConfigFTOp = new System.Windows.Forms.MenuItem();
            this.mnuFTOpFTwBuffer = new System.Windows.Forms.MenuItem();
            this.mnuFTOpFTwoBuffer = new System.Windows.Forms.MenuItem();
            this.mnuFTOpSerialGateway = new System.Windows.Forms.MenuItem();
            this.mnuFTOpEthernetGateway = new System.Windows.Forms.MenuItem();
            this.mnuFTOpRepeater = new System.Windows.Forms.MenuItem();
            this.mnuConfigUniversal = new System.Windows.Forms.MenuItem();
            this.mnuUniversalTrue = new System.Windows.Forms.MenuItem();
            this.mnuUniversalFalse = new System.Windows.Forms.MenuItem();
            this.mnuConfigLDModem = new System.Windows.Forms.MenuItem();
            this.mnuLDModemNone = new System.Windows.Forms.MenuItem();
            this.mnuLDModemSpectra = new System.Windows.Forms.MenuItem();
            this.mnuLDModemGPRS = new System.Windows.Forms.MenuItem();
            this.mnuLDModemLEO = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.mnuLDModemCOMSettings = new System.Windows.Forms.MenuItem();
            this.mnuLDModemCOMPort = new System.Windows.Forms.MenuItem();
            this.mnuLDModemCOMPort2 = new System.Windows.Forms.MenuItem();
            this.mnuLDModemCOMPort3 = new System.Windows.Forms.MenuItem();
            this.mnuLDModemBaudRate = new System.Windows.Forms.MenuItem();
            this.mnuLDModemBaudRate4800 = new System.Windows.Forms.MenuItem();
            this.mnuLDModemBaudRate9600 = new System.Windows.Forms.MenuItem();
            this.mnuLDModemBaudRate15200 = new System.Windows.Forms.MenuItem();
            this.panel5 = new System.Windows.Forms.Panel();
            this.label3 = new System.Windows.Forms.Label();
            this.lbEventLog = new System.Windows.Forms.ListBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.chkReadingsTransmitted = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.lbTransTransList = new System.Windows.Forms.ListBox();
            this.panel3 = new System.Windows.Forms.Panel();
            this.label12 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.labelpnl = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.pnlLED1 = new System.Windows.Forms.Panel();
            this.pnlLED2 = new System.Windows.Forms.Panel();
            this.pnlLED3 = new System.Windows.Forms.Panel();
            this.pnlLED4 = new System.Windows.Forms.Panel();
            this.pnlLED5 = new System.Windows.Forms.Panel();
            this.pnlLED6 = new System.Windows.Forms.Panel();
            this.pnlLED7 = new System.Windows.Forms.Panel();
            this.pnlLED8 = new System.Windows.Forms.Panel();
            this.panel6 = new System.Windows.Forms.Panel();
            this.lbMTs = new System.Windows.Forms.ListBox();
            this.label7 = new System.Windows.Forms.Label();
            this.panel7 = new System.Windows.Forms.Panel();
            this.lbNonMTs = new System.Windows.Forms.ListBox();
            this.label13 = new System.Windows.Forms.Label();
            this.panel8 = new System.Windows.Forms.Panel();
            this.label18 = new System.Windows.Forms.Label();
            this.label17 = new System.Windows.Forms.Label();
            this.label16 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.pcBattSOC = new System.Windows.Forms.ProgressBar();
            this.tbFTTemp = new System.Windows.Forms.TextBox();
            this.tbSolarV = new System.Windows.Forms.TextBox();
            this.tbBatt2V = new System.Windows.Forms.TextBox();
            this.tbBatt1V = new System.Windows.Forms.TextBox();
            this.mnuDiagFile = new System.Windows.Forms.MenuItem();
            this.mnuDiagConsole = new System.Windows.Forms.MenuItem();
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.Gainsboro;
            this.panel2.Controls.Add(this.lbMODBUSResponse);
            this.panel2.Controls.Add(this.label1);
            this.panel2.Controls.Add(this.lbMODBUSRequest);
            this.panel2.Location = new System.Drawing.Point(8, 376);
            this.panel2.Size = new System.Drawing.Size(344, 160);
            // 
            // lbMODBUSResponse
            // 
            this.lbMODBUSResponse.Font = new System.Drawing.Font("Arial", 7F, System.Drawing.FontStyle.Regular);
            this.lbMODBUSResponse.Location = new System.Drawing.Point(176, 32);
            this.lbMODBUSResponse.Size = new System.Drawing.Size(152, 122);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 8);
            this.label1.Size = new System.Drawing.Size(208, 20);
            this.label1.Text = "MODBUS Function Request/Response";
            // 
            // lbMODBUSRequest
            // 
            this.lbMODBUSRequest.Font = new System.Drawing.Font("Arial", 7F, System.Drawing.FontStyle.Regular);
            this.lbMODBUSRequest.Location = new System.Drawing.Point(8, 32);
            this.lbMODBUSRequest.Size = new System.Drawing.Size(152, 122);
            // 
            // panel4
            // 
            this.panel4.BackColor = System.Drawing.Color.Gainsboro;
            this.panel4.Controls.Add(this.chkReadingsReceived);
            this.panel4.Controls.Add(this.label2);
            this.panel4.Controls.Add(this.lbTransList);
            this.panel4.Location = new System.Drawing.Point(392, 32);
            this.panel4.Size = new System.Drawing.Size(344, 152);
            // 
            // chkReadingsReceived
            // 
            this.chkReadingsReceived.Location = new System.Drawing.Point(272, 8);
            this.chkReadingsReceived.Size = new System.Drawing.Size(64, 20);
            this.chkReadingsReceived.Text = "Display";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(8, 8);
            this.label2.Size = new System.Drawing.Size(208, 20);
            this.label2.Text = "Readings Received";
            // 
            // lbTransList
            // 
            this.lbTransList.Font = new System.Drawing.Font("Arial", 7F, System.Drawing.FontStyle.Regular);
            this.lbTransList.Location = new System.Drawing.Point(8, 32);
            this.lbTransList.Size = new System.Drawing.Size(320, 110);
            // 
            // mnuMain
            // 
            this.mnuMain.MenuItems.Add(this.mnuDisplay);
            this.mnuMain.MenuItems.Add(this.mnuDiagnostics);
            this.mnuMain.MenuItems.Add(this.mnuConfig);
            // 
            // mnuDisplay
            // 
            this.mnuDisplay.MenuItems.Add(this.mnuDisplayOn);
            this.mnuDisplay.MenuItems.Add(this.mnuDisplayOff);
            this.mnuDisplay.MenuItems.Add(this.menuItem2);
            this.mnuDisplay.MenuItems.Add(this.mnuAOChannels);
            this.mnuDisplay.Text = "Display";
            this.mnuDisplay.Click += new System.EventHandler(this.mnuDisplay_Click);
            // 
            // mnuDisplayOn
            // 
            this.mnuDisplayOn.Text = "On";
            this.mnuDisplayOn.Click += new System.EventHandler(this.mnuDisplayOn_Click);
            // 
            // mnuDisplayOff
            // 
            this.mnuDisplayOff.Checked = true;
            this.mnuDisplayOff.Text = "Off";
            this.mnuDisplayOff.Click += new System.EventHandler(this.mnuDisplayOff_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Text = "-";
            // 
            // mnuAOChannels
            // 
            this.mnuAOChannels.Text = "Analog Output Channels";
            this.mnuAOChannels.Click += new System.EventHandler(this.mnuAOChannels_Click);
            // 
            // mnuDiagnostics
            // 
            this.mnuDiagnostics.MenuItems.Add(this.mnuDiagConsole);
            this.mnuDiagnostics.MenuItems.Add(this.mnuDiagFile);
            this.mnuDiagnostics.Text = "Diagnostics";
            // 
            // mnuConfig
            // 
            this.mnuConfig.MenuItems.Add(this.mnuConfigFTOp);
            this.mnuConfig.MenuItems.Add(this.mnuConfigUniversal);
            this.mnuConfig.MenuItems.Add(this.mnuConfigLDModem);
            this.mnuConfig.Text = "Configuration";
            // 
            // mnuConfigFTOp
            // 
            this.mnuConfigFTOp.MenuItems.Add(this.mnuFTOpFTwBuffer);
            this.mnuConfigFTOp.MenuItems.Add(this.mnuFTOpFTwoBuffer);
            this.mnuConfigFTOp.MenuItems.Add(this.mnuFTOpSerialGateway);
            this.mnuConfigFTOp.MenuItems.Add(this.mnuFTOpEthernetGateway);
            this.mnuConfigFTOp.MenuItems.Add(this.mnuFTOpRepeater);
            this.mnuConfigFTOp.Text = "Field Transceiver Operation";
            // 
            // mnuFTOpFTwBuffer
            // 
            this.mnuFTOpFTwBuffer.Text = "Field Transceiver with buffering";
            this.mnuFTOpFTwBuffer.Click += new System.EventHandler(this.mnuFTOpFTwBuffer_Click);
            // 
            // mnuFTOpFTwoBuffer
            // 
            this.mnuFTOpFTwoBuffer.Checked = true;
            this.mnuFTOpFTwoBuffer.Text = "Field Transceiver without buffering";
            this.mnuFTOpFTwoBuffer.Click += new System.EventHandler(this.mnuFTOpFTwoBuffer_Click);
            // 
            // mnuFTOpSerialGateway
            // 
            this.mnuFTOpSerialGateway.Text = "Serial Gateway";
            this.mnuFTOpSerialGateway.Click += new System.EventHandler(this.mnuFTOpSerialGateway_Click);
            // 
            // mnuFTOpEthernetGateway
            // 
            this.mnuFTOpEthernetGateway.Text = "Ethernet Gateway";
            this.mnuFTOpEthernetGateway.Click += new System.EventHandler(this.mnuFTOpEthernetGateway_Click);
            // 
            // mnuFTOpRepeater
            // 
            this.mnuFTOpRepeater.Text = "Repeater";
            this.mnuFTOpRepeater.Click += new System.EventHandler(this.mnuFTOpRepeater_Click);
            // 
            // mnuConfigUniversal
            // 
            this.mnuConfigUniversal.MenuItems.Add(this.mnuUniversalTrue);
            this.mnuConfigUniversal.MenuItems.Add(this.mnuUniversalFalse);
            this.mnuConfigUniversal.Text = "Includes RTCom Universal";
            // 
            // mnuUniversalTrue
            // 
            this.mnuUniversalTrue.Checked = true;
            this.mnuUniversalTrue.Text = "Yes";
            // 
            // mnuUniversalFalse
            // 
            this.mnuUniversalFalse.Text = "No";
            // 
            // mnuConfigLDModem
            // 
            this.mnuConfigLDModem.MenuItems.Add(this.mnuLDModemNone);
            this.mnuConfigLDModem.MenuItems.Add(this.mnuLDModemSpectra);
            this.mnuConfigLDModem.MenuItems.Add(this.mnuLDModemGPRS);
            this.mnuConfigLDModem.MenuItems.Add(this.mnuLDModemLEO);
            this.mnuConfigLDModem.MenuItems.Add(this.menuItem1);
            this.mnuConfigLDModem.MenuItems.Add(this.mnuLDModemCOMSettings);
            this.mnuConfigLDModem.Text = "Long Distance Transmission";
            // 
            // mnuLDModemNone
            // 
            this.mnuLDModemNone.Text = "None";
            this.mnuLDModemNone.Click += new System.EventHandler(this.mnuLDModemNone_Click);
            // 
            // mnuLDModemSpectra
            // 
            this.mnuLDModemSpectra.Checked = true;
            this.mnuLDModemSpectra.Text = "2.4 GHz Radio";
            this.mnuLDModemSpectra.Click += new System.EventHandler(this.mnuLDModemSpectra_Click);
            // 
            // mnuLDModemGPRS
            // 
            this.mnuLDModemGPRS.Text = "GPRS";
            this.mnuLDModemGPRS.Click += new System.EventHandler(this.mnuLDModemGPRS_Click);
            // 
            // mnuLDModemLEO
            // 
            this.mnuLDModemLEO.Text = "LEO Satellite";
            this.mnuLDModemLEO.Click += new System.EventHandler(this.mnuLDModemLEO_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Text = "-";
            // 
            // mnuLDModemCOMSettings
            // 
            this.mnuLDModemCOMSettings.MenuItems.Add(this.mnuLDModemCOMPort);
            this.mnuLDModemCOMSettings.MenuItems.Add(this.mnuLDModemBaudRate);
            this.mnuLDModemCOMSettings.Text = "COM Port Settings";
            // 
            // mnuLDModemCOMPort
            // 
            this.mnuLDModemCOMPort.MenuItems.Add(this.mnuLDModemCOMPort2);
            this.mnuLDModemCOMPort.MenuItems.Add(this.mnuLDModemCOMPort3);
            this.mnuLDModemCOMPort.Text = "COM Port";
            // 
            // mnuLDModemCOMPort2
            // 
            this.mnuLDModemCOMPort2.Text = "COM 2";
            // 
            // mnuLDModemCOMPort3
            // 
            this.mnuLDModemCOMPort3.Text = "COM 3";
            // 
            // mnuLDModemBaudRate
            // 
            this.mnuLDModemBaudRate.MenuItems.Add(this.mnuLDModemBaudRate4800);
            this.mnuLDModemBaudRate.MenuItems.Add(this.mnuLDModemBaudRate9600);
            this.mnuLDModemBaudRate.MenuItems.Add(this.mnuLDModemBaudRate15200);
            this.mnuLDModemBaudRate.Text = "Baud Rate";
            // 
            // mnuLDModemBaudRate4800
            // 
            this.mnuLDModemBaudRate4800.Text = "4800";
            // 
            // mnuLDModemBaudRate9600
            // 
            this.mnuLDModemBaudRate9600.Text = "9600";
            // 
            // mnuLDModemBaudRate15200
            // 
            this.mnuLDModemBaudRate15200.Text = "15200";
            // 
            // panel5
            // 
            this.panel5.BackColor = System.Drawing.Color.Gainsboro;
            this.panel5.Controls.Add(this.label3);
            this.panel5.Controls.Add(this.lbEventLog);
            this.panel5.Location = new System.Drawing.Point(8, 192);
            this.panel5.Size = new System.Drawing.Size(368, 176);
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(8, 8);
            this.label3.Size = new System.Drawing.Size(208, 20);
            this.label3.Text = "Event Log";
            // 
            // lbEventLog
            // 
            this.lbEventLog.Font = new System.Drawing.Font("Arial", 7F, System.Drawing.FontStyle.Regular);
            this.lbEventLog.Location = new System.Drawing.Point(8, 32);
            this.lbEventLog.Size = new System.Drawing.Size(344, 134);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Gainsboro;
            this.panel1.Controls.Add(this.chkReadingsTransmitted);
            this.panel1.Controls.Add(this.label4);
            this.panel1.Controls.Add(this.lbTransTransList);
            this.panel1.Location = new System.Drawing.Point(392, 192);
            this.panel1.Size = new System.Drawing.Size(344, 176);
            // 
            // chkReadingsTransmitted
            // 
            this.chkReadingsTransmitted.Location = new System.Drawing.Point(272, 8);
            this.chkReadingsTransmitted.Size = new System.Drawing.Size(64, 20);
            this.chkReadingsTransmitted.Text = "Display";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(8, 8);
            this.label4.Size = new System.Drawing.Size(208, 20);
            this.label4.Text = "Readings Transmitted";
            // 
            // lbTransTransList
            // 
            this.lbTransTransList.Font = new System.Drawing.Font("Arial", 7F, System.Drawing.FontStyle.Regular);
            this.lbTransTransList.Location = new System.Drawing.Point(8, 32);
            this.lbTransTransList.Size = new System.Drawing.Size(320, 134);
            // 
            // panel3
            // 
            this.panel3.BackColor = System.Drawing.Color.Gainsboro;
            this.panel3.Controls.Add(this.label12);
            this.panel3.Controls.Add(this.label11);
            this.panel3.Controls.Add(this.label10);
            this.panel3.Controls.Add(this.label9);
            this.panel3.Controls.Add(this.label8);
            this.panel3.Controls.Add(this.labelpnl);
            this.panel3.Controls.Add(this.label6);
            this.panel3.Controls.Add(this.label5);
            this.panel3.Controls.Add(this.pnlLED1);
            this.panel3.Controls.Add(this.pnlLED2);
            this.panel3.Controls.Add(this.pnlLED3);
            this.panel3.Controls.Add(this.pnlLED4);
            this.panel3.Controls.Add(this.pnlLED5);
            this.panel3.Controls.Add(this.pnlLED6);
            this.panel3.Controls.Add(this.pnlLED7);
            this.panel3.Controls.Add(this.pnlLED8);
            this.panel3.Location = new System.Drawing.Point(368, 376);
            this.panel3.Size = new System.Drawing.Size(208, 160);
            // 
            // label12
            // 
            this.label12.Location = new System.Drawing.Point(32, 134);
            this.label12.Size = new System.Drawing.Size(100, 16);
            this.label12.Text = "Application status";
            // 
            // label11
            // 
            this.label11.Location = new System.Drawing.Point(32, 98);
            this.label11.Size = new System.Drawing.Size(168, 16);
            this.label11.Text = "Transmission modem Tx/Rx";
            // 
            // label10
            // 
            this.label10.Location = new System.Drawing.Point(32, 116);
            this.label10.Size = new System.Drawing.Size(100, 16);
            this.label10.Text = "Universal Rx";
            // 
            // label9
            // 
            this.label9.Location = new System.Drawing.Point(32, 80);
            this.label9.Size = new System.Drawing.Size(136, 16);
            this.label9.Text = "MODBUS RTU Tx/Rx";
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(32, 62);
            this.label8.Size = new System.Drawing.Size(160, 16);
            this.label8.Text = "Ethernet Gateway Tx/Rx";
            // 
            // labelpnl
            // 
            this.labelpnl.Location = new System.Drawing.Point(32, 44);
            this.labelpnl.Size = new System.Drawing.Size(144, 16);
            this.labelpnl.Text = "IO Board Tx/Rx";
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(32, 26);
            this.label6.Size = new System.Drawing.Size(136, 16);
            this.label6.Text = "External Serial Tx/Rx";
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(32, 8);
            this.label5.Size = new System.Drawing.Size(100, 16);
            this.label5.Text = "Powersave on";
            // 
            // pnlLED1
            // 
            this.pnlLED1.BackColor = System.Drawing.Color.Red;
            this.pnlLED1.Location = new System.Drawing.Point(8, 134);
            this.pnlLED1.Size = new System.Drawing.Size(16, 16);
            // 
            // pnlLED2
            // 
            this.pnlLED2.BackColor = System.Drawing.Color.Red;
            this.pnlLED2.Location = new System.Drawing.Point(8, 116);
            this.pnlLED2.Size = new System.Drawing.Size(16, 16);
            // 
            // pnlLED3
            // 
            this.pnlLED3.BackColor = System.Drawing.Color.Red;
            this.pnlLED3.Location = new System.Drawing.Point(8, 98);
            this.pnlLED3.Size = new System.Drawing.Size(16, 16);
            // 
            // pnlLED4
            // 
            this.pnlLED4.BackColor = System.Drawing.Color.Red;
            this.pnlLED4.Location = new System.Drawing.Point(8, 80);
            this.pnlLED4.Size = new System.Drawing.Size(16, 16);
            // 
            // pnlLED5
            // 
            this.pnlLED5.BackColor = System.Drawing.Color.Red;
            this.pnlLED5.Location = new System.Drawing.Point(8, 62);
            this.pnlLED5.Size = new System.Drawing.Size(16, 16);
            // 
            // pnlLED6
            // 
            this.pnlLED6.BackColor = System.Drawing.Color.Red;
            this.pnlLED6.Location = new System.Drawing.Point(8, 44);
            this.pnlLED6.Size = new System.Drawing.Size(16, 16);
            // 
            // pnlLED7
            // 
            this.pnlLED7.BackColor = System.Drawing.Color.Red;
            this.pnlLED7.Location = new System.Drawing.Point(8, 26);
            this.pnlLED7.Size = new System.Drawing.Size(16, 16);
            // 
            // pnlLED8
            // 
            this.pnlLED8.BackColor = System.Drawing.Color.Red;
            this.pnlLED8.Location = new System.Drawing.Point(8, 8);
            this.pnlLED8.Size = new System.Drawing.Size(16, 16);
            // 
            // panel6
            // 
            this.panel6.BackColor = System.Drawing.Color.Gainsboro;
            this.panel6.Controls.Add(this.lbMTs);
            this.panel6.Controls.Add(this.label7);
            this.panel6.Location = new System.Drawing.Point(8, 32);
            this.panel6.Size = new System.Drawing.Size(176, 152);
            // 
            // lbMTs
            // 
            this.lbMTs.Font = new System.Drawing.Font("Arial", 7F, System.Drawing.FontStyle.Regular);
            this.lbMTs.Location = new System.Drawing.Point(8, 32);
            this.lbMTs.Size = new System.Drawing.Size(160, 110);
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(8, 8);
            this.label7.Size = new System.Drawing.Size(152, 20);
            this.label7.Text = "MTs in Range";
            // 
            // panel7
            // 
            this.panel7.BackColor = System.Drawing.Color.Gainsboro;
            this.panel7.Controls.Add(this.lbNonMTs);
            this.panel7.Controls.Add(this.label13);
            this.panel7.Location = new System.Drawing.Point(200, 32);
            this.panel7.Size = new System.Drawing.Size(176, 152);
            // 
            // lbNonMTs
            // 
            this.lbNonMTs.Font = new System.Drawing.Font("Arial", 7F, System.Drawing.FontStyle.Regular);
            this.lbNonMTs.Location = new System.Drawing.Point(8, 32);
            this.lbNonMTs.Size = new System.Drawing.Size(160, 110);
            // 
            // label13
            // 
            this.label13.Location = new System.Drawing.Point(8, 8);
            this.label13.Size = new System.Drawing.Size(152, 20);
            this.label13.Text = "Non MTs in Range";
            // 
            // panel8
            // 
            this.panel8.BackColor = System.Drawing.Color.Gainsboro;
            this.panel8.Controls.Add(this.label18);
            this.panel8.Controls.Add(this.label17);
            this.panel8.Controls.Add(this.label16);
            this.panel8.Controls.Add(this.label15);
            this.panel8.Controls.Add(this.label14);
            this.panel8.Controls.Add(this.pcBattSOC);
            this.panel8.Controls.Add(this.tbFTTemp);
            this.panel8.Controls.Add(this.tbSolarV);
            this.panel8.Controls.Add(this.tbBatt2V);
            this.panel8.Controls.Add(this.tbBatt1V);
            this.panel8.Location = new System.Drawing.Point(584, 376);
            this.panel8.Size = new System.Drawing.Size(152, 160);
            // 
            // label18
            // 
            this.label18.Location = new System.Drawing.Point(8, 128);
            this.label18.Size = new System.Drawing.Size(72, 16);
            this.label18.Text = "Battery SoC";
            // 
            // label17
            // 
            this.label17.Location = new System.Drawing.Point(8, 98);
            this.label17.Size = new System.Drawing.Size(64, 16);
            this.label17.Text = "Temp. C";
            // 
            // label16
            // 
            this.label16.Location = new System.Drawing.Point(8, 68);
            this.label16.Size = new System.Drawing.Size(64, 16);
            this.label16.Text = "Solar V";
            // 
            // label15
            // 
            this.label15.Location = new System.Drawing.Point(8, 38);
            this.label15.Size = new System.Drawing.Size(64, 16);
            this.label15.Text = "Battery 2 V";
            // 
            // label14
            // 
            this.label14.Location = new System.Drawing.Point(8, 8);
            this.label14.Size = new System.Drawing.Size(64, 16);
            this.label14.Text = "Battery 1 V";
            // 
            // pcBattSOC
            // 
            this.pcBattSOC.Location = new System.Drawing.Point(80, 128);
            this.pcBattSOC.Maximum = 10;
            this.pcBattSOC.Size = new System.Drawing.Size(64, 20);
            // 
            // tbFTTemp
            // 
            this.tbFTTemp.Location = new System.Drawing.Point(80, 98);
            this.tbFTTemp.Size = new System.Drawing.Size(64, 20);
            this.tbFTTemp.Text = "";
            // 
            // tbSolarV
            // 
            this.tbSolarV.Location = new System.Drawing.Point(80, 68);
            this.tbSolarV.Size = new System.Drawing.Size(64, 20);
            this.tbSolarV.Text = "";
            // 
            // tbBatt2V
            // 
            this.tbBatt2V.Location = new System.Drawing.Point(80, 38);
            this.tbBatt2V.Size = new System.Drawing.Size(64, 20);
            this.tbBatt2V.Text = "";
            // 
            // tbBatt1V
            // 
            this.tbBatt1V.Location = new System.Drawing.Point(80, 8);
            this.tbBatt1V.Size = new System.Drawing.Size(64, 20);
            this.tbBatt1V.Text = "";
            // 
            // mnuDiagFile
            // 
            this.mnuDiagFile.Checked = true;
            this.mnuDiagFile.Text = "File";
            this.mnuDiagFile.Click += new System.EventHandler(this.mnuDiagFile_Click);
            // 
            // mnuDiagConsole
            // 
            this.mnuDiagConsole.Checked = true;
            this.mnuDiagConsole.Text = "Console";
            this.mnuDiagConsole.Click += new System.EventHandler(this.mnuDiagConsole_Click);
            // 
            // frmMain
            // 
            this.ClientSize = new System.Drawing.Size(746, 751);
            this.Controls.Add(this.panel8);
            this.Controls.Add(this.panel6);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel5);
            this.Controls.Add(this.panel4);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panel7);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Menu = this.mnuMain;
            this.Text = "Velbero FT Overview";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Closing += new System.ComponentModel.CancelEventHandler(this.frmMain_Closing);
            this.Closed += new System.EventHandler(this.frmMain_Closed);

        }

        #endregion

        #region Main

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // The constructor runs before the message loop starts, so the timer is already
            // counting down when the window first appears.
            System.Windows.Forms.Application.Run(new frmMain());
        }

        #endregion

        #region Private Functions - Initialization

        private void mFT_ActivateWatchdog(object sender, EventArgs e)
        {
            // Same watchdog pulse that TimerElapsed sends every 181 ticks.
            mFT.PulseWatchdogPinOn();
        }

        private void TimerElapsed(object state)
        {
            // Runs on a thread pool thread once a second. An exception ends only the current tick;
            // the timer keeps calling.
            try
            {
                // Make sure field transceiver is running
                if(!mFT.IsOn && !Reader.DiagnosticMode && !mFT.IsInPowerSaveMode)
                {
                    FTDebug.WriteLine("FieldTransceiver.Start() : MESSAGE : Starting Field Transceiver...");
                    // Checked on every tick, so a transceiver that is off is started again within
                    // about a second, unless diagnostic mode or power save mode is active.
                    mFT.Start();
                }
                
                // The LED flips on every tick, so it blinks with a 2-second period while the timer
                // is running. The on-screen panel only follows it while the display is switched
                // on, set by mFT_LEDChanged on the window's own thread.
                if (IsAppLEDOn)
                {
                    // Hardware LED 1 is switched directly on this thread; only the on-screen copy
                    // goes through BeginInvoke.
                    LEDController.ChangeLEDStatus(1, false);
                    if (mnuDisplayOn.Checked)
                    {
                        BeginInvoke(new LEDChangedEventHandler(mFT_LEDChanged), new object[] { this, new LEDChangedEventArgs(1, false) });
                    }
                    IsAppLEDOn = false;
                }
                else
                {
                    LEDController.ChangeLEDStatus(1, true);
                    if (mnuDisplayOn.Checked)
                    {
                        BeginInvoke(new LEDChangedEventHandler(mFT_LEDChanged), new object[] { this, new LEDChangedEventArgs(1, true) });
                    }
                    IsAppLEDOn = true;
                }

                // Activate watchdog every 180 seconds
                if (mFT != null && mWatchdogCount == 180)
                {
                    mFT.PulseWatchdogPinOn();
                    mWatchdogCount = 0;
                }
                else
                {
                    mWatchdogCount++;
                }
            }
            catch(Exception ex)
            {
                FTDebug.WriteLine("frmMain.TimerElapsed() : EXCEPTION : " + ex.Message);
            }

        }


        /// <summary>
        /// Switches off all hardware LEDs and paints all eight panels black, so the screen starts
        /// out matching the hardware.
        /// </summary>
        private void TurnOffLEDs()
        {
            LEDController.ChangeLEDStatusAll(false);
            ChangeAllLEDDisplayStatus(Color.Black);
        }

		/// <summary>
		/// Changes only the on-screen panels; hardware LEDs are set through LEDController.
		/// </summary>
		private void ChangeAllLEDDisplayStatus(Color colour)
		{
			pnlLED1.BackColor = colour;	
			pnlLED2.BackColor = colour;      
			pnlLED3.BackColor = colour;      
			pnlLED4.BackColor = colour;      
			pnlLED5.BackColor = colour;      
			pnlLED6.BackColor = colour;      
			pnlLED7.BackColor = colour;      
			pnlLED8.BackColor = colour;  
		}

		/// <summary>
		/// Reads the transceiver's voltages, temperature and battery state of charge once, when the
		/// display is switched on; nothing here refreshes them later.
		/// </summary>
		private void GetDiagnostics()
		{
			try
			{
				// Each getter runs in order. If one throws, the fields before it keep their new
				// values and the ones after it keep their old values.
				tbBatt1V.Text =  mFT.GetExternalBatteryVoltage().ToString();
				tbBatt2V.Text = mFT.GetInternalBatteryVoltage().ToString();
				tbSolarV.Text = mFT.GetSolarPanelVoltage().ToString();
				tbFTTemp.Text = mFT.GetFTEnclosureTemperature().ToString();
				// The cast truncates, so 7.8 becomes 7. pcBattSOC has a Maximum of 10, and
				// ProgressBar throws for a Value outside 0 to 10. The empty catch swallows that
				// throw, and the text boxes above are already filled by then.
				pcBattSOC.Value = (int) mFT.GetBatterySOC();							
			}
			catch
			{
			}
		}

		/// <summary>
		/// Resets the diagnostic fields to blank and the bar to 0 when the display is switched off.
		/// </summary>
		private void ClearDiagnostics()
		{
			try
			{
				tbBatt1V.Text = string.Empty;
				tbBatt2V.Text = string.Empty;
				tbSolarV.Text = string.Empty;
				tbFTTemp.Text = string.Empty;
				pcBattSOC.Value = 0;							
			}
			catch
			{
			}
		}
        
        #endregion

		#region FieldTransceiver Event Listener Functions

        /// <summary>
        /// Lists each transmitter address the first time it is seen. When "Display" is ticked, it
        /// also replaces the readings list with the fields of the latest reading.
        /// </summary>
        private void mFT_TransmitterDataReceived(object sender, TransmitterDataEventArgs e)
        {
            try
            {
                // Builds a Transmitter object from the raw type and data bytes carried by the
                // event.
                Transmitter transmitter = TransmitterProcessor.GetTransmitterObject(e.TransmitterType, e.TransmitterData);

                // Update list box with transmitter address information                
                if (!mListedAddresses.Contains(transmitter.Address))
                {
                    mListedAddresses.Add(transmitter.Address);
                    StringBuilder str = new StringBuilder(" ");
                    // The row is a space, the address padded to 10 characters, then the type. For
                    // example, address 42 of type ModbusPressure becomes " 42
                    // ModbusPressure".
                    str.Append(transmitter.Address.ToString().PadRight(10,' '));
                    str.Append(transmitter.Type.ToString());
                    // Only these three types go to the "MTs in Range" list; every other type goes
                    // to "Non MTs in Range".
                    if (transmitter.Type == TransmitterType.ModbusPressure ||
                        transmitter.Type == TransmitterType.ModbusPulseFlow ||
                        transmitter.Type == TransmitterType.ModbusTemperature)
                    {
                        lbMTs.Items.Add(str.ToString());                   
                    }
                    else
                    {
                        lbNonMTs.Items.Add(str.ToString()); 
                    }
                }
                
                // Process Data
                if (chkReadingsReceived.Checked)
                {
                    // The box holds only the most recent reading. A type not handled by the switch
                    // below leaves it empty.
                    lbTransList.Items.Clear();

                    string batteryStatus = string.Empty;

                    if (transmitter.LowBattery == true)
                    {
                        batteryStatus = "LOW";
                    }
                    else
                    {
                        batteryStatus = "GOOD";
                    }

                    switch (transmitter.Type)
                    {
                        // Each cast relies on GetTransmitterObject returning the subclass that
                        // matches Type. A mismatched object throws InvalidCastException, which the
                        // empty catch swallows partway through the list.
                        case TransmitterType.ModbusPressure:
                            lbTransList.Items.Add("ADDRESS " + ((PressureTransmitter)transmitter).Address.ToString());
                            lbTransList.Items.Add("TYPE = " + ((PressureTransmitter)transmitter).Type.ToString());
                            lbTransList.Items.Add("RAW OUTPUT = " + ((PressureTransmitter)transmitter).RawOutputVoltage.ToString());
                            lbTransList.Items.Add("RAW BATTERY = " + ((PressureTransmitter)transmitter).RawBatteryVoltage.ToString());
                            lbTransList.Items.Add("BATTERY STATUS = " + batteryStatus);
                            lbTransList.Items.Add("TIME = " + ((PressureTransmitter)transmitter).Time.ToString());
                            break;
                        case TransmitterType.ModbusPulseFlow:
                            lbTransList.Items.Add("ADDRESS " + ((PulseFlowTransmitter)transmitter).Address.ToString());
                            lbTransList.Items.Add("TYPE = " + ((PulseFlowTransmitter)transmitter).Type.ToString());
                            lbTransList.Items.Add("PULSE COUNT = " + ((PulseFlowTransmitter)transmitter).LastPulseCount.ToString());
                            lbTransList.Items.Add("BATTERY STATUS = " + batteryStatus);
                            lbTransList.Items.Add("TIME = " + ((PulseFlowTransmitter)transmitter).Time.ToString());
                            break;
                        case TransmitterType.ModbusTemperature:
                            lbTransList.Items.Add("ADDRESS " + ((TemperatureTransmitter)transmitter).Address.ToString());
                            lbTransList.Items.Add("TYPE = " + ((TemperatureTransmitter)transmitter).Type.ToString());
                            lbTransList.Items.Add("TEMPERATURE 1 = " + ((TemperatureTransmitter)transmitter).Temperature1.ToString());
                            lbTransList.Items.Add("TEMPERATURE 2 = " + ((TemperatureTransmitter)transmitter).Temperature2.ToString());
                            lbTransList.Items.Add("BATTERY STATUS = " + batteryStatus);
                            lbTransList.Items.Add("TIME = " + ((TemperatureTransmitter)transmitter).Time.ToString());
                            break;
                    }
                }
            }
            catch
            {
            }
        }


		private void mFT_RequestReceived(object sender, MODBUSRequestEventArgs e)
		{
		}

		/// <summary>
		/// Replaces the request list with the fields of the request just sent.
		/// </summary>
		private void mFT_MODBUSRequestSent(object sender, MODBUSRequestEventArgs e)
		{
			try
			{                
                lbMODBUSRequest.Items.Clear();
				lbMODBUSRequest.Items.Add("SLAVE ADDRESS " + e.MODBUSRequest.SlaveAddress.ToString());
				lbMODBUSRequest.Items.Add("START REGISTER " + e.MODBUSRequest.StartRegister.ToString());
				lbMODBUSRequest.Items.Add("REGISTER COUNT " + e.MODBUSRequest.RegisterCount.ToString());
				lbMODBUSRequest.Items.Add("REQUEST " + e.MODBUSRequest.Function.ToString());
				// The handler's local clock time, not a time carried by the request.
				lbMODBUSRequest.Items.Add("TIME " + DateTime.Now.ToString());
				// Forces an immediate repaint instead of waiting for the message loop.
				lbMODBUSRequest.Refresh();
			}
			catch
			{
				e = null;
			}
			finally
			{
				e = null;
			}
		}

		/// <summary>
		/// Decodes the register values in a MODBUS reply into one row such as "(120)(0)(-3)(45)",
		/// keeping at most seven rows.
		/// </summary>
		private void mFT_MODBUSDataReceived(object sender, MODBUSTransmitterDataAvailableEventArgs e)
		{
			string val = string.Empty;
			
			try
			{
				// If the transmitter data does not have the correct amount of bytes
				if( (MODBUSConfigurator.Is16Bit && e.TransmitterData.Length != 15) ||
					(MODBUSConfigurator.Is32Bit && e.TransmitterData.Length != 23))
				{
					return;
				}
				
				int byteSplitSize;

				// Set how many bytes is used for each value
				if(MODBUSConfigurator.Is16Bit)
				{
					byteSplitSize = 2;
				}
				else
				{
					byteSplitSize = 4;
				}

				// Need to take off 7 bytes from
				// 1 byte for slave address
				// 1 byte for function
				// 1 byte for byte count
				// 2 bytes for CRC
				// 2 bytes for register count
				int startIndex = 0;				
				// For a 16-bit reply, 15 - 7 = 8 bytes, taken from offset 5, so bytes 5 to 12 are
				// kept and the last two are left out. For a 32-bit reply, 23 - 7 = 16 bytes, bytes
				// 5 to 20.
				byte[] data = new byte[(e.TransmitterData.Length-7)];
				Array.Copy(e.TransmitterData,5,data,0, data.Length);

				byte[] tempVal = new byte[byteSplitSize];

				// Reverse splitted bytes to get value
				for(; startIndex <= (data.Length-byteSplitSize); startIndex+=byteSplitSize)
				{
					Array.Copy(data,startIndex,tempVal,0,byteSplitSize);
					
					if(MODBUSConfigurator.Is16Bit)
					{
						// MODBUS sends the high byte first, while BitConverter reads bytes in the
						// machine's order, which is low byte first on little-endian hardware. For
						// example, 0x00 0x7B becomes 0x7B 0x00 and reads as 123.
						Array.Reverse(tempVal,0,tempVal.Length);
						val += "("+BitConverter.ToInt16(tempVal,0).ToString()+")";					    
					}
					else
					{
						Array.Reverse(tempVal,0,tempVal.Length); 
						// The four bytes are read as an IEEE single-precision float after the same
						// reversal.
						val += "("+BitConverter.ToSingle(tempVal,0).ToString()+")";
					}
				}

                // Clear list box if there are 7 values outputted to list box already
                if (lbMODBUSResponse.Items.Count >= 7)
                {
                    // Clearing happens before the add, so after seven rows the list restarts with
                    // just the new one.
                    lbMODBUSResponse.Items.Clear();
                }

				lbMODBUSResponse.Items.Add(val);				
			}
			catch
			{
			}           
		}

		/// <summary>
		/// Adds a line to the event log for each status change, keeping at most 10 lines.
		/// </summary>
		private void mFT_StatusChange(object sender, StatusChangeEventArgs e)
		{
			string displayMessage = string.Empty;
			
			if(e.Status == FieldTransceiverStatus.SendingData)
			{
				// Only SendingData messages include the transmission count carried by the event.
				displayMessage = StatusChangeMessageWriter.ToString(e.Status,e.Time, e.TransmissionCount);
			}
			else
			{
				displayMessage = StatusChangeMessageWriter.ToString(e.Status,e.Time);
			}
		
			if (lbEventLog.Items.Count >= 10)
			{
				// The oldest line is dropped first; with 10 lines present, removing one and adding
				// one keeps the count at 10.
				lbEventLog.Items.RemoveAt(0);
			}
			
			lbEventLog.Items.Add(displayMessage);
			// Repaints at once so the new line shows even while the window's thread is busy.
			lbEventLog.Refresh();
		}

        /// <summary>
        /// Paints the panel for one LED pin red when on and black when off. TimerElapsed sends pin
        /// 1 here through BeginInvoke, and pnlLED1 is the panel beside the "Application status"
        /// label.
        /// </summary>
        private void mFT_LEDChanged(object sender, LEDChangedEventArgs e)
        {
            try
            {
                // The mutex serialises LED updates that come in from several threads. The 50 ms
                // sleep below is held inside it, so bursts of LED changes are spaced at least 50
                // ms apart. The release in finally runs whether or not the body throws.
                mMutex.WaitOne();

                System.Drawing.Color colour;

                if (e.IsOn)
                {
                    colour = Color.Red;
                }
                else
                {
                    colour = Color.Black;
                }

                // Pins 1 to 8 map to pnlLED1 to pnlLED8. Any other pin changes no panel but still
                // waits the 50 ms below.
                switch (e.Pin)
                {
                    case 1:
                        pnlLED1.BackColor = colour;
                        // Refresh paints at once; the thread sleeps right after, so a normal
                        // invalidate would not be painted until the sleep ends.
                        pnlLED1.Refresh();
                        break;
                    case 2:
                        pnlLED2.BackColor = colour;
                        pnlLED2.Refresh();
                        break;
                    case 3:
                        pnlLED3.BackColor = colour;
                        pnlLED3.Refresh();
                        break;
                    case 4:
                        pnlLED4.BackColor = colour;
                        pnlLED4.Refresh();
                        break;
                    case 5:
                        pnlLED5.BackColor = colour;
                        pnlLED5.Refresh();
                        break;
                    case 6:
                        pnlLED6.BackColor = colour;
                        pnlLED6.Refresh();
                        break;
                    case 7:
                        pnlLED7.BackColor = colour;
                        pnlLED7.Refresh();
                        break;
                    case 8:
                        pnlLED8.BackColor = colour;
                        pnlLED8.Refresh();
                        break;
                }

                System.Threading.Thread.Sleep(50);
            }
            catch
            {
            }
            finally
            {
                mMutex.ReleaseMutex();
            }
        }
        
        /// <summary>
        /// Adds one row per transmitted reading while "Readings Transmitted" is ticked; the row
        /// gives the time, the transmitter type and the data length.
        /// </summary>
        private void mFT_TransmitterDataTransmitted(object sender, TransmitterDataEventArgs e)
        {           
            try
            {
                mTransmittedDataMutex.WaitOne();
                // Update list box with transmitter address information                
                if (chkReadingsTransmitted.Checked)
                {
                    // Trims to 11 rows before adding, so the list never holds more than 12. With
                    // 12 rows, one is removed and one is added, leaving 12.
                    while (lbTransTransList.Items.Count > 11)
                    {
                        lbTransTransList.Items.RemoveAt(0);
                    }

                    StringBuilder str = new StringBuilder(System.DateTime.Now.ToString());
                    str.Append("  ");
                    // The raw type in the event is turned into the TransmitterType enumeration for
                    // its name.
                    str.Append("TYPE = " + TransmitterProcessor.GetTransmitterTypeEnumeration(e.TransmitterType).ToString());
                    str.Append("  ");
                    str.Append(e.TransmitterData.Length.ToString() + " bytes.");

                    lbTransTransList.Items.Add(str.ToString());
                }
            }
            catch
            {
            }
            finally
            {
                mTransmittedDataMutex.ReleaseMutex();
            }
        }

        private void mFT_AnalogOutputValueChanged(object sender, AnalogOutputChannelValueChangeEventArgs e)
        {

            // Updates go only to the most recently opened channel window.
            if (mfrmChannels != null)
            {
                mfrmChannels.UpdateAOChannelValue(e.BoardAddress,e.IOChannel,e.MTAddress,e.Voltage);
            }
        }

		#endregion

        #region Analog Output Channel Form Functions

        /// <summary>
        /// Tells the transceiver the channel view is no longer shown when the channel window
        /// closes.
        /// </summary>
        private void mfrmChannels_Closing(object sender, CancelEventArgs e)
        {
            if (mFT != null)
            {
                mFT.AnalogChannelViewDisplay = false;
            }
        }

        #endregion

        #region Private Functions - Menu Item Event Handlers

        private void mnuDisplayOn_Click(object sender, EventArgs e)
        {
            // mFT must be non-null here; if the constructor failed before creating it, this line
            // throws.
            mFT.DisplayOverview = true;
            mnuDisplayOn.Checked = true;
            mnuDisplayOff.Checked = false;

            // A fresh, empty list, so every transmitter heard after this is listed again.
            mListedAddresses = new ArrayList();
            GetDiagnostics();
        }

        /// <summary>
        /// Undoes mnuDisplayOn_Click: clears both address lists and the diagnostic fields, then
        /// sets mListedAddresses back to null.
        /// </summary>
        private void mnuDisplayOff_Click(object sender, EventArgs e)
        {		
			mFT.DisplayOverview = false;
            mnuDisplayOn.Checked = false;
            mnuDisplayOff.Checked = true;

            // The list is null when the display has not been switched on since start-up.
            if (mListedAddresses != null)
            {
                mListedAddresses.Clear();
            }
            lbMTs.Items.Clear();
            lbNonMTs.Items.Clear();
            ClearDiagnostics();

            mListedAddresses = null;
        }

        /// <summary>
        /// Each click creates a new channel window and replaces mfrmChannels. An earlier window
        /// stays open but no longer receives value updates.
        /// </summary>
        private void mnuAOChannels_Click(object sender, EventArgs e)
        {
            mfrmChannels = new frmAnalogChannels();
            mfrmChannels.Closing += new CancelEventHandler(mfrmChannels_Closing);
            mFT.AnalogChannelViewDisplay = true;
            mfrmChannels.Show();
        }


        #endregion

        #region Private Functions - Configuration

        /// <summary>
        /// Sets the checkmarks of the four configuration menu groups from values read through
        /// Reader.
        /// </summary>
        private void SetConfigurationMenuOptions()
        {
            SetDiagnosticMenuOptions();
            SetFTOperatingMode();
            SetHasRTComUniversal();
            SetLongDistanceTransmission();
        }

        private void SetHasRTComUniversal()
        {
            if (Reader.HasUniversal == true)
            {
                mnuUniversalTrue.Checked = true;
                mnuUniversalFalse.Checked = false;
            }
            else
            {
                mnuUniversalTrue.Checked = false;
                mnuUniversalFalse.Checked = true;
            }
        }

        private void SetLongDistanceTransmission()
        {
           // Both Spectra2400 and SPECTRALAM check the 2.4 GHz item, and G24RETRAC checks GPRS.
           // Nothing here checks LEO, and any model not listed falls back to None.
           switch (Reader.LDTransmitModemModel)
            {
                case Model.None:
                    mnuLDModemNone.Checked = true;
                    mnuLDModemSpectra.Checked = false;
                    mnuLDModemLEO.Checked = false;
                    mnuLDModemGPRS.Checked = false;
                    break;
                case Model.Spectra2400:
                case Model.SPECTRALAM:
                    mnuLDModemNone.Checked = false;
                    mnuLDModemSpectra.Checked = true;
                    mnuLDModemLEO.Checked = false;
                    mnuLDModemGPRS.Checked = false;
                    break;
                case Model.G24RETRAC:
                    mnuLDModemNone.Checked = false;
                    mnuLDModemSpectra.Checked = false;
                    mnuLDModemLEO.Checked = false;
                    mnuLDModemGPRS.Checked = true;
                    break;
                default:
                    mnuLDModemNone.Checked = true;
                    mnuLDModemSpectra.Checked = false;
                    mnuLDModemLEO.Checked = false;
                    mnuLDModemGPRS.Checked = false;
                    break;
            }

            // A port other than 2 or 3 leaves both port items with their designer state, which is
            // unchecked.
            if (Reader.LDCOMPort == 2)
            {
                mnuLDModemCOMPort2.Checked = true;
                mnuLDModemCOMPort3.Checked = false;
            }
            else if (Reader.LDCOMPort == 3)
            {
                mnuLDModemCOMPort2.Checked = false;
                mnuLDModemCOMPort3.Checked = true;
            }

            // Rates other than the three listed leave all baud rate items unchecked.
            switch (Reader.LDBaudRate)
            {
                case 4800:
                    mnuLDModemBaudRate4800.Checked = true;
                    mnuLDModemBaudRate9600.Checked = false;
                    mnuLDModemBaudRate15200.Checked = false;
                    break;
                case 9600:
                    mnuLDModemBaudRate4800.Checked = false;
                    mnuLDModemBaudRate9600.Checked = true;
                    mnuLDModemBaudRate15200.Checked = false;
                    break;
                case 115200:
                    mnuLDModemBaudRate4800.Checked = false;
                    mnuLDModemBaudRate9600.Checked = false;
                    mnuLDModemBaudRate15200.Checked = true;
                    break;
            }
        }

        private void SetDiagnosticMenuOptions()
        {
            mnuDiagConsole.Checked = Reader.DebugConsoleOutput;
            mnuDiagFile.Checked = Reader.DebugFileOutput;
        }

        #endregion

        #region Private Functions - Diagnostic Menu Item Event Handlers

        /// <summary>
        /// Toggles console diagnostics. It stores the new value, re-reads configuration so later
        /// Reader calls see it, then switches FTDebug.
        /// </summary>
        private void mnuDiagConsole_Click(object sender, EventArgs e)
        {
            if (mnuDiagConsole.Checked == true)
            {
                Writer.UpdateConfigurationParameter(Parameter.DiagnosticToConsole, "OFF");
                mnuDiagConsole.Checked = false;
                Reader.ReadConfigurationParameters();
                FTDebug.IsConsoleOutput = false;
            }
            else
            {
                Writer.UpdateConfigurationParameter(Parameter.DiagnosticToConsole, "ON");
                mnuDiagConsole.Checked = true;
                Reader.ReadConfigurationParameters();
                FTDebug.IsConsoleOutput = true;
            }
        }

        /// <summary>
        /// Same toggle as the console handler, but for file output; it does not change the flush
        /// interval set by InitDebugger.
        /// </summary>
        private void mnuDiagFile_Click(object sender, EventArgs e)
        {
            if (mnuDiagFile.Checked == true)
            {
                Writer.UpdateConfigurationParameter(Parameter.DiagnosticToFile, "OFF");
                mnuDiagFile.Checked = false;
                Reader.ReadConfigurationParameters();
                FTDebug.IsFileOutput = false;
            }
            else
            {
                Writer.UpdateConfigurationParameter(Parameter.DiagnosticToFile, "ON");
                mnuDiagFile.Checked = true;
                Reader.ReadConfigurationParameters();
                FTDebug.IsFileOutput = true;
            }
        }

        #endregion

        #region Private Functions - FT Operating Mode

        /// <summary>
        /// Each Select method checks exactly one of the five operating mode items and clears the
        /// other four.
        /// </summary>
        private void SelectLDBufferedFieldTransceiver()
        {
            mnuFTOpFTwBuffer.Checked = true;
            mnuFTOpFTwoBuffer.Checked = false;
            mnuFTOpRepeater.Checked = false;
            mnuFTOpSerialGateway.Checked = false;
            mnuFTOpEthernetGateway.Checked = false;
        }

        private void SelectLDNonBufferedFieldTransceiver()
        {
            mnuFTOpFTwBuffer.Checked = false;
            mnuFTOpFTwoBuffer.Checked = true;
            mnuFTOpRepeater.Checked = false;
            mnuFTOpSerialGateway.Checked = false;
            mnuFTOpEthernetGateway.Checked = false;
        }

        private void SelectLDRepeater()
        {
            mnuFTOpFTwBuffer.Checked = false;
            mnuFTOpFTwoBuffer.Checked = false;
            mnuFTOpRepeater.Checked = true;
            mnuFTOpSerialGateway.Checked = false;
            mnuFTOpEthernetGateway.Checked = false;
        }

        private void SelectRTUGateway()
        {
            mnuFTOpFTwBuffer.Checked = false;
            mnuFTOpFTwoBuffer.Checked = false;
            mnuFTOpRepeater.Checked = false;
            mnuFTOpSerialGateway.Checked = true;
            mnuFTOpEthernetGateway.Checked = false;
        }

        private void SelectTCPGateway()
        {
            mnuFTOpFTwBuffer.Checked = false;
            mnuFTOpFTwoBuffer.Checked = false;
            mnuFTOpRepeater.Checked = false;
            mnuFTOpSerialGateway.Checked = false;
            mnuFTOpEthernetGateway.Checked = true;
        }

        /// <summary>
        /// The gateway and network variants of each buffered or non-buffered mode check the same
        /// item. A mode not listed leaves the designer default, "without buffering", checked.
        /// </summary>
        private void SetFTOperatingMode()
        {
            switch (Reader.OperationMode)
            {
                case OperatingMode.LDToGatewayBufferedFieldTransceiver:
                case OperatingMode.LDToNetworkBufferedFieldTransceiver:
                    SelectLDBufferedFieldTransceiver();
                    break;
                case OperatingMode.LDToGatewayNonBufferedFieldTransceiver:
                case OperatingMode.LDToNetworkNonBufferedFieldTransceiver:
                    SelectLDNonBufferedFieldTransceiver();
                    break;
                case OperatingMode.LDRepeater:
                    SelectLDRepeater();
                    break;
                case OperatingMode.RTUGateway:
                    SelectRTUGateway();
                    break;
                case OperatingMode.TCPGateway:
                    SelectTCPGateway();
                    break;
            }
        }		
        
        #endregion

        #region Private Functions - FT Operating Mode Menu Item Event Handlers

        /// <summary>
        /// Stores the new mode and moves the checkmark. Unlike the diagnostic toggles,
        /// configuration is not re-read here, so Reader.OperationMode keeps its old value for now.
        /// </summary>
        private void mnuFTOpFTwBuffer_Click(object sender, EventArgs e)
        {
            Writer.UpdateConfigurationParameter(Parameter.OperatingMode, "FT_BUFF");
            SelectLDBufferedFieldTransceiver();				
        }

        private void mnuFTOpFTwoBuffer_Click(object sender, System.EventArgs e)
        {
            // The non-buffered item always stores the network variant, even though
            // SetFTOperatingMode also maps the gateway variant to this item.
            Writer.UpdateConfigurationParameter(Parameter.OperatingMode, "FT_NETWORK_NONBUFF");
            SelectLDNonBufferedFieldTransceiver();
        }

        private void mnuFTOpSerialGateway_Click(object sender, EventArgs e)
        {
            Writer.UpdateConfigurationParameter(Parameter.OperatingMode, "RTU_BASE");
            SelectRTUGateway();
        }

        private void mnuFTOpEthernetGateway_Click(object sender, System.EventArgs e)
        {
            Writer.UpdateConfigurationParameter(Parameter.OperatingMode, "TCP_BASE");
            SelectTCPGateway();
        }

        private void mnuFTOpRepeater_Click(object sender, System.EventArgs e)
        {
            Writer.UpdateConfigurationParameter(Parameter.OperatingMode, "LD_RPT");
            SelectLDRepeater();
        }

        #endregion

        #region Private Functions - Long Distance Transmission Menu Item Event Handlers

        /// <summary>
        /// Only the stored parameter changes here; the modem checkmarks are set from configuration
        /// only by SetLongDistanceTransmission.
        /// </summary>
        private void mnuLDModemNone_Click(object sender, EventArgs e)
        {
            Writer.UpdateConfigurationParameter(Parameter.LongDistanceTransmitModemType, "NONE");
        }

        private void mnuLDModemSpectra_Click(object sender, EventArgs e)
        {
            Writer.UpdateConfigurationParameter(Parameter.LongDistanceTransmitModemType, "SPECTRA");
        }

        private void mnuLDModemGPRS_Click(object sender, EventArgs e)
        {
        }

        private void mnuLDModemLEO_Click(object sender, EventArgs e)
        {
        }

        #endregion
        
        /// <summary>
        /// Clears the readings, request and event log lists; the response, transmitted and address
        /// lists are left as they are.
        /// </summary>
        private void ClearAllListBoxes()
        {
            lbTransList.Items.Clear();
            lbMODBUSRequest.Items.Clear();
            lbEventLog.Items.Clear();
        }

        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.ListBox lbNonMTs;
        private System.Windows.Forms.Panel panel7;
        private System.Windows.Forms.ListBox lbMODBUSResponse;
        private System.Windows.Forms.Panel panel8;
        private System.Windows.Forms.TextBox tbBatt1V;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.TextBox tbBatt2V;
        private System.Windows.Forms.TextBox tbSolarV;
        private System.Windows.Forms.TextBox tbFTTemp;
        private System.Windows.Forms.ProgressBar pcBattSOC;
        private System.Windows.Forms.CheckBox chkReadingsReceived;
        private System.Windows.Forms.CheckBox chkReadingsTransmitted;
        private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.MenuItem mnuAOChannels;
        /// <summary>
        /// Addresses already shown in the MT and non-MT lists. It is created by mnuDisplayOn_Click
        /// and set to null by mnuDisplayOff_Click.
        /// </summary>
        private System.Collections.ArrayList mListedAddresses;
        private System.Windows.Forms.MenuItem mnuDiagFile;
        private System.Windows.Forms.MenuItem mnuDiagConsole;
        /// <summary>
        /// The channel window most recently opened from the menu; null until the first one is
        /// opened.
        /// </summary>
        private frmAnalogChannels mfrmChannels;

        #region Private Functions - Display LED to turn on LEDs when needed at startup
        
        private void mnuDisplay_Click(object sender, EventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// The timer is stopped after the form has closed, so no tick starts after that point.
        /// mTimer is null when the constructor failed before creating it.
        /// </summary>
        private void frmMain_Closed(object sender, EventArgs e)
        {
            // The timer is stopped after the form has closed, so no further ticks start from then
            // on. It is unset when the constructor failed before creating it.
            if (mTimer != null)
            {
                mTimer.Dispose();
            }
        }

        /// <summary>
        /// Runs before the window closes and writes out any buffered debug text. It is called only
        /// when file output is on, the same condition under which InitDebugger set the flush
        /// interval.
        /// </summary>
        private void frmMain_Closing(object sender, CancelEventArgs e)
        {
            if (FTDebug.IsFileOutput)
            {
                FTDebug.FlushToFile();
            }
        }

    }
}
