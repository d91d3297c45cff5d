namespace Velbero.FT.Forms
{
    using System.Drawing;
    using System.Windows.Forms;

    public class frmMODBUSRegisters : Form
    {
        private Panel panel1;
        private RadioButton rbBytes;
        private RadioButton rbHex;
        private RadioButton rbInt16;
        private RadioButton rbUInt16;
        private ListBox lbHoldingRegs;
        private Label label1;
        private ListBox lbInputRegs;
        private Label label2;
        private RadioButton rbSingle;
        private Button btnRead;

        public frmMODBUSRegisters()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmMODBUSRegisters));
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnRead = new System.Windows.Forms.Button();
            this.rbUInt16 = new System.Windows.Forms.RadioButton();
            this.rbInt16 = new System.Windows.Forms.RadioButton();
            this.rbHex = new System.Windows.Forms.RadioButton();
            this.rbBytes = new System.Windows.Forms.RadioButton();
            this.lbHoldingRegs = new System.Windows.Forms.ListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.lbInputRegs = new System.Windows.Forms.ListBox();
            this.label2 = new System.Windows.Forms.Label();
            this.rbSingle = new System.Windows.Forms.RadioButton();
            this.panel1.BackColor = System.Drawing.Color.Gainsboro;
            this.panel1.Controls.Add(this.rbSingle);
            this.panel1.Controls.Add(this.btnRead);
            this.panel1.Controls.Add(this.rbUInt16);
            this.panel1.Controls.Add(this.rbInt16);
            this.panel1.Controls.Add(this.rbHex);
            this.panel1.Controls.Add(this.rbBytes);
            this.panel1.Location = new System.Drawing.Point(8, 8);
            this.panel1.Size = new System.Drawing.Size(784, 56);
            this.btnRead.Location = new System.Drawing.Point(696, 16);
            this.btnRead.Text = "Read";
            this.rbUInt16.Location = new System.Drawing.Point(314, 18);
            this.rbUInt16.Size = new System.Drawing.Size(144, 20);
            this.rbUInt16.Text = "Unsigned 16bit integer";
            this.rbInt16.Location = new System.Drawing.Point(180, 18);
            this.rbInt16.Size = new System.Drawing.Size(128, 20);
            this.rbInt16.Text = "Signed 16bit integer";
            this.rbHex.Location = new System.Drawing.Point(78, 18);
            this.rbHex.Size = new System.Drawing.Size(96, 20);
            this.rbHex.Text = "Hexidecimal";
            this.rbBytes.Location = new System.Drawing.Point(16, 16);
            this.rbBytes.Size = new System.Drawing.Size(56, 20);
            this.rbBytes.Text = "Bytes";
            this.lbHoldingRegs.Location = new System.Drawing.Point(8, 96);
            this.lbHoldingRegs.Size = new System.Drawing.Size(256, 444);
            this.label1.Location = new System.Drawing.Point(8, 72);
            this.label1.Text = "Holding Registers";
            this.lbInputRegs.Location = new System.Drawing.Point(274, 96);
            this.lbInputRegs.Size = new System.Drawing.Size(256, 444);
            this.label2.Location = new System.Drawing.Point(272, 72);
            this.label2.Text = "Input Registers";
            this.rbSingle.Location = new System.Drawing.Point(464, 18);
            this.rbSingle.Size = new System.Drawing.Size(144, 20);
            this.rbSingle.Text = "32bit float";
            this.ClientSize = new System.Drawing.Size(804, 568);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.lbInputRegs);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lbHoldingRegs);
            this.Controls.Add(this.panel1);
            this.Icon = (((System.Drawing.Icon)(resources.GetObject("$this.Icon"))));
            this.Text = "MODBUS Registers";
        }
    }
}
