/*
 * Shows a small fixed-border dialog that asks for a new well name, prefilled with "Well1", and
 * reports the user's choice through DialogResult. A caller opens it with ShowDialog, checks for OK
 * and then reads WellName. Change and Cancel each only set DialogResult, which closes a modal
 * form.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace Velbero.FT.Forms
{
	/// <summary>
	/// Dialog box for changing the Well Index manually.
	/// </summary>
	public class frmChangeWellIndex : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.TextBox txtWellName;
		private System.Windows.Forms.Button btnChange;
		
		/// <summary>
		/// Name of well customer entered.
		/// </summary>
		public string WellName
		{
			get
			{
				// Read from the text box at the moment of the call, so it returns whatever is
				// typed then, which may be empty.
				return txtWellName.Text;
			}
		}

		public frmChangeWellIndex()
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
			this.label1 = new System.Windows.Forms.Label();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnChange = new System.Windows.Forms.Button();
			this.txtWellName = new System.Windows.Forms.TextBox();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(24, 16);
			this.label1.Size = new System.Drawing.Size(88, 20);
			this.label1.Text = "New Well Name:";
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(144, 48);
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnChange
			// 
			this.btnChange.Location = new System.Drawing.Point(64, 48);
			this.btnChange.Text = "Change";
			this.btnChange.Click += new System.EventHandler(this.btnChange_Click);
			// 
			// txtWellName
			// 
			this.txtWellName.Location = new System.Drawing.Point(112, 16);
			this.txtWellName.Text = "Well1";
			// 
			// ChangeWellIndex
			// 
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.ClientSize = new System.Drawing.Size(234, 80);
			this.Controls.Add(this.txtWellName);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.btnChange);
			this.Text = "Change Well Index";

		}
		#endregion

		#region Event handlers

		private void btnChange_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.OK;
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}

		#endregion
	}
}
