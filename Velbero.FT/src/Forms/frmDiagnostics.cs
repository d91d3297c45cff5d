/*
 * Lays out a hardware diagnostics screen of eight shaded panels: modem switching, watchdog,
 * suspend, LED selection, readings beside their ADC voltages, serial-port transmit and receipt,
 * power rails and a numbered switch pin. The form only builds and places these controls. No Click
 * or other handler is attached in this class, so pressing a button here does nothing by itself.
 */
#region Using Directives

using System.ComponentModel;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;

using Velbero.FT.Diagnostics;

#endregion

namespace Velbero.FT.Forms
{
	/// <summary>
	/// Form to test hardware peripherals.
	/// </summary>
	public class frmDiagnostics : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button btnModemOn;
		private System.Windows.Forms.Button btnModemOff;
		/// <summary>
		/// Radio buttons in the same panel form one exclusive group, so the modem choice is
		/// Universal or Transmission modem, starting on Universal.
		/// </summary>
		private System.Windows.Forms.RadioButton rbUniversalSwitch;
		private System.Windows.Forms.RadioButton rbSpectraSwitch;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.Button btnActivateWD;
		private System.Windows.Forms.Button btnDeactivateWD;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Panel panel4;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button btnSuspend;
		/// <summary>
		/// The eight LED radio buttons share panel2, so only one LED can be picked at a time. They
		/// carry no text and are told apart only by position, 16 pixels apart.
		/// </summary>
		private System.Windows.Forms.RadioButton rbLED1;
		private System.Windows.Forms.RadioButton rbLED2;
		private System.Windows.Forms.RadioButton rbLED3;
		private System.Windows.Forms.RadioButton rbLED4;
		private System.Windows.Forms.RadioButton rbLED5;
		private System.Windows.Forms.RadioButton rbLED6;
		private System.Windows.Forms.RadioButton rbLED7;
		private System.Windows.Forms.RadioButton rbLED8;
		private System.Windows.Forms.Button btnLEDActivate;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Panel panel5;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		/// <summary>
		/// These are the Value column. The matching ADC text boxes sit on the same rows, two pixels
		/// lower.
		/// </summary>
		private System.Windows.Forms.TextBox tbBattVE;
		private System.Windows.Forms.TextBox tbBattVI;
		private System.Windows.Forms.TextBox tbSolarV;
		private System.Windows.Forms.TextBox tbFTT;
		private System.Windows.Forms.TextBox tbBattSOC;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.TextBox tbFTTADC;
		private System.Windows.Forms.TextBox tbSolarVADC;
		private System.Windows.Forms.TextBox tbBattVIADC;
		private System.Windows.Forms.TextBox tbBattVEADC;
		private System.Windows.Forms.Panel panel6;
		/// <summary>
		/// COM 1 starts checked, and the three port buttons share panel6, so they exclude each
		/// other.
		/// </summary>
		private System.Windows.Forms.RadioButton rbCOM1;
		private System.Windows.Forms.RadioButton rbCOM2;
		private System.Windows.Forms.RadioButton rbCOM3;
		private System.Windows.Forms.TextBox tbCOMReceipt;
		private System.Windows.Forms.Button btnCOMTransmit;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.Button btnCOM1Reroute;
		private System.Windows.Forms.Panel panel7;
		private System.Windows.Forms.RadioButton rb5V;
		/// <summary>
		/// Starts checked, which makes the expansion board the default choice over the 5V rail in
		/// panel7.
		/// </summary>
		private System.Windows.Forms.RadioButton rbStackdaq;
		private System.Windows.Forms.Button btnPowerOff;
		private System.Windows.Forms.Panel panel8;
		private System.Windows.Forms.Button btnSwitchPinOff;
		private System.Windows.Forms.Button btnSwitchPinOn;
		/// <summary>
		/// Limited to whole values 1 through 8 and starting at 1. Each decimal is built from an int
		/// array whose first element holds the value.
		/// </summary>
		private System.Windows.Forms.NumericUpDown nudSwitchPin;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.Button btnPowerOn;
		
		public frmDiagnostics()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.panel1 = new System.Windows.Forms.Panel();
			this.btnModemOn = new System.Windows.Forms.Button();
			this.btnModemOff = new System.Windows.Forms.Button();
			this.rbUniversalSwitch = new System.Windows.Forms.RadioButton();
			this.rbSpectraSwitch = new System.Windows.Forms.RadioButton();
			this.panel2 = new System.Windows.Forms.Panel();
			this.panel3 = new System.Windows.Forms.Panel();
			this.btnActivateWD = new System.Windows.Forms.Button();
			this.btnDeactivateWD = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.panel4 = new System.Windows.Forms.Panel();
			this.label2 = new System.Windows.Forms.Label();
			this.btnSuspend = new System.Windows.Forms.Button();
			this.rbLED1 = new System.Windows.Forms.RadioButton();
			this.rbLED2 = new System.Windows.Forms.RadioButton();
			this.rbLED3 = new System.Windows.Forms.RadioButton();
			this.rbLED4 = new System.Windows.Forms.RadioButton();
			this.rbLED5 = new System.Windows.Forms.RadioButton();
			this.rbLED6 = new System.Windows.Forms.RadioButton();
			this.rbLED7 = new System.Windows.Forms.RadioButton();
			this.rbLED8 = new System.Windows.Forms.RadioButton();
			this.btnLEDActivate = new System.Windows.Forms.Button();
			this.label3 = new System.Windows.Forms.Label();
			this.panel5 = new System.Windows.Forms.Panel();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.tbBattVE = new System.Windows.Forms.TextBox();
			this.tbBattVI = new System.Windows.Forms.TextBox();
			this.tbSolarV = new System.Windows.Forms.TextBox();
			this.tbFTT = new System.Windows.Forms.TextBox();
			this.tbBattSOC = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.tbFTTADC = new System.Windows.Forms.TextBox();
			this.tbSolarVADC = new System.Windows.Forms.TextBox();
			this.tbBattVIADC = new System.Windows.Forms.TextBox();
			this.tbBattVEADC = new System.Windows.Forms.TextBox();
			this.panel6 = new System.Windows.Forms.Panel();
			this.rbCOM1 = new System.Windows.Forms.RadioButton();
			this.rbCOM2 = new System.Windows.Forms.RadioButton();
			this.rbCOM3 = new System.Windows.Forms.RadioButton();
			this.tbCOMReceipt = new System.Windows.Forms.TextBox();
			this.btnCOMTransmit = new System.Windows.Forms.Button();
			this.label12 = new System.Windows.Forms.Label();
			this.label13 = new System.Windows.Forms.Label();
			this.btnCOM1Reroute = new System.Windows.Forms.Button();
			this.panel7 = new System.Windows.Forms.Panel();
			this.rb5V = new System.Windows.Forms.RadioButton();
			this.rbStackdaq = new System.Windows.Forms.RadioButton();
			this.btnPowerOff = new System.Windows.Forms.Button();
			this.btnPowerOn = new System.Windows.Forms.Button();
			this.panel8 = new System.Windows.Forms.Panel();
			this.btnSwitchPinOff = new System.Windows.Forms.Button();
			this.btnSwitchPinOn = new System.Windows.Forms.Button();
			this.nudSwitchPin = new System.Windows.Forms.NumericUpDown();
			this.label14 = new System.Windows.Forms.Label();
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.Color.WhiteSmoke;
			this.panel1.Controls.Add(this.rbSpectraSwitch);
			this.panel1.Controls.Add(this.rbUniversalSwitch);
			this.panel1.Controls.Add(this.btnModemOff);
			this.panel1.Controls.Add(this.btnModemOn);
			this.panel1.Location = new System.Drawing.Point(24, 16);
			this.panel1.Size = new System.Drawing.Size(168, 88);
			// 
			// btnModemOn
			// 
			this.btnModemOn.Location = new System.Drawing.Point(16, 56);
			this.btnModemOn.Size = new System.Drawing.Size(64, 20);
			this.btnModemOn.Text = "On";
			// 
			// btnModemOff
			// 
			this.btnModemOff.Location = new System.Drawing.Point(88, 56);
			this.btnModemOff.Size = new System.Drawing.Size(64, 20);
			this.btnModemOff.Text = "Off";
			// 
			// rbUniversalSwitch
			// 
			this.rbUniversalSwitch.Checked = true;
			this.rbUniversalSwitch.Location = new System.Drawing.Point(8, 8);
			this.rbUniversalSwitch.Text = "Universal";
			// 
			// rbSpectraSwitch
			// 
			this.rbSpectraSwitch.Location = new System.Drawing.Point(8, 32);
			this.rbSpectraSwitch.Size = new System.Drawing.Size(136, 20);
			this.rbSpectraSwitch.Text = "Transmission  modem";
			// 
			// panel2
			// 
			this.panel2.BackColor = System.Drawing.Color.WhiteSmoke;
			this.panel2.Controls.Add(this.label3);
			this.panel2.Controls.Add(this.btnLEDActivate);
			this.panel2.Controls.Add(this.rbLED8);
			this.panel2.Controls.Add(this.rbLED7);
			this.panel2.Controls.Add(this.rbLED6);
			this.panel2.Controls.Add(this.rbLED5);
			this.panel2.Controls.Add(this.rbLED4);
			this.panel2.Controls.Add(this.rbLED3);
			this.panel2.Controls.Add(this.rbLED2);
			this.panel2.Controls.Add(this.rbLED1);
			this.panel2.Location = new System.Drawing.Point(464, 16);
			this.panel2.Size = new System.Drawing.Size(144, 88);
			// 
			// panel3
			// 
			this.panel3.BackColor = System.Drawing.Color.WhiteSmoke;
			this.panel3.Controls.Add(this.label1);
			this.panel3.Controls.Add(this.btnDeactivateWD);
			this.panel3.Controls.Add(this.btnActivateWD);
			this.panel3.Location = new System.Drawing.Point(216, 16);
			this.panel3.Size = new System.Drawing.Size(104, 88);
			// 
			// btnActivateWD
			// 
			this.btnActivateWD.Location = new System.Drawing.Point(16, 32);
			this.btnActivateWD.Text = "Activate";
			// 
			// btnDeactivateWD
			// 
			this.btnDeactivateWD.Location = new System.Drawing.Point(16, 56);
			this.btnDeactivateWD.Text = "Deactivate";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Size = new System.Drawing.Size(88, 20);
			this.label1.Text = "Watchdog Timer";
			// 
			// panel4
			// 
			this.panel4.BackColor = System.Drawing.Color.WhiteSmoke;
			this.panel4.Controls.Add(this.btnSuspend);
			this.panel4.Controls.Add(this.label2);
			this.panel4.Location = new System.Drawing.Point(336, 16);
			this.panel4.Size = new System.Drawing.Size(100, 88);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(24, 8);
			this.label2.Size = new System.Drawing.Size(56, 20);
			this.label2.Text = "Suspend";
			// 
			// btnSuspend
			// 
			this.btnSuspend.Location = new System.Drawing.Point(14, 40);
			this.btnSuspend.Text = "Activate";
			// 
			// rbLED1
			// 
			this.rbLED1.Location = new System.Drawing.Point(8, 64);
			this.rbLED1.Size = new System.Drawing.Size(16, 20);
			// 
			// rbLED2
			// 
			this.rbLED2.Location = new System.Drawing.Point(24, 64);
			this.rbLED2.Size = new System.Drawing.Size(16, 20);
			// 
			// rbLED3
			// 
			this.rbLED3.Location = new System.Drawing.Point(40, 64);
			this.rbLED3.Size = new System.Drawing.Size(16, 20);
			// 
			// rbLED4
			// 
			this.rbLED4.Location = new System.Drawing.Point(56, 64);
			this.rbLED4.Size = new System.Drawing.Size(16, 20);
			// 
			// rbLED5
			// 
			this.rbLED5.Location = new System.Drawing.Point(72, 64);
			this.rbLED5.Size = new System.Drawing.Size(16, 20);
			// 
			// rbLED6
			// 
			this.rbLED6.Location = new System.Drawing.Point(88, 64);
			this.rbLED6.Size = new System.Drawing.Size(16, 20);
			// 
			// rbLED7
			// 
			this.rbLED7.Location = new System.Drawing.Point(104, 64);
			this.rbLED7.Size = new System.Drawing.Size(16, 20);
			// 
			// rbLED8
			// 
			this.rbLED8.Location = new System.Drawing.Point(120, 64);
			this.rbLED8.Size = new System.Drawing.Size(16, 20);
			// 
			// btnLEDActivate
			// 
			this.btnLEDActivate.Location = new System.Drawing.Point(36, 40);
			this.btnLEDActivate.Text = "Activate";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(56, 8);
			this.label3.Size = new System.Drawing.Size(32, 20);
			this.label3.Text = "LEDs";
			// 
			// panel5
			// 
			this.panel5.BackColor = System.Drawing.Color.WhiteSmoke;
			this.panel5.Controls.Add(this.tbFTTADC);
			this.panel5.Controls.Add(this.tbSolarVADC);
			this.panel5.Controls.Add(this.tbBattVIADC);
			this.panel5.Controls.Add(this.tbBattVEADC);
			this.panel5.Controls.Add(this.label11);
			this.panel5.Controls.Add(this.label10);
			this.panel5.Controls.Add(this.label9);
			this.panel5.Controls.Add(this.label8);
			this.panel5.Controls.Add(this.label7);
			this.panel5.Controls.Add(this.tbBattSOC);
			this.panel5.Controls.Add(this.tbFTT);
			this.panel5.Controls.Add(this.tbSolarV);
			this.panel5.Controls.Add(this.tbBattVI);
			this.panel5.Controls.Add(this.tbBattVE);
			this.panel5.Controls.Add(this.label6);
			this.panel5.Controls.Add(this.label5);
			this.panel5.Controls.Add(this.label4);
			this.panel5.Location = new System.Drawing.Point(24, 120);
			this.panel5.Size = new System.Drawing.Size(352, 160);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(16, 8);
			this.label4.Size = new System.Drawing.Size(72, 20);
			this.label4.Text = "Reading";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(160, 8);
			this.label5.Size = new System.Drawing.Size(40, 24);
			this.label5.Text = "Value";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(256, 8);
			this.label6.Size = new System.Drawing.Size(80, 20);
			this.label6.Text = "ADC Voltage";
			// 
			// tbBattVE
			// 
			this.tbBattVE.Location = new System.Drawing.Point(128, 32);
			this.tbBattVE.Text = "";
			// 
			// tbBattVI
			// 
			this.tbBattVI.Location = new System.Drawing.Point(128, 56);
			this.tbBattVI.Text = "";
			// 
			// tbSolarV
			// 
			this.tbSolarV.Location = new System.Drawing.Point(128, 80);
			this.tbSolarV.Text = "";
			// 
			// tbFTT
			// 
			this.tbFTT.Location = new System.Drawing.Point(128, 104);
			this.tbFTT.Text = "";
			// 
			// tbBattSOC
			// 
			this.tbBattSOC.Location = new System.Drawing.Point(128, 128);
			this.tbBattSOC.Text = "";
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(16, 32);
			this.label7.Text = "Battery V (ext)";
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(16, 56);
			this.label8.Text = "Battery V (int)";
			// 
			// label9
			// 
			this.label9.Location = new System.Drawing.Point(16, 80);
			this.label9.Text = "Solar V";
			// 
			// label10
			// 
			this.label10.Location = new System.Drawing.Point(16, 104);
			this.label10.Text = "FT Temp. C";
			// 
			// label11
			// 
			this.label11.Location = new System.Drawing.Point(16, 128);
			this.label11.Text = "Battery S of C";
			// 
			// tbFTTADC
			// 
			this.tbFTTADC.Location = new System.Drawing.Point(240, 106);
			this.tbFTTADC.Text = "";
			// 
			// tbSolarVADC
			// 
			this.tbSolarVADC.Location = new System.Drawing.Point(240, 82);
			this.tbSolarVADC.Text = "";
			// 
			// tbBattVIADC
			// 
			this.tbBattVIADC.Location = new System.Drawing.Point(240, 58);
			this.tbBattVIADC.Text = "";
			// 
			// tbBattVEADC
			// 
			this.tbBattVEADC.Location = new System.Drawing.Point(240, 34);
			this.tbBattVEADC.Text = "";
			// 
			// panel6
			// 
			this.panel6.BackColor = System.Drawing.Color.WhiteSmoke;
			this.panel6.Controls.Add(this.btnCOM1Reroute);
			this.panel6.Controls.Add(this.label13);
			this.panel6.Controls.Add(this.label12);
			this.panel6.Controls.Add(this.btnCOMTransmit);
			this.panel6.Controls.Add(this.tbCOMReceipt);
			this.panel6.Controls.Add(this.rbCOM3);
			this.panel6.Controls.Add(this.rbCOM2);
			this.panel6.Controls.Add(this.rbCOM1);
			this.panel6.Location = new System.Drawing.Point(392, 120);
			this.panel6.Size = new System.Drawing.Size(216, 160);
			// 
			// rbCOM1
			// 
			this.rbCOM1.Checked = true;
			this.rbCOM1.Location = new System.Drawing.Point(24, 16);
			this.rbCOM1.Size = new System.Drawing.Size(80, 20);
			this.rbCOM1.Text = "COM 1";
			// 
			// rbCOM2
			// 
			this.rbCOM2.Location = new System.Drawing.Point(24, 40);
			this.rbCOM2.Size = new System.Drawing.Size(80, 20);
			this.rbCOM2.Text = "COM 2";
			// 
			// rbCOM3
			// 
			this.rbCOM3.Location = new System.Drawing.Point(24, 64);
			this.rbCOM3.Size = new System.Drawing.Size(80, 20);
			this.rbCOM3.Text = "COM 3";
			// 
			// tbCOMReceipt
			// 
			this.tbCOMReceipt.Location = new System.Drawing.Point(8, 112);
			this.tbCOMReceipt.Multiline = true;
			this.tbCOMReceipt.Size = new System.Drawing.Size(200, 40);
			this.tbCOMReceipt.Text = "";
			// 
			// btnCOMTransmit
			// 
			this.btnCOMTransmit.Location = new System.Drawing.Point(120, 48);
			this.btnCOMTransmit.Text = "Transmit";
			// 
			// label12
			// 
			this.label12.Location = new System.Drawing.Point(120, 24);
			this.label12.Size = new System.Drawing.Size(80, 20);
			this.label12.Text = "Test Message";
			// 
			// label13
			// 
			this.label13.Location = new System.Drawing.Point(8, 88);
			this.label13.Size = new System.Drawing.Size(56, 20);
			this.label13.Text = "Receipt";
			// 
			// btnCOM1Reroute
			// 
			this.btnCOM1Reroute.Location = new System.Drawing.Point(120, 72);
			this.btnCOM1Reroute.Text = "Reroute";
			// 
			// panel7
			// 
			this.panel7.BackColor = System.Drawing.Color.WhiteSmoke;
			this.panel7.Controls.Add(this.rb5V);
			this.panel7.Controls.Add(this.rbStackdaq);
			this.panel7.Controls.Add(this.btnPowerOff);
			this.panel7.Controls.Add(this.btnPowerOn);
			this.panel7.Location = new System.Drawing.Point(24, 296);
			this.panel7.Size = new System.Drawing.Size(176, 88);
			// 
			// rb5V
			// 
			this.rb5V.Location = new System.Drawing.Point(8, 32);
			this.rb5V.Size = new System.Drawing.Size(136, 20);
			this.rb5V.Text = "5V Power rail";
			// 
			// rbStackdaq
			// 
			this.rbStackdaq.Checked = true;
			this.rbStackdaq.Location = new System.Drawing.Point(8, 8);
			this.rbStackdaq.Size = new System.Drawing.Size(160, 20);
			this.rbStackdaq.Text = "StackDaq expansion board";
			// 
			// btnPowerOff
			// 
			this.btnPowerOff.Location = new System.Drawing.Point(88, 56);
			this.btnPowerOff.Size = new System.Drawing.Size(64, 20);
			this.btnPowerOff.Text = "Off";
			// 
			// btnPowerOn
			// 
			this.btnPowerOn.Location = new System.Drawing.Point(16, 56);
			this.btnPowerOn.Size = new System.Drawing.Size(64, 20);
			this.btnPowerOn.Text = "On";
			// 
			// panel8
			// 
			this.panel8.BackColor = System.Drawing.Color.WhiteSmoke;
			this.panel8.Controls.Add(this.label14);
			this.panel8.Controls.Add(this.nudSwitchPin);
			this.panel8.Controls.Add(this.btnSwitchPinOff);
			this.panel8.Controls.Add(this.btnSwitchPinOn);
			this.panel8.Location = new System.Drawing.Point(208, 296);
			this.panel8.Size = new System.Drawing.Size(168, 88);
			// 
			// btnSwitchPinOff
			// 
			this.btnSwitchPinOff.Location = new System.Drawing.Point(88, 56);
			this.btnSwitchPinOff.Size = new System.Drawing.Size(64, 20);
			this.btnSwitchPinOff.Text = "Off";
			// 
			// btnSwitchPinOn
			// 
			this.btnSwitchPinOn.Location = new System.Drawing.Point(16, 56);
			this.btnSwitchPinOn.Size = new System.Drawing.Size(64, 20);
			this.btnSwitchPinOn.Text = "On";
			// 
			// nudSwitchPin
			// 
			this.nudSwitchPin.Location = new System.Drawing.Point(48, 32);
			this.nudSwitchPin.Maximum = new decimal(new int[] {
            8,
            0,
            0,
            0});
			this.nudSwitchPin.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.nudSwitchPin.Size = new System.Drawing.Size(64, 20);
			this.nudSwitchPin.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// label14
			// 
			this.label14.Location = new System.Drawing.Point(40, 8);
			this.label14.Size = new System.Drawing.Size(112, 20);
			this.label14.Text = "Switch Pin Test";
			// 
			// frmDiagnostics
			// 
			this.Controls.Add(this.panel8);
			this.Controls.Add(this.panel7);
			this.Controls.Add(this.panel6);
			this.Controls.Add(this.panel5);
			this.Controls.Add(this.panel3);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.panel4);
			this.Text = "FT Diagnostics";

		}
		#endregion
	}
}
